/*
 * Draws and edits the single text row of a MacroBox, with the entered text and a delete button at
 * the right edge. Setting Text compares the old and new contents and raises events only on
 * transitions: text appearing or vanishing, a decimal separator appearing or going, an exponent
 * being added. It then reports the displayed string through ConsoleChanged and invalidates.
 * SetText fills the row from a math value and switches to highlighted mode. PrePaint lays out the
 * row and must run before Paint, which draws either inverted highlighted text or text followed by
 * a bar cursor.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace RPNCalculator
{
    public class MacroEntry : Box
    {
        public string Text
        {
            get { return _text; }
            set
            {
                // Any direct edit clears the highlight; SetText turns it back on only after
                // assigning the text.
                Highlight = false;

                NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;

                bool oldHasText = _text != "";
                bool newHasText = value != "";
                bool oldHasDecimal = _text.Contains(nfi.NumberDecimalSeparator);
                bool newHasDecimal = value.Contains(nfi.NumberDecimalSeparator);
                // An "E" only counts as an exponent when a decimal separator is also present, so
                // "12E" has no exponent but "1.5E" does.
                bool oldHasEE = oldHasDecimal && _text.Contains("E");
                bool newHasEE = newHasDecimal && value.Contains("E");

                if (oldHasText && !newHasText) ConsoleNoText?.Invoke();
                if (!oldHasText && newHasText) ConsoleHasText?.Invoke();
                if (newHasDecimal && !oldHasDecimal) ConsoleHasDecimal?.Invoke();
                if (oldHasDecimal && !newHasDecimal) ConsoleNoDecimal?.Invoke();
                if (newHasEE && !oldHasEE) ConsoleHasEE?.Invoke();
                if (!newHasEE && oldHasEE && newHasDecimal) ConsoleHasDecimal?.Invoke();

                _text = value;
                // Makes the next Paint remeasure the text position, because PrePaint does nothing
                // unless the box is Dirty.
                _textAnchorDirty = true;
                ConsoleChanged?.Invoke(DrawnText);
                Invalidate();
            }
        }
        /// <summary>
        /// The type checks run in this order, so a value matching several of them takes the first
        /// branch; a value matching none leaves the text and highlight unchanged.
        /// </summary>
        public void SetText(MathValue value)
        {
            if (value as MathBinaryAtom != null)
            {
                Text = MathBinaryAtom.display_string(value.Value as IrrationalNumber.IIrrationalInt64, false);
                Highlight = true;
                Macro.EnableButtons();
            }
            else if (value as MathDecimalAtom != null)
            {
                Text = MathDecimalAtom.display_string(value.Value as IrrationalNumber.IIrrationalInt64, false);
                Highlight = true;
                Macro.EnableButtons();
            }
            else if (value as MathHexAtom != null)
            {
                Text = MathHexAtom.display_string(value.Value as IrrationalNumber.IIrrationalInt64, false);
                Highlight = true;
                Macro.EnableButtons();
            }
            else if (value as MathAtom != null)
            {
                Text = value.Value.ToString();
                Highlight = true;
                Macro.EnableButtons();
            }
            else if (value as MathVariable != null)
            {
                // For variables the display depends on the held value: 64-bit values use the
                // decimal display string, integers use ToString, and anything else shows its real
                // approximation.
                if (value.Value is IrrationalNumber.IIrrationalInt64) Text = MathDecimalAtom.display_string(value.Value as IrrationalNumber.IIrrationalInt64, false);
                else if (value.Value is IrrationalNumber.IrrationalInteger) Text = value.Value.ToString();
                else Text = value.Value.real.approximate.ToString();
                Console.WriteLine("J");
                Highlight = true;
                Macro.EnableButtons();
            }


        }

        public event Action<string> ConsoleChanged;
        public event Action ConsoleHasText;
        public event Action ConsoleNoText;
        public event Action ConsoleNoDecimal;
        public event Action ConsoleHasDecimal;
        public event Action ConsoleHasEE;

        private string _text = "";
        private bool _textAnchorDirty = true;
        private float _lineHeight;
        private ButtonBox _deleteButton = null;
        private PointF _textAnchor;

        public MacroEntry(Box parent) { Parent = parent; }
        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            if (!Dirty) return;
            // The delete button is created on the first layout only, and its macro click is wired
            // to Backspace on the owning MacroBox.
            if (_deleteButton == null)
            {
                _deleteButton = new ButtonBox("⌫", StackBox.ConsoleDrawProps, null, Parent as MacroBox);
                _deleteButton.Click_Macro += _deleteButton_Click;
                Child.Add(_deleteButton);
            }

            // Measuring with a trailing "|" keeps the row size the same as the cursor text drawn
            // in Paint.
            BoxSizeF textSize = g.MeasureString(DrawnText + "|", MacroBox.ConsoleDrawProps.BoxFont);
            _lineHeight = textSize.Height + MacroBox.ConsoleDrawProps.Padding * 2;

            // The button is laid out as a square whose side equals the row height, which is the
            // text height plus padding above and below.
            _deleteButton.PrePaint(g, new BoxSizeF(_lineHeight, _lineHeight));
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(size.Width, _lineHeight);
            _deleteButton.Translate(_deleteButton.UpperRight, LocalUpperRight);
            // Text starts at the left edge unless it is too wide. With width 300 and a 30-wide
            // button, 100-wide text gives Min(170, 0) = 0. 320-wide text gives −50, so the text
            // ends at 270, right where the button begins.
            _textAnchor.X = Min(Width - textSize.Width - _deleteButton.Width, 0);
            _textAnchor.Y = LocalMiddle.Y - textSize.Height / 2;
            _textAnchorDirty = false;
            Dirty = false;
        }

        private void _deleteButton_Click(MacroBox m)
        {
            MacroBox.Backspace(m);
        }

        public override void Paint(BoxGraphics g)
        {
            g.FillRectangle(MacroBox.ConsoleDrawProps.BackBrush, Left, Top, Width, Height);
            base.Paint(g);
            // Relies on PrePaint having already created _deleteButton, whose width is read here.
            if (_textAnchorDirty)
            {
                BoxSizeF textSize = g.MeasureString(DrawnText + "|", MacroBox.ConsoleDrawProps.BoxFont);
                _textAnchor.X = Min(Width - textSize.Width - _deleteButton.Width, 0);
                _textAnchor.Y = LocalMiddle.Y - textSize.Height / 2;
                _textAnchorDirty = false;
            }

            PushMatrix(g);
            // Highlighted text is drawn inverted, in the back colour on a fore-colour block, and
            // without the cursor bar.
            if (Highlight)
            {
                BoxRectangleF textBounds = g.MeasureDisplayString(DrawnText, MacroBox.ConsoleDrawProps.BoxFont);
                g.FillRectangle(MacroBox.ConsoleDrawProps.ForeBrush, _textAnchor.X, 0, textBounds.Width, LocalHeight);
                g.DrawString(DrawnText, MacroBox.ConsoleDrawProps.BoxFont, MacroBox.ConsoleDrawProps.BackBrush, _textAnchor);
            }
            else
            {
                g.DrawString(DrawnText + "|", MacroBox.ConsoleDrawProps.BoxFont, MacroBox.ConsoleDrawProps.ForeBrush, _textAnchor);
            }
            // The divider spans only the middle half of the top edge, from a quarter of the width
            // to three quarters.
            g.DrawLine(MacroBox.DividerPen, LocalLeft + LocalWidth * .25f, LocalTop, LocalRight - LocalWidth * .25f, LocalTop);
            PopMatrix(g);
        }
        public string DrawnText
        {
            get
            {
                // The base prefix is added only for display; Text itself never holds "0b" or "0x".
                if (Macro.ModeBase == 2) return "0b" + Text;
                else if (Macro.ModeBase == 16) return "0x" + Text;
                else return Text;
            }
        }
        public bool Highlight { get; set; } = false;
        /// <summary>
        /// Parent must be a MacroBox, or this cast throws.
        /// </summary>
        public MacroBox Macro { get { return (MacroBox)Parent; } }
    }
}
