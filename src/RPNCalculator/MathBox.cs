/*
 * Provides the base for drawable math nodes. Each MathBox holds its DrawProps and a MathBoxArray
 * of children, which are reparented to the owner as they are added. Layout goes through the
 * abstract PrePaint(g), which the sealed Box override forwards to, and painting recurses into the
 * children. The centroid properties give an alignment point that defaults to the box middle; the
 * transformed forms and the edge distances are all derived from it. One static field, shared by
 * every instance, records the current selection, and Explode gathers the children's exploded forms
 * into a new array at reciprocal scale.
 */
using System;
using System.Drawing;

namespace RPNCalculator
{
    public class MathBoxArray : BoxArrayTemplate<MathBox>
    {
        public MathBoxArray(Box parent) : base(parent) { }
        public override void Add(MathBox value)
        {
            // The parent is set before adding, so a box placed into a new array always points at
            // that array's owner.
            value.Parent = _parent;
            base.Add(value);
        }
    }

    /// <summary>
    /// MathBox is the class that handles complicated math features it has two virtual functions PrePaint and Paint
    /// the PrePaint function must be called on MathBox after all transformations happen (scale, move), but before the
    /// MathBox gets painted.  If the Object has animation you call PrePaint before every Paint otherwise only call...
    /// PrePaint once.
    /// </summary>
    public abstract class MathBox : Box
    {
        // common properties that the MathUnit may need
        protected DrawProps _draw = null;
        private bool _useLightFont = false;

        /// <summary>
        /// Shared across all MathBox instances; the Selected setter updates it so that selecting
        /// one box deselects the previous one.
        /// </summary>
        private static MathBox _selectedItem = null;
        public MathBoxArray Child { get; protected set; } = null;

        public MathBox(DrawProps draw)
        {
            _draw = draw;
            Child = new MathBoxArray(this);
        }

        /// <summary>
        /// orginal BoxSize function
        /// </summary>
        /// <param name="g">graphics</param>
        public abstract void PrePaint(BoxGraphics g);

        public virtual PointF LocalCentroid
        {
            get { return LocalMiddle; }
        }
        public PointF LocalCentroidLeft
        {
            get { return new PointF(LocalUpperLeft.X, LocalCentroid.Y); }
        }
        public PointF LocalCentroidRight
        {
            get { return new PointF(LocalLowerRight.X, LocalCentroid.Y); }
        }
        public PointF LocalUpperCentroid
        {
            get { return new PointF(LocalCentroid.X, LocalUpperLeft.Y); }
        }
        public PointF LocalLowerCentroid
        {
            get { return new PointF(LocalCentroid.X, LocalLowerRight.Y); }
        }
        public PointF Centroid { get { return Transform.TransformPoint(LocalCentroid); } }
        public PointF CentroidLeft { get { return Transform.TransformPoint(LocalCentroidLeft); } }
        public PointF CentroidRight { get { return Transform.TransformPoint(LocalCentroidRight); } }
        public PointF UpperCentroid { get { return Transform.TransformPoint(LocalUpperCentroid); } }
        public PointF LowerCentroid { get { return Transform.TransformPoint(LocalLowerCentroid); } }
        public float WidthLeftCentroid
        {
            get { return Centroid.X - Left; }
        }
        public float WidthRightCentroid
        {
            get { return Right - Centroid.X; }
        }
        public float HeightTopCentroid
        {
            get { return Centroid.Y - Top; }
        }
        public float HeightBottomCentroid
        {
            get { return Bottom - Centroid.Y; }
        }
        /// <summary>
        /// One quarter of the font size; a 12-point font gives a local padding of 3, and if
        /// Elements[0] is 2 then Padding is 6.
        /// </summary>
        public float LocalPadding { get { return _draw.BoxFont.SizeInPoints / 4; } }
        public float Padding { get { return LocalPadding * Transform.Elements[0]; } }

        /// <summary>
        /// Marks the box Dirty only on an actual change, which forces the next PrePaint to
        /// remeasure with the other font.
        /// </summary>
        public virtual bool UseLightFont { get { return _useLightFont; } set { if (_useLightFont == value) return; _useLightFont = value; Dirty = true; } }
        
        /// <summary>
        /// Children whose InternalExplode returns null are left out. The others are scaled by the
        /// reciprocal of their Elements[0], so a child at 0.5 is scaled by 2.
        /// </summary>
        public virtual MathBoxArray Explode()
        {
            MathBoxArray a = new MathBoxArray(this);
            foreach (MathBox b in Child)
            {
                MathBox c = b.InternalExplode();
                if (c != null)
                {
                    c.TransformScale(1.0f / c.Transform.Elements[0], 1.0f / c.Transform.Elements[0]);
                    a.Add(c);
                }
            }
            return a;
        }
        /// <summary>
        /// Subclasses return null to be skipped by Explode.
        /// </summary>
        public virtual MathBox InternalExplode()
        {
            return this;
        }

        protected override void LocalPaintChildren(BoxGraphics g)
        {
            base.LocalPaintChildren(g);
            foreach (MathBox b in Child)
            {
                b.Paint(g);
            }
        }

        public static MathBox GetSelected()
        {
            return _selectedItem;
        }
        public static void Deselect()
        {
            if (_selectedItem != null)
                _selectedItem.Selected = false;
        }
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                // A box may only be shown as selected while it is the one recorded in
                // _selectedItem.
                if (base.Selected && _selectedItem != this) throw new Exception("Unexpected selection state");
                if (base.Selected == value) return;
                base.Selected = value;
                // When B is selected while A is, Deselect runs A's setter, which clears A and sets
                // _selectedItem to null; B is then recorded. When B deselects itself, the inner
                // call returns early because B is already false.
                Deselect();
                _selectedItem = value ? this : null;
            }
        }
        protected void PaintHighlight(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintHighlight(g);
            PopMatrix(g);
        }
        public virtual void PaintMacroHighlight(MacroBox m, BoxGraphics g)
        {
            PushMatrix(g);
            foreach(MathBox mb in Child)
            {
                mb.PaintMacroHighlight(m, g);
            }
            PopMatrix(g);
        }
        protected virtual void LocalPaintHighlight(BoxGraphics g)
        {
            if (Selected)
            {
                // The outline is grown by LocalPadding on every side, so it never touches the
                // box's own edges.
                BoxRectangleF rect = new BoxRectangleF(LocalLeft - LocalPadding, LocalTop - LocalPadding, LocalWidth + LocalPadding * 2, LocalHeight + LocalPadding * 2);
                g.DrawRectangle(StackBox.HighlightPen, rect);
            }
        }
        public sealed override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            PrePaint(g);
        }
        public sealed override bool MouseClick(PointF pt)
        {
            return MouseClick(pt, 0);
        }
        public virtual bool MouseClick(PointF pt, float tolerance)
        {
            // The point is in local coordinates, and tolerance widens the bounds on each side;
            // with LocalRight 10 and tolerance 2, X = 11.5 still hits. A miss deselects this box
            // as a side effect.
            Selected = pt.X - tolerance <= LocalRight && pt.X + tolerance >= LocalLeft && pt.Y - tolerance <= LocalBottom && pt.Y + tolerance >= LocalTop;
            return Selected;
        }
        public virtual bool MacroMouseClick(PointF pt)
        {
            foreach (MathBox b in Child)
            {
                // Bounds is checked in the parent's coordinates, then the point is converted into
                // the child's local space before recursing; the first child that handles the click
                // stops the search.
                if (b.Bounds.Contains(pt) && b.MacroMouseClick(b.Transform.InvertTransformPoint(pt))) return true;
            }
            return false;
        }
        /// <summary>
        /// Navigation is resolved by the parent; when no source box is given, the box it returns
        /// becomes selected.
        /// </summary>
        public override Box OnKeyDirection(KeyDirection dir, Box src)
        {
            Box lastItem = Parent.OnKeyDirection(dir, this);
            if (src == null && lastItem != null)
            {
                lastItem.Selected = true;
            }
            return lastItem;
        }
    }
}
