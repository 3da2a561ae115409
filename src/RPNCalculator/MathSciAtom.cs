/*
 * Shows a number in scientific form as a mantissa times a Math10x box holding the raw exponent,
 * without the engineering regrouping. The constructor builds that nested display once, and if that
 * fails it falls back to a plain value atom. PrePaint sizes this atom to the display and moves the
 * display to its corner, and Paint draws the highlight and then the display.
 */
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
    /// Physics-notation boxes.
    /// </summary>
    public sealed class MathSciAtom : MathAtom
    {
        MathValue _disp;
        String _format;


        public override MathValue Clone(DrawProps draw)
        {
            return new MathSciAtom(Value.approximate, _format, draw);
        }

        public MathSciAtom(double value, string format, DrawProps draw)
            : base(value, draw)
        {
            try
            {
                _format = format;
                // Splits the invariant-format text at 'E'. 12345 gives mantissa 1.2345 and
                // exponent 4, which are used unchanged.
                var parts = value.ToString("0.0##############E000", CultureInfo.InvariantCulture).ToUpperInvariant().Split('E');
                double mantissa = double.Parse(parts[0], CultureInfo.InvariantCulture);
                var stringValue = mantissa.ToString(format);
                // Appends a current-culture decimal separator when the mantissa text has none, so
                // a whole mantissa still shows one.
                if (!stringValue.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    stringValue += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                _disp = new MathMultiply(new MathAtom(mantissa, stringValue, draw), new Math10x(new MathAtom(int.Parse(parts[1]), draw), draw), draw);
            }
            catch
            {
                // Reached when any step fails, for example when the formatted text has no exponent
                // part.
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
