/*
 * Defines the abstract base for a tree of rectangular drawable boxes. Each box stores two local
 * corners and a transform into its parent's space; every other point and bounds is computed on
 * demand and cached until a corner or transform changes. Invalidation requests gather in one
 * static queue, trimmed so that no queued box lies inside another. PaintInvalidated drains the
 * queue in two passes: PrePaint for dirty boxes, then Paint for every queued box under its
 * ancestors' transforms. Mouse calls descend through children, mapping the point into each child's
 * local space, and BindControl must be called before redraw requests reach the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RPNCalculatorAndroid;

namespace RPNCalculator
{
    public abstract class Box
    {
        /// <summary>
        /// Shared by every box; Invalidate asks it to redraw only while it is set.
        /// </summary>
        protected static EverythingView _parentControl;

        public enum KeyDirection
        {
            Up,
            Down,
            Left,
            Right
        };

        /// <summary>
        /// Queue of boxes to repaint on the next PaintInvalidated. Invalidate keeps it free of
        /// duplicates and of boxes that contain or are contained by another entry.
        /// </summary>
        private static List<Box> _boxesToInvalidate;

        /// <summary>
        /// Static and shared; MouseUp forwards to it when it is another box, then clears it.
        /// </summary>
        protected static Box MouseDownTarget = null;

        /// <summary>
        /// While true, boxes are still queued but the view is not asked to redraw.
        /// </summary>
        public static bool SuspendInvalidate = false;

        /// <summary>
        /// Starts true; Invalidate(bool) only ORs into it and never clears it.
        /// </summary>
        public static bool NeedsFullInvalidate = true;

        /// <summary>
        /// Maps this box's local coordinates into its parent's coordinates; the non-Local point
        /// properties are computed through it.
        /// </summary>
        private BoxMatrix _transform;
        /// <summary>
        /// Single slot written by PushMatrix and read by PopMatrix, so each push on a box must be
        /// matched by its pop before that box pushes again.
        /// </summary>
        private BoxMatrix _oldMatrix;
        /// <summary>
        /// The upper-left and lower-right local corners are the only stored geometry. The nullable
        /// local points below are cached values derived from them.
        /// </summary>
        private PointF _localUpperLeft;
        private PointF? _localLowerLeft;
        private PointF? _localUpperRight;
        private PointF _localLowerRight;
        private PointF? _localMiddle;
        private PointF? _localMiddleLeft;
        private PointF? _localMiddleRight;
        private PointF? _localUpperMiddle;
        private PointF? _localLowerMiddle;
        private BoxRectangleF _localBounds;
        /// <summary>
        /// Caches of the local points mapped through Transform; null means they must be recomputed.
        /// </summary>
        private PointF? _upperLeft;
        private PointF? _lowerLeft;
        private PointF? _upperRight;
        private PointF? _lowerRight;
        private PointF? _middle;
        private PointF? _middleLeft;
        private PointF? _middleRight;
        private PointF? _upperMiddle;
        private PointF? _lowerMiddle;
        private BoxRectangleF _bounds;

        private bool _selected;

        static Box()
        {
            _boxesToInvalidate = new List<Box>();
        }

        /// <summary>
        /// Starts with an identity transform and an empty child collection that belongs to this
        /// box.
        /// </summary>
        public Box()
        {
            Transform = new BoxMatrix();
            Child = new BoxArray(this);
        }

        public static void BindControl(EverythingView parentControl)
        {
            _parentControl = parentControl;
        }

        public static EverythingView ParentControl
        {
            get { return _parentControl; }
        }

        public void Invalidate()
        {
            Invalidate(this);
        }

        /// <summary>
        /// ORing keeps an earlier request for a full redraw from being cancelled by a later false.
        /// </summary>
        public void Invalidate(bool forceFullRedraw)
        {
            NeedsFullInvalidate |= forceFullRedraw;
            Invalidate(this);
        }

        /// <summary>
        /// Empties the queue because a full redraw already covers every pending box.
        /// </summary>
        public static void OnFullInvalidate()
        {
            _boxesToInvalidate.Clear();
        }

        /// <summary>
        /// NotifyChildInvalidate is called on this box, not on who, so ancestors of this box may
        /// substitute another box or return null to skip queuing. For example, if the queue holds
        /// child C and its parent P is invalidated, P is not inside C, but C is inside P, so C is
        /// removed and P is added. Invalidating C afterwards returns early because C lies inside P.
        /// </summary>
        public void Invalidate(Box who)
        {
            if (who == null)
                return;
            who = NotifyChildInvalidate(who);
            if (who != null)
            {
                if (_boxesToInvalidate.Contains(who))
                    return;
                for (int ii = _boxesToInvalidate.Count - 1; ii >= 0; ii--)
                {
                    if (who.IsDescendant(_boxesToInvalidate[ii]))
                        return;
                    if (who.IsAncestor(_boxesToInvalidate[ii]))
                        _boxesToInvalidate.RemoveAt(ii);
                }
                _boxesToInvalidate.Add(who);
            }
            // The view is asked to redraw even when who was dropped, provided the queue already
            // holds work.
            if (_boxesToInvalidate.Count == 0)
                return;
            if (_parentControl != null && !SuspendInvalidate)
                _parentControl.Invalidate();
        }

        /// <summary>
        /// Passes the child up the parent chain unchanged; the root returns it. An override at any
        /// level can return a different box, or null to drop the request.
        /// </summary>
        public virtual Box NotifyChildInvalidate(Box child)
        {
            if (Parent == null) return child;
            return Parent.NotifyChildInvalidate(child);
        }

        /// <summary>
        /// Returns false when nothing is queued. The queue is swapped for a new list first, so
        /// invalidations raised while painting are saved for the next pass and are not lost.
        /// </summary>
        public static bool PaintInvalidated(BoxGraphics g)
        {
            if (_boxesToInvalidate.Count == 0)
            {
                return false;
            }
            List<Box> list = _boxesToInvalidate;
            _boxesToInvalidate = new List<Box>();
            foreach (Box b in list)
            {
                // Only dirty boxes get PrePaint; the flag is not cleared here.
                if (!b.Dirty) 
                    continue;
                // The size is measured in root coordinates. For example, local corners (0,0) and
                // (10,5) under a 2x scale give a size of 20 by 10.
                BoxMatrix transform = b.AccumulateTransform();
                PointF upperleft = transform.TransformPoint(b.LocalUpperLeft);
                PointF lowerright = transform.TransformPoint(b.LocalLowerRight);
                BoxSizeF size = new BoxSizeF(lowerright.X - upperleft.X, lowerright.Y - upperleft.Y);
                b.PrePaint(g, size);
            }
            // Every queued box is painted, dirty or not. The graphics get the ancestors' combined
            // transform, and Paint adds the box's own transform.
            foreach (Box b in list)
            {
                BoxMatrix transform = b.AccumulateParentTransform();
                g.MultiplyTransform(transform);
                b.Paint(g);
                // Undoes the parent transform by multiplying with its inverse instead of restoring
                // a saved copy.
                g.MultiplyTransform(transform.Inverse());
            }
            return true;
        }

        public abstract void PrePaint(BoxGraphics g, BoxSizeF size);

        /// <summary>
        /// Left, Right, Top, Bottom, Width and Height are in parent coordinates, from the
        /// transformed corners. The Local* properties stay in untransformed space.
        /// </summary>
        public virtual float Left
        {
            get { return UpperLeft.X; }
        }

        public virtual float Right
        {
            get { return LowerRight.X; }
        }

        public virtual float Top
        {
            get { return UpperLeft.Y; }
        }

        public virtual float Bottom
        {
            get { return LowerRight.Y; }
        }

        public virtual float Width
        {
            get { return Right - Left; }
        }

        public virtual float Height
        {
            get { return Bottom - Top; }
        }

        public Box Parent { get; set; }

        public BoxArray Child { get; protected set; }

        /// <summary>
        /// A box counts as its own descendant, so IsAncestor is also true for the box itself.
        /// Invalidate depends on this.
        /// </summary>
        public bool IsDescendant(Box possibleAncestor)
        {
            if (this == possibleAncestor) return true;
            if (Parent == null) return false;
            return Parent.IsDescendant(possibleAncestor);
        }

        public bool IsAncestor(Box possibleDescendant)
        {
            return possibleDescendant.IsDescendant(this);
        }

        /// <summary>
        /// Matches the exact runtime type only; a subclass of ancestorType does not match.
        /// </summary>
        public bool IsDescendant(Type ancestorType)
        {
            if (GetType() == ancestorType) return true;
            if (Parent == null) return false;
            return Parent.IsDescendant(ancestorType);
        }

        private bool _dirty = true;

        /// <summary>
        /// Setting true marks every ancestor dirty as well. Setting false affects only this box.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            protected set
            {
                _dirty = value;
                if (_dirty && Parent != null) Parent.Dirty = true;
            }
        }

        public void MakeDirty()
        {
            Dirty = true;
        }

        public virtual void Paint(BoxGraphics g)
        {
            PaintChildren(g);
        }

        protected virtual void LocalPaintChildren(BoxGraphics g)
        {
            foreach (Box b in Child) 
                b.Paint(g);
        }

        /// <summary>
        /// Children draw in this box's coordinate space between the push and the pop.
        /// </summary>
        protected virtual void PaintChildren(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintChildren(g);
            PopMatrix(g);
        }

        public BoxMatrix Transform
        {
            get
            {
                return _transform;
            }
            // Replacing the matrix clears the cached points. Changing the returned matrix in place
            // does not, so the Transform* helpers below clear the caches themselves.
            set
            {
                _transform = value;
                InvalidateCalculatedPoints();
            }
        }

        /// <summary>
        /// Combines the root's transform first, down to this box, to map local points into root
        /// coordinates. The result is always a new matrix, so no box's Transform is changed.
        /// </summary>
        public BoxMatrix AccumulateTransform()
        {
            BoxMatrix parent = AccumulateParentTransform();
            parent.Multiply(Transform);
            return parent;
        }

        public BoxMatrix AccumulateParentTransform()
        {
            // A root box has no parent transform, so it gets a new identity matrix.
            return Parent == null ? new BoxMatrix() : Parent.AccumulateTransform();
        }

        public void PushMatrix(BoxGraphics g)
        {
            // The graphics transform is cloned so that later changes to g do not alter the saved
            // copy.
            _oldMatrix = g.Transform.Clone();
            g.MultiplyTransform(Transform);
        }

        public void PopMatrix(BoxGraphics g)
        {
            g.Transform = _oldMatrix;
        }

        /// <summary>
        /// The two stored corners are the sources for the other points, so they are not cleared.
        /// </summary>
        private void InvalidateCalculatedPoints()
        {
            _localLowerLeft = null;
            _localUpperRight = null;
            _localMiddle = null;
            _localMiddleLeft = null;
            _localMiddleRight = null;
            _localUpperMiddle = null;
            _localLowerMiddle = null;
            _localBounds = null;
            _upperLeft = null;
            _lowerLeft = null;
            _upperRight = null;
            _lowerRight = null;
            _middle = null;
            _middleLeft = null;
            _middleRight = null;
            _upperMiddle = null;
            _lowerMiddle = null;
            _bounds = null;
        }

        public void TransformScale(float sx, float sy)
        {
            Transform.Scale(sx, sy);
            InvalidateCalculatedPoints();
        }

        public void TransformTranslate(float dx, float dy)
        {
            Transform.Translate(dx, dy);
            InvalidateCalculatedPoints();
        }

        public void TransformTranslate(float dx, float dy, BoxMatrixOrder append)
        {
            Transform.Translate(dx, dy, append);
            InvalidateCalculatedPoints();
        }

        public void TransformReset()
        {
            Transform.Reset();
            InvalidateCalculatedPoints();
        }

        /// <summary>
        /// Getter and setter copy values in and out. Setting a corner clears every derived point.
        /// </summary>
        public PointF LocalUpperLeft
        {
            get
            {
                return new PointF(_localUpperLeft.X, _localUpperLeft.Y);
            }
            protected set
            {
                _localUpperLeft = value;
                InvalidateCalculatedPoints();
            }
        }

        public PointF LocalLowerLeft
        {
            get
            {
                // Computed from the stored corners the first time and cached until
                // InvalidateCalculatedPoints clears it.
                return (_localLowerLeft ??
                        (_localLowerLeft = new PointF(LocalLeft, LocalBottom))).Value;
            }
        }

        public PointF LocalUpperRight
        {
            get
            {
                return (_localUpperRight ??
                        (_localUpperRight = new PointF(LocalRight, LocalTop))).Value;
            }
        }

        public PointF LocalLowerRight
        {
            get
            {
                return new PointF(_localLowerRight.X, _localLowerRight.Y);
            }
            protected set
            {
                _localLowerRight = value;
                InvalidateCalculatedPoints();
            }
        }

        public PointF LocalMiddle
        {
            get
            {
                // For example, corners (0,0) and (10,4) give a middle of (5,2).
                return (_localMiddle ??
                        (_localMiddle = new PointF((LocalLeft + LocalRight) / 2, (LocalTop + LocalBottom) / 2))).Value;
            }
        }

        public PointF LocalMiddleLeft
        {
            get
            {
                return (_localMiddleLeft ??
                        (_localMiddleLeft = new PointF(LocalLeft, ((LocalTop + LocalBottom) / 2)))).Value;
            }
        }
        
        public PointF LocalMiddleRight
        {
            get
            {
                return (_localMiddleRight ??
                        (_localMiddleRight = new PointF(LocalRight, ((LocalTop + LocalBottom) / 2)))).Value;
            }
        }

        public PointF LocalUpperMiddle
        {
            get
            {
                return (_localUpperMiddle ??
                        (_localUpperMiddle = new PointF(((LocalLeft + LocalRight) / 2), LocalTop))).Value;
            }
        }

        public PointF LocalLowerMiddle
        {
            get
            {
                return (_localLowerMiddle ??
                        (_localLowerMiddle = new PointF(((LocalLeft + LocalRight) / 2), LocalBottom))).Value;
            }
        }

        /// <summary>
        /// The cached rectangle is returned as the same instance on each call until the next
        /// invalidation.
        /// </summary>
        public BoxRectangleF LocalBounds
        {
            get
            {
                return _localBounds != null
                           ? _localBounds
                           : (_localBounds =
                              new BoxRectangleF(LocalLeft, LocalTop, LocalWidth, LocalHeight));
            }
        }

        public float LocalLeft
        {
            get
            {
                return LocalUpperLeft.X;
            }
        }

        public float LocalRight
        {
            get
            {
                return LocalLowerRight.X;
            }
        }

        public float LocalTop
        {
            get
            {
                return LocalUpperLeft.Y;
            }
        }

        public float LocalBottom
        {
            get
            {
                return LocalLowerRight.Y;
            }
        }

        public float LocalWidth
        {
            get
            {
                return LocalLowerRight.X - LocalUpperLeft.X;
            }
        }

        public float LocalHeight
        {
            get
            {
                return LocalLowerRight.Y - LocalUpperLeft.Y;
            }
        }

        public PointF UpperLeft
        {
            get
            {
                // Uses only this box's own Transform, so the result is in the parent's
                // coordinates, not the screen's.
                return (_upperLeft ??
                        (_upperLeft = Transform.TransformPoint(LocalUpperLeft))).Value;
            }
        }

        public PointF LowerLeft
        {
            get
            {
                return (_lowerLeft ??
                        (_lowerLeft = Transform.TransformPoint(LocalLowerLeft))).Value;
            }
        }

        public PointF UpperRight
        {
            get
            {
                return (_upperRight ??
                        (_upperRight = Transform.TransformPoint(LocalUpperRight))).Value;
            }
        }

        public PointF LowerRight
        {
            get
            {
                return (_lowerRight ??
                        (_lowerRight = Transform.TransformPoint(LocalLowerRight))).Value;
            }
        }

        public PointF Middle
        {
            get
            {
                return (_middle ??
                        (_middle = Transform.TransformPoint(LocalMiddle))).Value;
            }
        }

        public PointF MiddleLeft
        {
            get
            {
                return (_middleLeft ??
                        (_middleLeft = Transform.TransformPoint(LocalMiddleLeft))).Value;
            }
        }

        public PointF MiddleRight
        {
            get
            {
                return (_middleRight ??
                        (_middleRight = Transform.TransformPoint(LocalMiddleRight))).Value;
            }
        }

        public PointF UpperMiddle
        {
            get
            {
                return (_upperMiddle ??
                        (_upperMiddle = Transform.TransformPoint(LocalUpperMiddle))).Value;
            }
        }

        public PointF LowerMiddle
        {
            get
            {
                return (_lowerMiddle ??
                        (_lowerMiddle = Transform.TransformPoint(LocalLowerMiddle))).Value;
            }
        }

        /// <summary>
        /// Spans only the transformed upper-left and lower-right corners. For example, local
        /// corners (0,0) and (10,5) translated by (3,4) give (3,4,10,5).
        /// </summary>
        public BoxRectangleF Bounds
        {
            get
            {
                if (_bounds != null) return _bounds;
                PointF upperleft = UpperLeft;
                PointF lowerright = LowerRight;
                return (_bounds =
                        new BoxRectangleF(upperleft.X, upperleft.Y, lowerright.X - upperleft.X, lowerright.Y - upperleft.Y));
            }
        }

        //if a LocalProperty is changed, you should call InvalidateCalculatedPoints() and move on
        //you should not recalculate things like UpperLeft when a LocalProperty changes
        //therefore things like UpperLeft should not be settable

        public void Translate(PointF referencePoint, PointF destination)
        {
            // Appended so the shift happens in parent space after the existing transform. For
            // example, moving reference point (2,2) to (5,1) translates by (3,-1).
            TransformTranslate(destination.X - referencePoint.X, destination.Y - referencePoint.Y, BoxMatrixOrder.Append);
            InvalidateCalculatedPoints();
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Max(float a, float b, float c)
        {
            return Max(Max(a, b), c);
        }

        public static float Max(float a, float b, float c, float d)
        {
            return Max(Max(a, b), Max(c, d));
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Min(float a, float b, float c)
        {
            return Min(Min(a, b), c);
        }

        public static float Min(float a, float b, float c, float d)
        {
            return Min(Min(a, b), Min(c, d));
        }

        public virtual bool MouseEnter()
        {
            return false;
        }
        
        public virtual bool MouseLeave()
        {
            return false;
        }

        public virtual bool MouseClick(float x, float y)
        {
            return MouseClick(new PointF(x, y));
        }

        /// <summary>
        /// pt is in this box's local space, which is where child Bounds live. Each containing
        /// child, in collection order, gets pt mapped into its own local space, and the first one
        /// that returns true stops the search. A base box never handles a click itself.
        /// </summary>
        public virtual bool MouseClick(PointF pt)
        {
            foreach (Box b in Child)
            {
                if (b.Bounds.Contains(pt))
                {
                    if (b.MouseClick(b.Transform.InvertTransformPoint(pt)))
                        return true;
                }
            }
            return false;
        }

        public virtual bool MouseDoubleClick(float x, float y)
        {
            return MouseDoubleClick(new PointF(x, y));
        }

        public virtual bool MouseDoubleClick(PointF pt)
        {
            foreach (Box b in Child)
            {
                if (b.Bounds.Contains(pt))
                {
                    if (b.MouseDoubleClick(b.Transform.InvertTransformPoint(pt)))
                        return true;
                }
            }
            return false;
        }

        public bool MouseDown(float x, float y)
        {
            return MouseDown(new PointF(x, y));
        }

        public virtual bool MouseDown(PointF pt)
        {
            foreach (Box b in Child)
            {
                if (b.Bounds.Contains(pt))
                {
                    if (b.MouseDown(b.Transform.InvertTransformPoint(pt)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The shared target is cleared even when it was this box or was already null.
        /// </summary>
        public virtual void MouseUp()
        {
            if (MouseDownTarget != null && MouseDownTarget != this)
                MouseDownTarget.MouseUp();
            MouseDownTarget = null;
        }

        public virtual bool Selected
        {
            get
            {
                return _selected;
            }
            // Invalidates on every set, even when the value is unchanged.
            set
            {
                _selected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Returning null means this box offers no box to move to in that direction.
        /// </summary>
        public virtual Box OnKeyDirection(KeyDirection dir, Box src)
        {
            return null;
        }
    }
}
