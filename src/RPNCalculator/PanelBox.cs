/*
 * Holds several child boxes with a parallel list of names and shows one of them, the pane at index
 * _active. Only that pane is painted, gets mouse input and passes invalidations upward, but
 * PrePaint lays out every pane at the panel's full size. Activate switches panes by name and
 * raises Deactivated, Activated and Changed, in that order, or raises only NoChange when the pane
 * is already active. Read and Write save the active pane's name as an "active" attribute and
 * restore it.
 */
using System;
using System.Drawing;
using System.Xml;

namespace RPNCalculator
{
    // Several panes filling the same space; only the active one is drawn and touched
    public class PanelBox : Box, BoxLayoutPersitible
    {
        public delegate void PanelAction(string pane);

        /// <summary>
        /// Parallel to the children: _names[i] names Child[i], because the constructor adds the
        /// boxes in array order.
        /// </summary>
        private string[] _names;
        /// <summary>
        /// Index into both _names and Child. It starts at 0, so the first pane is active until
        /// Activate or Read changes it.
        /// </summary>
        private int _active;

        public PanelBox(Box[] boxes, string[] names)
        {
            _names = names;
            foreach (Box b in boxes)
                Child.Add(b);
        }

        public event PanelAction Activated, Deactivated;

        public event Action Changed, NoChange;

        public bool HasPane(string name)
        {
            // The empty string is never treated as a pane name, even if it is in the list. A null
            // name (for example, a missing XML attribute) is rejected unless the list holds null.
            return name != "" && Array.IndexOf(_names, name) >= 0;
        }

        public void Activate(string name)
        {
            int index = Array.IndexOf(_names, name);
            // Re-activating the current pane raises only NoChange, with no repaint and no layout.
            if (index == _active)
            {
                NoChange?.Invoke();
                return;
            }
            // The old name is taken before _active is overwritten, so Deactivated gets the pane
            // being left.
            string old = _names[_active];
            _active = index;
            Deactivated?.Invoke(old);
            Activated?.Invoke(name);
            Changed?.Invoke();
            // Dirty makes the next PrePaint lay out again even though the size is unchanged.
            Dirty = true;
            Invalidate(true);
        }

        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            // Layout is skipped when nothing is marked dirty and the size matches the last one.
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight)
                return;
            LocalUpperLeft = new PointF(0f, 0f);
            LocalLowerRight = size.ToPointF();
            foreach (Box b in Child)
                b.PrePaint(g, size);
            Dirty = false;
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            Child[_active].Paint(g);
            PopMatrix(g);
        }

        public override bool MouseClick(PointF pt)
        {
            Box b = Child[_active];
            // The point is in panel coordinates. It is tested against the active pane's bounds,
            // then mapped into the pane's own coordinates through its inverse transform. A point
            // outside the pane gives false, and the pane never sees it.
            return b.Bounds.Contains(pt) && b.MouseClick(b.Transform.InvertTransformPoint(pt));
        }

        public override bool MouseDoubleClick(PointF pt)
        {
            Box b = Child[_active];
            return b.Bounds.Contains(pt) && b.MouseDoubleClick(b.Transform.InvertTransformPoint(pt));
        }

        public override bool MouseDown(PointF pt)
        {
            Box b = Child[_active];
            return b.Bounds.Contains(pt) && b.MouseDown(b.Transform.InvertTransformPoint(pt));
        }

        public override Box NotifyChildInvalidate(Box child)
        {
            // Invalidations from hidden panes return null and so go no further. Only the panel
            // itself, or a box that IsDescendant of the active pane, reaches the base handler.
            if (child == this || child.IsDescendant(Child[_active]))
                return base.NotifyChildInvalidate(child);
            return null;
        }

        public void Read(XmlNode node)
        {
            string pane = node.Attributes["active"]?.Value;
            // An unknown or missing pane name leaves the current pane as it is. A known one
            // switches through Activate, so its events fire during loading.
            if (HasPane(pane))
                Activate(pane);
        }

        public void Write(string name, XmlWriter xml)
        {
            xml.WriteStartElement(name);
            xml.WriteAttributeString("active", _names[_active]);
            xml.WriteEndElement();
        }
    }
}
