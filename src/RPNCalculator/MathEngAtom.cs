using System;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;

using System.Xml.XPath;
using Math = System.Math;
using System.Globalization;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Engineering-notation boxes.
    /// </summary>
    public sealed class MathEngAtom : MathAtom
    {
        MathValue _disp;
        String _format;


        public override MathValue Clone(DrawProps draw)
        {
            return new MathEngAtom(Value.approximate, _format, draw);
        }

        public MathEngAtom(double value, string format, DrawProps draw)
            : base(value, draw)
        {
            try
            {
                _format = format;
                var es = value.ToString("0.0##############E000", CultureInfo.InvariantCulture).ToUpperInvariant().Split('E');
                int ex = int.Parse(es[1]);
                double q = double.Parse(es[0], CultureInfo.InvariantCulture);
                if (ex < 0)
                {
                    q *= Math.Pow(10, (ex + 1) % 3 + 2);
                    ex -= ((ex + 1) % 3) + 2;
                }
                else
                {
                    q *= Math.Pow(10, ex % 3);
                    ex -= ex % 3;
                }

                var stringValue = q.ToString(format);
                if (!stringValue.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    stringValue += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                _disp = new MathMultiply(new MathAtom(q, stringValue, draw), new Math10x(new MathAtom(ex, draw), draw), draw);
            }
            catch
            {
                _disp = new MathAtom(value, draw);
            }
        }

        public override System.Drawing.PointF LocalCentroid
        {
            get
            {
                return new System.Drawing.PointF(_disp.Centroid.X, _disp.Centroid.Y);
            }
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _disp.PrePaint(g);
            LocalUpperLeft = new System.Drawing.PointF(0, 0);
            LocalLowerRight = new System.Drawing.PointF(_disp.Width, _disp.Height);
            Dirty = false;

            _disp.Translate(_disp.UpperLeft, LocalUpperLeft);
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);

            LocalPaintHighlight(g);

            _disp.Paint(g);

            PopMatrix(g);
        }
    }
}
