/*
 * Provides abstract layout bases for boxes built from two or three child boxes. MathDouble places
 * two children side by side, and MathTriple places a centre box between them. MathSuper and
 * MathSub place a scaled right child raised or lowered beside the left one. Each constructor
 * stores the children and adds them to Child. Each PrePaint runs only while Dirty is set. It first
 * lays out the children so their sizes are known, then sets its own bounds to
 * (0,0)–(width,height), clears Dirty and moves the children into place. LocalCentroid chooses
 * which child point the whole box aligns on.
 */
using System;
using System.Linq;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;

using System.Xml.XPath;
using Math = System.Math;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Math application with more than one argument.
    /// </summary>
    public abstract class MathDouble : MathValue
    {
        protected MathBox _lhs;
        protected MathBox _rhs;


        /// <summary>
        /// Left-hand side of this calculation.
        /// </summary>
        public virtual MathValue LHS
        {
            get
            {
                return _lhs as MathValue;
            }
        }

        /// <summary>
        /// Right-hand side of this calculation.
        /// </summary>
        public virtual MathValue RHS
        {
            get
            {
                return _rhs as MathValue;
            }
        }


        /// <summary>
        /// Children are added to Child in left-to-right order.
        /// </summary>
        public MathDouble(MathBox lhs, MathBox rhs, Irrational value, DrawProps draw) : base(value, draw)
        {
            _lhs = lhs;
            _rhs = rhs;

            Child.Add(_lhs);
            Child.Add(_rhs);
        }

        public override System.Drawing.PointF LocalCentroid
        {
            get
            {
                // The box aligns on the right-side centroid of its left child.
                return _lhs.CentroidRight;
            }
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            // Both children share one centroid line at y = heightTop. For example, tops 10 and 7
            // with bottoms 5 and 12 give heightTop 10, heightBottom 12 and height 22.
            var heightTop = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
            var heightBottom = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            var height = heightTop + heightBottom;

            // A single LocalPadding separates the children. Widths 20 and 30 with padding 4 give
            // 54.
            var width = _lhs.Width + _rhs.Width + LocalPadding;

            LocalUpperLeft = new System.Drawing.PointF(0, 0);
            LocalLowerRight = new System.Drawing.PointF(width, height);
            Dirty = false;

            // The left child is pinned by its left centroid and the right child by its right
            // centroid, both on the shared line, so the padding ends up between them.
            _lhs.Translate(_lhs.CentroidLeft, new System.Drawing.PointF(LocalLeft, heightTop));
            _rhs.Translate(_rhs.CentroidRight, new System.Drawing.PointF(LocalRight, heightTop));
        }
    }


    public abstract class MathTriple : MathValue
    {
        protected MathBox _lhs;
        protected MathBox _center;
        protected MathBox _rhs;


        /// <summary>
        /// Left-hand side of this calculation.
        /// </summary>
        public virtual MathValue LHS
        {
            get
            {
                return _lhs as MathValue;
            }
        }

        /// <summary>
        /// Right-hand side of this calculation.
        /// </summary>
        public virtual MathValue RHS
        {
            get
            {
                return _rhs as MathValue;
            }
        }

        
        public MathTriple(MathBox lhs, MathBox center, MathBox rhs, Irrational value, DrawProps draw) : base(value, draw)
        {
            _lhs = lhs;
            _rhs = rhs;
            _center = center;

            // The centre box uses the light font only when both sides do.
            _center.UseLightFont = _lhs.UseLightFont && _rhs.UseLightFont;

            Child.Add(_lhs);
            Child.Add(_center);
            Child.Add(_rhs);
        }

        public override System.Drawing.PointF LocalCentroid
        {
            get
            {
                return _center.Centroid;
            }
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _center.PrePaint(g);
            _rhs.PrePaint(g);

            // All three children share the centroid line at heightTop, taken as the largest upper
            // part.
            var heightTop = Box.Max(_lhs.HeightTopCentroid, _center.HeightTopCentroid, _rhs.HeightTopCentroid);
            var heightBottom = Box.Max(_lhs.HeightBottomCentroid, _center.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            var height = heightTop + heightBottom;

            // The centre's centroid falls at x = leftWidth. For example, lhs width 20, centre
            // halves 6 and 6, rhs width 30 and padding 4 give leftWidth 30, rightWidth 40 and
            // width 70.
            var leftWidth = _lhs.Width + _center.WidthLeftCentroid + LocalPadding;
            var rightWidth = _center.WidthRightCentroid + _rhs.Width + LocalPadding;
            var width = leftWidth + rightWidth;

            LocalUpperLeft = new System.Drawing.PointF(0, 0);
            LocalLowerRight = new System.Drawing.PointF(width, height);
            Dirty = false;

            _lhs.Translate(_lhs.CentroidLeft, new System.Drawing.PointF(LocalLeft, heightTop));
            _rhs.Translate(_rhs.CentroidRight, new System.Drawing.PointF(LocalRight, heightTop));
            _center.Translate(_center.Centroid, new System.Drawing.PointF(leftWidth, heightTop));
        }
    }


    /// <summary>
    /// Math boxes where LHS of this calculation is raised by power of RHS of this calculation.
    /// </summary>
    public abstract class MathSuper : MathDouble
    {
        /// <summary>
        /// This factor scales the right child in both axes and also scales the padding.
        /// </summary>
        protected float _scale;

        
        public MathSuper(MathBox lhs, MathBox rhs, float scale, Irrational value, DrawProps draw) : base(lhs, rhs, value, draw)
        {
            _scale = scale;
        }

        public override System.Drawing.PointF LocalCentroid
        {
            get
            {
                // Aligns on the left child's centroid, so the raised part does not shift the box's
                // alignment.
                return _lhs.Centroid;
            }
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);
            // The scale is applied after the child's own layout and before its sizes are read
            // below.
            _rhs.TransformScale(_scale, _scale);

            // Picks the height so the two children fit when the left child sits at the bottom and
            // the right child at the top. For example, lhs height 20 (top 12, bottom 8) and rhs
            // height 10 (top 6, bottom 4): since 12 > 4, h = 20 + 6 = 26.
            var h = _lhs.HeightTopCentroid > _rhs.HeightBottomCentroid ? _lhs.Height + _rhs.HeightTopCentroid : _lhs.HeightBottomCentroid + _rhs.Height;
            var w = _lhs.Width + _rhs.Width + (LocalPadding * _scale);
            LocalUpperLeft = new System.Drawing.PointF(0, 0);
            LocalLowerRight = new System.Drawing.PointF(w, h);
            Dirty = false;

            // The left child is pinned to the lower-left corner and the right child to the
            // upper-right, which raises the right child.
            _lhs.Translate(_lhs.LowerLeft, LocalLowerLeft);
            _rhs.Translate(_rhs.UpperRight, LocalUpperRight);
        }
    }

    /// <summary>
    /// Math boxes where RHS of this calculation lowers LHS of this calculation.
    /// </summary>
    public abstract class MathSub : MathSuper
    {
        public MathSub(MathBox lhs, MathBox rhs, float scale, Irrational value, DrawProps draw) : base(lhs, rhs, scale, value, draw)
        {
        }

        /// <summary>
        /// Mirrors MathSuper's layout vertically and keeps its centroid and scale.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);
            _rhs.TransformScale(_scale, _scale);

            // With lhs height 20 (top 12, bottom 8) and rhs height 10 (top 6, bottom 4): since 8 >
            // 6, h = 20 + 4 = 24.
            var h = _lhs.HeightBottomCentroid > _rhs.HeightTopCentroid ? _lhs.Height + _rhs.HeightBottomCentroid : _lhs.HeightTopCentroid + _rhs.Height;
            var w = _lhs.Width + _rhs.Width + (LocalPadding * _scale);
            LocalUpperLeft = new System.Drawing.PointF(0, 0);
            LocalLowerRight = new System.Drawing.PointF(w, h);
            Dirty = false;

            // The left child is pinned to the upper-left and the right child to the lower-right,
            // which lowers the right child.
            _lhs.Translate(_lhs.UpperLeft, LocalUpperLeft);
            _rhs.Translate(_rhs.LowerRight, LocalLowerRight);
        }
    }
}
