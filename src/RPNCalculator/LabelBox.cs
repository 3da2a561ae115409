/*
 * Draws one child on a filled background, aligned inside the padded area by flag enums; the child
 * is given directly or built from a string or a constant. With a Fit flag the child is scaled to
 * the padded area, and the scale is shared through DrawProps.MatchScale. Every fitting label that
 * shares it ends at the smallest scale any of them needs. PrePaint sets the bounds, measures the
 * child, fits and aligns it, and MatchScale_Changed rescales and realigns when any label lowers
 * the shared scale. Clicks and double-clicks are not handled.
 */
using System;
using System.Drawing;
using System.Linq;

namespace RPNCalculator
{
    // Draws the first child on top of a background rectangle
    public class LabelBox : Box
    {
        private DrawProps _draw;
        private HorizontalAlignment _horizAlign;
        private VerticalAlignment _vertAlign;

        /// <summary>
        /// The given box becomes the child as is.
        /// </summary>
        public LabelBox(MathBox contents, HorizontalAlignment horiz, VerticalAlignment vert, DrawProps draw)
        {
            Child.Add(contents);
            _draw = draw;
            _horizAlign = horiz;
            _vertAlign = vert;
            if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit ||
                (_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit)
            {
                // Only fitting labels listen to the shared scale; the others keep their own
                // layout.
                _draw.MatchScale.Changed += new Action<float>(MatchScale_Changed);
            }
        }

        public LabelBox(string label, HorizontalAlignment horiz, VerticalAlignment vert, DrawProps draw)
        {
            // The label text becomes a MathStringAtom child.
            MathBox t = new MathStringAtom(label, draw);
            Child.Add(t);
            _draw = draw;
            _horizAlign = horiz;
            _vertAlign = vert;
            if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit ||
                (_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit)
            {
                _draw.MatchScale.Changed += new Action<float>(MatchScale_Changed);
            }
        }

        public LabelBox(string name, string superscript, string subscript, string parameter, HorizontalAlignment horiz, VerticalAlignment vert, DrawProps draw)
        {
            // The child is a MathConstant built with IrrationalNumber.Irrational.Zero.
            var t = new MathConstant(name, superscript, subscript, parameter, IrrationalNumber.Irrational.Zero, draw);
            Child.Add(t);
            _draw = draw;
            _horizAlign = horiz;
            _vertAlign = vert;
            if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit ||
                (_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit)
            {
                _draw.MatchScale.Changed += new Action<float>(MatchScale_Changed);
            }
        }

        public LabelBox(MathValue name, string superscript, string subscript, string parameter, HorizontalAlignment horiz, VerticalAlignment vert, DrawProps draw)
        {
            // Same as the string-named constant, but the name is a MathValue.
            var t = new MathConstant(name, superscript, subscript, parameter, IrrationalNumber.Irrational.Zero, draw);
            Child.Add(t);
            _draw = draw;
            _horizAlign = horiz;
            _vertAlign = vert;
            if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit ||
                (_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit)
            {
                _draw.MatchScale.Changed += new Action<float>(MatchScale_Changed);
            }
        }

        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            if (Dirty || size.Width != LocalWidth || size.Height != LocalHeight)
            {
                LocalUpperLeft = new PointF(0, 0);
                LocalLowerRight = size.ToPointF();
                // A 200×50 label with Padding 5 lays its child out in 190×40.
                var w = LocalWidth - 2 * _draw.Padding;
                var h = LocalHeight - 2 * _draw.Padding;
                var innerSize = new BoxSizeF(w, h);
                // The transform is reset first so the Width and Height read below are unscaled.
                Child[0].TransformReset();
                Child[0].PrePaint(g, innerSize);
                if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit ||
                    (_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit)
                {
                    // MaxValue means no limit. It stays so when no Fit flag applies to a side with
                    // nonzero size. Example: a child 95×30 in 190×40 gives 2.0 across and 1.33
                    // down, so 1.33.
                    float argScale = float.MaxValue;
                    if ((_horizAlign & HorizontalAlignment.Fit) == HorizontalAlignment.Fit && Child[0].Width > 0)
                        argScale = w / Child[0].Width;
                    if ((_vertAlign & VerticalAlignment.Fit) == VerticalAlignment.Fit && Child[0].Height > 0)
                        argScale = Math.Min(argScale, h / Child[0].Height);
                    // A stricter need lowers the shared value instead of scaling directly. Scale
                    // raises Changed at once, so MatchScale_Changed applies the new scale to every
                    // subscribed label, this one included. Otherwise the label takes the smaller
                    // of its own fit and the shared value.
                    if (_draw.MatchScale.Value > argScale)
                        _draw.MatchScale.Value = argScale;
                    else
                    {
                        argScale = Math.Min(argScale, _draw.MatchScale.Value);
                        Child[0].TransformScale(argScale, argScale);
                    }
                }
                // Alignment comes after scaling because it uses the child's scaled edges.
                Realign();
                Dirty = false;
            }
        }

        void MatchScale_Changed(float scale)
        {
            // The child's transform is replaced by a pure scale and then realigned, so this runs
            // for changes made by any label sharing the scale.
            Child[0].TransformReset();
            Child[0].TransformScale(scale, scale);
            // A reset to MaxValue marks the label dirty so the next PrePaint measures and fits
            // again.
            if (scale == float.MaxValue)
                Dirty = true;
            Realign();
        }

        /// <summary>
        /// Moves the child so one of its edges, or its middle, meets the matching padded edge or
        /// the middle of this box. Left wins over Right and Top over Bottom; with neither set,
        /// including Center or Fit alone, the child is centred. For Right, the child's right edge
        /// goes to LocalRight minus Padding.
        /// </summary>
        protected void Realign()
        {
            PointF childPt = new PointF(), parentPt = new PointF();
            if ((_horizAlign & HorizontalAlignment.Left) == HorizontalAlignment.Left)
            {
                childPt.X = Child[0].Left;
                parentPt.X = LocalLeft + _draw.Padding;
            }
            else if ((_horizAlign & HorizontalAlignment.Right) == HorizontalAlignment.Right)
            {
                childPt.X = Child[0].Right;
                parentPt.X = LocalRight - _draw.Padding;
            }
            else
            {
                childPt.X = Child[0].Middle.X;
                parentPt.X = LocalMiddle.X;
            }
            if ((_vertAlign & VerticalAlignment.Top) == VerticalAlignment.Top)
            {
                childPt.Y = Child[0].Top;
                parentPt.Y = LocalTop + _draw.Padding;
            }
            else if ((_vertAlign & VerticalAlignment.Bottom) == VerticalAlignment.Bottom)
            {
                childPt.Y = Child[0].Bottom;
                parentPt.Y = LocalBottom - _draw.Padding;
            }
            else
            {
                childPt.Y = Child[0].Middle.Y;
                parentPt.Y = LocalMiddle.Y;
            }
            Child[0].Translate(childPt, parentPt);
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            // The background covers the whole label, padding included.
            g.FillRectangle(_draw.BackBrush, LocalBounds);
            Child[0].Paint(g);
            PopMatrix(g);
        }

        /// <summary>
        /// Clicks and double-clicks are never consumed, so they return false.
        /// </summary>
        public override bool MouseClick(PointF pt)
        {
            return false;
        }
        public override bool MouseDoubleClick(PointF pt)
        {
            return false;
        }

        /// <summary>
        /// The two enums use separate bits, and Fit combines with an alignment, such as Left | Fit.
        /// </summary>
        [Flags]
        public enum HorizontalAlignment { Left = 0x01, Center = 0x02, Right = 0x04, Fit = 0x08 }
        [Flags]
        public enum VerticalAlignment { Top = 0x10, Center = 0x20, Bottom = 0x40, Fit = 0x80 }


        public override string ToString()
        {
            // Shows the concrete type with the child's text.
            return GetType().ToString() + "(" + Child[0]?.ToString() + ")";
        }
    }
}
