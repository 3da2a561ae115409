/*
 * Shows a copy of one stack item's computed value, counted from the top by index, and rebuilds it
 * on every stack change.
 */
using System;

namespace RPNCalculator
{
    // Draws the first child on top of a background rectangle
    public class ResultLabelBox : LabelBox
    {
        private BoxStackArray _stackArray;
        private StackBox _stack;
        private int _index;
        private DrawProps _draw;

        public ResultLabelBox(int index, HorizontalAlignment horiz, VerticalAlignment vert, StackBox stack, DrawProps draw)
            : base("", horiz, vert, draw)
        {
            _stack = stack;
            _stackArray = stack.Child as BoxStackArray;
            _index = index;
            _draw = draw;
            stack.Changed += new System.Action(Stack_Changed);
        }

        void Stack_Changed()
        {
            Child.Clear();
            // The value is used only when the item is a StackItem whose Results is a MathResult
            // whose TopChild is a MathUnaryEquals with a MathValue second child. Any break in that
            // chain, or fewer than index+1 items, shows an empty string atom.
            Box top = (_stackArray.Count > _index) ? ((((_stackArray[_stackArray.Count - _index - 1] as StackItem)?.Results as MathResult)?.TopChild as MathUnaryEquals)?.Child[1] as MathValue)?.Clone(_draw) : null;
            Child.Add(top ?? new MathStringAtom("", _draw));
            // Dirty makes the next PrePaint lay out the replacement child.
            Dirty = true;
            Invalidate();
        }
    }
}
