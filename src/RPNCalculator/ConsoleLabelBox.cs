/*
 * A label that mirrors the stack's console text, showing it with a trailing "|" caret and
 * repainting on every console change.
 */
using System;

namespace RPNCalculator
{
    public class ConsoleLabelBox : LabelBox
    {
        public ConsoleLabelBox(HorizontalAlignment horiz, VerticalAlignment vert, StackBox stack, DrawProps draw)
            : base("|", horiz, vert, draw)
        {
            stack.Console.ConsoleChanged += new Action<string>(Console_ConsoleChanged);
        }

        void Console_ConsoleChanged(string displayText)
        {
            // The text is replaced only when the first child is a DynamicStringAtom; in every case
            // the label repaints.
            if (Child[0] is DynamicStringAtom)
                (Child[0] as DynamicStringAtom).Text = displayText + "|";
            Invalidate();
        }
    }
}
