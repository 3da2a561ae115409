using System;
using System.Drawing;

namespace RPNCalculator
{
    /// <summary>
    /// Leaf box showing a fixed text: operator signs, function names.
    /// </summary>
    public class MathStringAtom : MathBox
    {
        public MathStringAtom(string value, DrawProps draw) : base(draw)
        {
            _value = value;
        }
        public override void PrePaint(BoxGraphics g)
        {
            PrePaintString(g);
        }
        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintString(g);
        }

        protected void PrePaintString(BoxGraphics g)
        {
            if (!Dirty) return;
            BoxRectangleF size = g.MeasureDisplayString(_value, UseLightFont ? _draw.LightFont : _draw.BoxFont);
            _offset.X = -size.Location.X;
            _offset.Y = -size.Location.Y;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF((float)size.Width - 1, (float)size.Height);
            Dirty = false;
        }
        protected void PaintString(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintChildren(g);
            g.DrawText(_value, _offset.X, _offset.Y, UseLightFont ? _draw.LightFont.CreatePaint(_draw.ForeBrush.Paint.Color) : _draw.BoxFont.CreatePaint(_draw.ForeBrush.Paint.Color));
            PopMatrix(g);
        }
        public override MathBox InternalExplode()
        {
            return null;
        }

        private readonly string _value;
        private PointF _offset = new PointF(0, 0);
        public override string ToString()
        {
            return _value;
        }
    }
}
