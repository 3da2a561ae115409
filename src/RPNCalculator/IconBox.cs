using System.Drawing;

namespace RPNCalculator
{
    /// <summary>
    /// All drawing is handed to the script given at construction.
    /// </summary>
    public class IconBox : Box
    {
        private DrawProps _draw;
        private DrawIcon _drawScript;

        public delegate void DrawIcon(BoxRectangleF bounds, DrawProps draw, BoxGraphics g);

        public IconBox(DrawIcon drawScript, DrawProps draw)
        {
            _draw = draw;
            _drawScript = drawScript;
        }
    
        //Called to prepare the box before drawing
        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            // If not dirty and space is good, leave it
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight)
                return;

            // Reset space
            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();

            Dirty = false;
        }

        //Called to draw the box
        public override void Paint(BoxGraphics g)
        {
            // With no script, nothing is drawn. The script receives the box's current bounds.
            _drawScript?.Invoke(Bounds, _draw, g);
        }
    }

}
