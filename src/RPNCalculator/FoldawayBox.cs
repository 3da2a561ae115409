/*
 * A container whose child 0 is a base view and whose other children are panes expanded or
 * collapsed by name. Flags in _expanded are indexed like Child. Each change fires Expanded or
 * Collapsed plus ExpandChanged, marks child 0 and this box dirty, then invalidates. Painting,
 * mouse handling and invalidation walk the children in order and skip collapsed ones. Unless
 * Stacking is set, they stop after the first expanded pane past child 0, so only that pane shows.
 * Pane states round-trip through XML attributes, and _sizes is kept for subclasses; this class
 * never reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace RPNCalculator
{
    public abstract class FoldawayBox : Box, BoxLayoutPersitible
    {
        public delegate void FoldawayAction(string pane);

        /// <summary>
        /// Maps pane names to child indices. Children with an empty name are left out and cannot be
        /// addressed by name, and a repeated name keeps the last index.
        /// </summary>
        protected Dictionary<string, int> _namedIndices = new Dictionary<string, int>();
        /// <summary>
        /// One flag per child; the caller's array is kept by reference and modified, so it must be
        /// at least as long as boxes.
        /// </summary>
        protected bool[] _expanded;
        protected float[] _sizes;

        public FoldawayBox(Box[] boxes, float[] sizes, string[] names, bool[] expanded)
        {
            _sizes = sizes;
            _expanded = expanded;
            // Child 0 starts visible, and ExpandPane, CollapsePane and TogglePane throw if asked
            // to change it.
            _expanded[0] = true;
            for (int i = 0; i < boxes.Count(); ++i)
            {
                Child.Add(boxes[i]);
                // names is read at every box index, so it must be at least as long as boxes.
                if (names[i] != "")
                    _namedIndices[names[i]] = i;
            }
            // The default shows only one pane beside child 0 at a time.
            Stacking = false;
        }

        public bool HasPane(string name)
        {
            return _namedIndices.ContainsKey(name);
        }

        public Box Pane(string name)
        {
            return Child[_namedIndices[name]];
        }

        /// <summary>
        /// When false, only the first expanded pane after child 0 is painted and gets input. When
        /// true, every expanded pane does.
        /// </summary>
        public bool Stacking { get; set; }

        public event FoldawayAction Expanded, Collapsed;

        public event FoldawayAction ExpandChanged;

        public void ExpandPane(string name)
        {
            // An unknown name throws from the dictionary indexer, and index 0 throws
            // InvalidOperationException. Other panes are not collapsed, so without Stacking a
            // lower expanded pane can still hide this one.
            int index = _namedIndices[name];
            if (index == 0)
                throw new InvalidOperationException();
            if (!_expanded[index])
            {
                _expanded[index] = true;
                Expanded?.Invoke(name);
                ExpandChanged?.Invoke(name);
                Child[0].MakeDirty();
                Dirty = true;
                Invalidate();
            }
        }

        public void ExpandSolo(string name)
        {
            foreach (KeyValuePair<string, int> kvp in _namedIndices)
            {
                // Changes only entries that differ from the target of "only name expanded". An
                // unknown name collapses every named pane, including child 0 if it was named. The
                // repaint at the end happens even when nothing changed.
                if (_expanded[kvp.Value] != (kvp.Key == name))
                {
                    if (kvp.Key == name)
                    {
                        _expanded[kvp.Value] = true;
                        Expanded?.Invoke(kvp.Key);
                        ExpandChanged?.Invoke(name);
                    }
                    else
                    {
                        _expanded[kvp.Value] = false;
                        Collapsed?.Invoke(kvp.Key);
                        ExpandChanged?.Invoke(kvp.Key);
                    }
                }
            }
            Child[0].MakeDirty();
            Dirty = true;
            Invalidate();
        }

        public void CollapsePane(string name)
        {
            // Mirrors ExpandPane: same exceptions, and no events when the pane is already
            // collapsed.
            int index = _namedIndices[name];
            if (index == 0)
                throw new System.InvalidOperationException();
            if (_expanded[index])
            {
                _expanded[index] = false;
                Collapsed?.Invoke(name);
                ExpandChanged?.Invoke(name);
                Child[0].MakeDirty();
                Dirty = true;
                Invalidate();
            }
        }

        public void CollapseAll()
        {
            // Only named children are visited, so unnamed ones keep their state, while a named
            // child 0 is collapsed too.
            foreach (KeyValuePair<string, int> kvp in _namedIndices)
            {
                if (_expanded[kvp.Value])
                {
                    _expanded[kvp.Value] = false;
                    Collapsed?.Invoke(kvp.Key);
                    ExpandChanged?.Invoke(kvp.Key);
                }
            }
            Child[0].MakeDirty();
            Dirty = true;
            Invalidate();
        }

        public void TogglePane(string name)
        {
            int index = _namedIndices[name];
            if (index == 0)
                throw new System.InvalidOperationException();
            bool needSolo = false;
            // Without Stacking, an expanded pane with a lower index would hide this one, so the
            // call becomes ExpandSolo. For example, with pane 1 open, toggling pane 3 leaves only
            // pane 3 open. Toggling pane 1 while pane 3 is open collapses 1 and reveals 3.
            if (!Stacking)
            {
                for (int i = 1; i < index; ++i)
                    needSolo |= _expanded[i];
            }
            if (needSolo)
            {
                ExpandSolo(name);
                return;
            }
            _expanded[index] = !_expanded[index];
            if (_expanded[index])
                Expanded?.Invoke(name);
            else
                Collapsed?.Invoke(name);
            ExpandChanged?.Invoke(name);
            Child[0].MakeDirty();
            Dirty = true;
            Invalidate();
        }

        public void ToggleSolo(string name)
        {
            foreach (KeyValuePair<string, int> kvp in _namedIndices)
            {
                // The target is the named pane flipped and every other named pane collapsed. For
                // the named pane the test (x != !x) always holds; for the others it holds only
                // when expanded. With panes 1 and 2 open, ToggleSolo("2") closes both.
                if (_expanded[kvp.Value] != (kvp.Key == name && !_expanded[kvp.Value]))
                {
                    if (kvp.Key == name)
                    {
                        _expanded[kvp.Value] = !_expanded[kvp.Value];
                        if (_expanded[kvp.Value])
                            Expanded?.Invoke(kvp.Key);
                        else
                            Collapsed?.Invoke(kvp.Key);
                        ExpandChanged?.Invoke(name);
                    }
                    else
                    {
                        _expanded[kvp.Value] = false;
                        Collapsed?.Invoke(kvp.Key);
                        ExpandChanged?.Invoke(kvp.Key);
                    }
                }
            }
            Child[0].MakeDirty();
            Dirty = true;
            Invalidate();
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            // Clipping to this box keeps panes from painting outside it.
            g.EnableClipping(LocalBounds);
            for (int i = 0; i < Child.Count; ++i)
            {
                // Children paint in index order, so later panes draw over earlier ones.
                if (_expanded[i])
                {
                    Child[i].Paint(g);
                    if (i > 0 && !Stacking)
                        break;
                }
            }
            g.DisableClipping();
            PopMatrix(g);
        }

        public override bool MouseClick(PointF pt)
        {
            for (int i = 0; i < Child.Count; ++i)
            {
                // Hit tests use each child's Bounds in this box's space. The point is then mapped
                // into the child's space by inverting its transform, and the first child returning
                // true ends the search.
                if (_expanded[i] && Child[i].Bounds.Contains(pt))
                {
                    if (Child[i].MouseClick(Child[i].Transform.InvertTransformPoint(pt)))
                    {
                        return true;
                    }
                }
                // Without Stacking, the search stops at the first expanded pane past child 0 even
                // if the point missed it, so hidden panes never see the click.
                if (!Stacking && _expanded[i] && i > 0)
                    break;
            }
            return false;
        }

        public override bool MouseDoubleClick(PointF pt)
        {
            for (int i = 0; i < Child.Count; ++i)
            {
                // Same hit testing and stopping rule as MouseClick.
                if (_expanded[i] && Child[i].Bounds.Contains(pt))
                {
                    if (Child[i].MouseDoubleClick(Child[i].Transform.InvertTransformPoint(pt)))
                    {
                        return true;
                    }
                }
                if (!Stacking && _expanded[i] && i > 0)
                    break;
            }
            return false;
        }

        public override bool MouseDown(PointF pt)
        {
            for (int i = 0; i < Child.Count; ++i)
            {
                // Same hit testing and stopping rule as MouseClick.
                if (_expanded[i] && Child[i].Bounds.Contains(pt))
                {
                    if (Child[i].MouseDown(Child[i].Transform.InvertTransformPoint(pt)))
                    {
                        return true;
                    }
                }
                if (!Stacking && _expanded[i] && i > 0)
                    break;
            }
            return false;
        }

        /// <summary>
        /// Passes an invalidation upward only for this box, or when IsDescendant ties the child to
        /// a shown child under the same visibility rule as Paint. Otherwise it returns null, so
        /// hidden panes cause no repaint.
        /// </summary>
        public override Box NotifyChildInvalidate(Box child)
        {
            if (child == this)
                return base.NotifyChildInvalidate(child);
            if (_expanded[0] && child.IsDescendant(Child[0]))
                return base.NotifyChildInvalidate(child);
            for (int i = 1; i < Child.Count; ++i)
            {
                if (_expanded[i])
                {
                    if (child.IsDescendant(Child[i]))
                        return base.NotifyChildInvalidate(child);
                    if (!Stacking)
                        break;
                }
            }
            return null;
        }

        public void Read(XmlNode node)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (_namedIndices.ContainsKey(attr.Name))
                {
                    // Any value other than "true" collapses. An attribute naming child 0 would
                    // reach ExpandPane or CollapsePane and throw, which Write avoids by never
                    // writing one.
                    if (attr.Value == "true")
                        ExpandPane(attr.Name);
                    else
                        CollapsePane(attr.Name);
                }
            }
        }

        public void Write(string name, XmlWriter xml)
        {
            xml.WriteStartElement(name);
            foreach (KeyValuePair<string, int> kvp in _namedIndices)
            {
                // Child 0 is skipped because the by-name methods refuse it when the state is read
                // back.
                if (kvp.Value > 0)
                    xml.WriteAttributeString(kvp.Key, _expanded[kvp.Value] ? "true" : "false");
            }
            xml.WriteEndElement();
        }
    }
}
