/*
 * Lays out a main box (child 0) and a set of fold-out boxes (children 1 and up) along one edge of
 * the given area, with one class for each of the top, bottom, left and right edges. Each PrePaint
 * sizes every fold-out to its _sizes fraction of the full height or width and places them from the
 * highest index down, starting at that edge. The main box then gets whatever space the expanded
 * fold-outs leave. Collapsed fold-outs are still sized and placed but take no space, and the
 * layout is reused until Dirty is set or the requested size changes.
 */
using System;
using System.Drawing;

namespace RPNCalculator
{
    /// <summary>
    /// Fold-outs grow downward from the top edge, and the main box fills the space below the lowest
    /// expanded one.
    /// </summary>
    public class FoldawayTopBox : FoldawayBox
    {
        public FoldawayTopBox(Box[] boxes, float[] sizes, string[] names, bool[] expanded)
            : base(boxes, sizes, names, expanded)
        { }

        public override void PrePaint(RPNCalculator.BoxGraphics g, RPNCalculator.BoxSizeF size)
        {
            // Repeated paints at an unchanged size skip the layout and keep the child positions
            // computed last time.
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight) return;

            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();

            // Initialize (0, 0) for Foldout boxes
            PointF Filled = LocalUpperLeft;
            // Filled marks where the main box will start and Filling where the next fold-out goes;
            // they differ only when Stacking is off.
            PointF Filling = LocalUpperLeft;

            // Calculate properties of Foldout boxes from the bottom to the top
            for (int i = Child.Count - 1; i >= 1; i--)
            {
                // Each fold-out gets the full width and its fraction of the height, e.g. _sizes[i]
                // = 0.25 on a 100x200 area gives 100x50.
                Child[i].PrePaint(g, new BoxSizeF(size.Width, _sizes[i] * size.Height));
                Child[i].Translate(Child[i].UpperLeft, Filling);
                // A collapsed fold-out is placed at Filling but moves neither marker, so it takes
                // no space from the main box.
                if (_expanded[i])
                {
                    Filled = Child[i].LowerLeft;
                    // Without Stacking, every fold-out is placed at the top edge and Filled ends
                    // at the lower edge of the last expanded one processed, which is the lowest
                    // expanded index.
                    if (Stacking)
                        Filling = Child[i].LowerLeft;
                }
            }

            // If the normal box needs to expand, expand it, otherwise leave it
            _expanded[0] = Filled.Y < LocalHeight - 1f;
            // If one expanded fold-out ends at y = 50 in a 200-high area, the main box gets height
            // 150 from y = 50; with none expanded it gets all 200 from y = 0.
            if (_expanded[0])
                Child[0].PrePaint(g, new BoxSizeF(size.Width, Math.Max(LocalHeight - Filled.Y, 1f)));
            else
                Child[0].PrePaint(g, size);
            Child[0].Translate(Child[0].UpperLeft, Filled);
            // Cleared only at the end, so an exception in a child PrePaint leaves the box dirty
            // and the layout is redone on the next call.
            Dirty = false;
        }
    }



    /// <summary>
    /// Fold-outs are anchored by their lower-left corners starting at the bottom edge, and the main
    /// box takes the space above them.
    /// </summary>
    public class FoldawayBottomBox : FoldawayBox
    {
        public FoldawayBottomBox(Box[] boxes, float[] sizes, string[] names, bool[] expanded)
            : base(boxes, sizes, names, expanded)
        { }

        public override void PrePaint(RPNCalculator.BoxGraphics g, RPNCalculator.BoxSizeF size)
        {
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight) return;

            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();

            // Initialize (0, Height) for Foldout boxes
            PointF Filled = LocalLowerLeft;
            PointF Filling = LocalLowerLeft;

            // Calculate properties of Foldout boxes from the bottom to the top
            for (int i = Child.Count - 1; i >= 1; i--)
            {
                Child[i].PrePaint(g, new BoxSizeF(size.Width, _sizes[i] * size.Height));
                Child[i].Translate(Child[i].LowerLeft, Filling);
                if (_expanded[i])
                {
                    Filled = Child[i].UpperLeft;
                    if (Stacking)
                        Filling = Child[i].UpperLeft;
                }
            }

            // If the normal box needs to expand, expand it, otherwise leave it
            _expanded[0] = Filled.Y > 1f;
            // Filled.Y is the top of the highest expanded fold-out, e.g. 150 in a 200-high area
            // with one 50-high fold-out, which gives a 150-high main box; at 1 unit or less it is
            // marked collapsed.
            if (_expanded[0])
                Child[0].PrePaint(g, new BoxSizeF(size.Width, Filled.Y));
            else
                Child[0].PrePaint(g, size);
            Child[0].Translate(Child[0].LowerLeft, Filled);
            Dirty = false;
        }
    }



    /// <summary>
    /// Fold-outs take fractions of the width starting at the left edge, and the main box fills the
    /// width to their right.
    /// </summary>
    public class FoldawayLeftBox : FoldawayBox
    {
        public FoldawayLeftBox(Box[] boxes, float[] sizes, string[] names, bool[] expanded)
            : base(boxes, sizes, names, expanded)
        { }

        public override void PrePaint(RPNCalculator.BoxGraphics g, RPNCalculator.BoxSizeF size)
        {
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight) return;

            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();

            // Initialize (0, 0) for Foldout boxes
            PointF Filled = LocalUpperLeft;
            PointF Filling = LocalUpperLeft;

            // Calculate properties of Foldout boxes from the bottom to the top
            for (int i = Child.Count - 1; i >= 1; i--)
            {
                Child[i].PrePaint(g, new BoxSizeF(_sizes[i] * size.Width, size.Height));
                Child[i].Translate(Child[i].UpperLeft, Filling);
                if (_expanded[i])
                {
                    Filled = Child[i].UpperRight;
                    if (Stacking)
                        Filling = Child[i].UpperRight;
                }
            }

            // If the normal box needs to expand, expand it, otherwise leave it
            _expanded[0] = Filled.X < LocalWidth - 1f;
            // Math.Max keeps the main box at least 1 unit wide; e.g. a 0.3 fold-out ending at x =
            // 90 in a 300-wide area leaves 210.
            if (_expanded[0])
                Child[0].PrePaint(g, new BoxSizeF(Math.Max(LocalWidth - Filled.X, 1f), size.Height));
            else
                Child[0].PrePaint(g, size);
            Child[0].Translate(Child[0].UpperLeft, Filled);
            Dirty = false;
        }
    }


    /// <summary>
    /// Fold-outs are anchored by their upper-right corners from the right edge, so each expanded
    /// one moves the markers left, and the main box spans from x = 0 to Filled.X.
    /// </summary>
    public class FoldawayRightBox : FoldawayBox
    {
        public FoldawayRightBox(Box[] boxes, float[] sizes, string[] names, bool[] expanded)
            : base(boxes, sizes, names, expanded)
        { }

        public override void PrePaint(RPNCalculator.BoxGraphics g, RPNCalculator.BoxSizeF size)
        {
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight) return;

            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();

            // Initialize (Width, 0) for Foldout boxes
            PointF Filled = LocalUpperRight;
            PointF Filling = LocalUpperRight;

            // Calculate properties of Foldout boxes from the bottom to the top
            for (int i = Child.Count - 1; i >= 1; i--)
            {
                Child[i].PrePaint(g, new BoxSizeF(_sizes[i] * size.Width, size.Height));
                Child[i].Translate(Child[i].UpperRight, Filling);

                if (_expanded[i])
                {
                    Filled = Child[i].UpperLeft;
                    if (Stacking)
                        Filling = Child[i].UpperLeft;
                }
            }

            // If the normal box needs to expand, expand it, otherwise leave it
            _expanded[0] = Filled.X > 1f;
            if (_expanded[0])
                Child[0].PrePaint(g, new BoxSizeF(Math.Max(Filled.X, 1f), size.Height));
            else
                Child[0].PrePaint(g, size);
            Child[0].Translate(Child[0].UpperRight, Filled);
            Dirty = false;
        }
    }



}
