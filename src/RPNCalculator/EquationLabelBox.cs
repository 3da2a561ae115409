/*
 * Shows a copy of one stack item's equation, counted from the top by index, and rebuilds it on
 * every stack change.
 */
namespace RPNCalculator
{
    // Draws the first child on top of a background rectangle
    public class EquationLabelBox : LabelBox
    {
        private BoxStackArray _stackArray;
        private int _index;
        private DrawProps _draw;

        public EquationLabelBox(int index, HorizontalAlignment horiz, VerticalAlignment vert, StackBox stack, DrawProps draw)
            : base("", horiz, vert, draw)
        {
            _stackArray = stack.Child as BoxStackArray;
            _index = index;
            _draw = draw;
            stack.Changed += new System.Action(Stack_Changed);
        }

        void Stack_Changed()
        {
            Child.Clear();
            // Index 0 is the top. With Count 5 and _index 1, element 3 is used. A stack that is
            // too short, a non-StackItem or a missing equation all give an empty string atom.
            Box top = (_stackArray.Count > _index) ? (_stackArray[_stackArray.Count - _index - 1] as StackItem)?.Equation?.Clone(_draw) : null;
            Child.Add(top ?? new MathStringAtom("", _draw));
            // Dirty makes the next PrePaint lay out the new child even when the size has not
            // changed.
            Dirty = true;
            Invalidate();
        }
    }
}
