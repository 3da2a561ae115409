/*
 * Holds the text being typed below the stack. Setting Text raises events as the entry gains or
 * loses text, a decimal separator or an exponent, clears any stack selection and requests a
 * redraw. ConsoleValue turns the text into a MathValue by trying each atom parser in turn.
 * CouldTrySetText and TrySetText go the other way, loading a stack value back as editable text
 * when the current mode allows it. PrePaint lays out the line and a backspace button, and Paint
 * draws the text with a trailing cursor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;

using IrrationalNumber;

namespace RPNCalculator {
	public class StackEntry : Box {
		private float _lineHeight;
		private string _text = "";
		public string Text {
			get {return _text;}
			set {
				if(_text == value) return;
				var format = CultureInfo.CurrentCulture.NumberFormat;
				var oldHasText = _text != "";
				var newHasText = value != "";
				var oldHasDec = _text.Contains(format.NumberDecimalSeparator);
				var newHasDec = value.Contains(format.NumberDecimalSeparator);
				// An "E" counts as an exponent marker only when a decimal separator is also
				// present, so with "." as separator "1.5E3" has one while "E" alone does not.
				var oldHasEE = oldHasDec && _text.Contains("E");
				var newHasEE = newHasDec && value.Contains("E");
				if(oldHasText && !newHasText) ConsoleNoText?.Invoke();
				if(!oldHasText && newHasText) ConsoleHasText?.Invoke();
				if(newHasDec && !oldHasDec) ConsoleHasDecimal?.Invoke();
				if(oldHasDec && !newHasDec) ConsoleNoDecimal?.Invoke();
				if(newHasEE && !oldHasEE) ConsoleHasEE?.Invoke();
				// Removing the exponent while keeping the separator reports the decimal state
				// again, as in going from "1.5E" to "1.5".
				if(oldHasEE && !newHasEE && newHasDec) ConsoleHasDecimal?.Invoke();
				var oldVisible = this.Visible;
				_text = value;
				var newVisible = this.Visible;
				// Visibility depends on whether there is text, so with a non-empty stack only a
				// switch between empty and non-empty text forces a new layout.
				if(oldVisible != newVisible){Dirty = true;}
				// Typing clears any selected stack item and math box and scrolls back to the
				// entry.
				if(_text.Length > 0) { 
					StackItem.Deselect(true);
					Stack.ResetScroll();
				}
				_textAnchorDirty = true;
				ConsoleChanged?.Invoke(DrawnText);
				this.Invalidate(Stack);
			}
		}
		public event Action<string> ConsoleChanged;
		public event Action ConsoleHasText;
		public event Action ConsoleNoText;
		public event Action ConsoleNoDecimal;
		public event Action ConsoleHasDecimal;
		public event Action ConsoleHasEE;
		
		public string DrawnText {
			get {
				// The prefix is added only for display; Text holds the digits without it.
				if(Stack.ModeBase == 2) return "0b" + Text;
				if(Stack.ModeBase == 16) return "0x" + Text;
				return Text;
			}
		}

		public bool CouldTrySetTextOfPop(out string resultingText) {
			resultingText = "";
			var peek = Stack.Peek;
			if(peek == null) return false;
			var equation = peek.Equation;
			return CouldTrySetText(equation, out resultingText);
		}
		/// <summary>
		/// Scientific mode accepts only non-Int64 atoms whose value re-renders as a single atom,
		/// and rejects infinite or NaN approximations; other modes accept only Int64 atoms, written
		/// in the current base. Every false return leaves resultingText empty.
		/// </summary>
		public bool CouldTrySetText(MathValue value, out string resultingText) {
			resultingText = "";
			if(Stack.IsScientific) {
				if(value.Value is IIrrationalInt64) return false;
				if(value is MathAtom && MathResult.IrrationalToEquation(value.Value, StackBox.EquationDrawProps) is MathAtom) {
					if(value.Value is IrrationalApproximate) {
						if(double.IsInfinity(value.Value.approximate)) return false;
						if(double.IsNaN(value.Value.approximate)) return false;
					}
					resultingText = value.Value.ToString();
					return true;
				}
			}else{
				if(!(value.Value is IIrrationalInt64)) return false;
				if(!(value is MathAtom)) return false;
				resultingText = (value.Value as IIrrationalInt64).ToString(Stack.ModeBase, false);
				return true;
			}
			return false;
		}
		public bool TrySetText(MathValue value) {
			string s;
			if(CouldTrySetText(value, out s)) {
				Text = s;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Empty text gives null at once; otherwise parsers run in a fixed order and the first
		/// non-null result wins, while a parser that flags the text as invalid also ends the search
		/// with its own result.
		/// </summary>
		public MathValue ConsoleValue() {
			if(Text.Length == 0) return null;
			MathValue ret;
			bool valid;
			ret = MathDMS.ConsoleValue(Stack, out valid);
			if(ret != null || !valid) return ret;
			ret = MathBinaryAtom.ConsoleValue(Stack, out valid);
			if(ret != null || !valid) return ret;
			ret = MathDecimalAtom.ConsoleValue(Stack, out valid);
			if(ret != null || !valid) return ret;
			ret = MathHexAtom.ConsoleValue(Stack, out valid);
			if(ret != null || !valid) return ret;
			ret = MathAtom.ConsoleValue(Stack, out valid);
			if(ret != null || !valid) return ret;
			return null;
		}
		
		public StackBox Stack {
			get {return (StackBox)Parent;}
		}

		public bool Visible {
			// Shown when there is text or when the stack is empty, so an empty stack still has an
			// entry line.
			get {return _text.Length > 0 || Stack.Count == 0;}
		}

		public StackEntry(Box parent) {
			this.Parent = parent;
			Stack.BaseChange += Stack_BaseChange;
		}
		private void Stack_BaseChange(object sender, EventArgs e) {
			this.Invalidate();
		}

		private bool _textAnchorDirty = true;
		public override void PrePaint(BoxGraphics g, BoxSizeF size) {
			// Skips layout when nothing changed and the size matches the last one, where a height
			// of zero counts as a match while hidden.
			if(!this.Dirty && size.Width == this.LocalWidth && size.Height == (Visible ? this._lineHeight : 0.0f)) return;
			// The backspace button is created on the first layout, since it needs the parent
			// StackBox.
			if(_deleteButton == null) {
				_deleteButton = new ButtonBox("⌫", StackBox.ConsoleDrawProps, Parent as StackBox);
				_deleteButton.Click_Stack += _deleteButton_Click;
				Child.Add(_deleteButton);
			}
			
			// "|" is measured along with the text so the height and width include the drawn
			// cursor.
			var tsize = g.MeasureString( DrawnText + "|", StackBox.ConsoleDrawProps.BoxFont);
			this._lineHeight = tsize.Height + (StackBox.ConsoleDrawProps.Padding * 2);
			
			_deleteButton.PrePaint(g, new BoxSizeF(this._lineHeight, this._lineHeight));
			
			LocalUpperLeft = new PointF(0.0f, 0.0f);
			LocalLowerRight = new PointF(size.Width, Visible ? this._lineHeight : 0.0f);

			_deleteButton.Translate(_deleteButton.UpperRight, LocalUpperRight);
			// Taking the smaller of 0 and the spare width keeps the end of long text in view: a
			// width of 300, text of 350 and a button of 40 give −90, shifting the text left, while
			// shorter text stays at 0.
			_textAnchor.X = Math.Min(Width - tsize.Width - _deleteButton.Width, 0.0f);
			_textAnchor.Y = LocalMiddle.Y - (tsize.Height / 2.0f);
			_textAnchorDirty = false;
			Dirty = false;
		}

		private void _deleteButton_Click(StackBox s) {
			StackBox.Backspace(s);
		}
		
		private PointF _textAnchor;
		private ButtonBox _deleteButton = null;

		//override to ensure we're first
		public override void Paint(BoxGraphics g) {
			if(!Visible) return;
			
			g.FillRectangle(StackBox.ConsoleDrawProps.BackBrush, Left, Top, Width, Height);
			base.Paint(g);
			
			// Text set after the last PrePaint moves only the anchor, which is recomputed here
			// without a full layout.
			if(_textAnchorDirty) {
				var tsize = g.MeasureString( DrawnText + "|", StackBox.ConsoleDrawProps.BoxFont);
				_textAnchor.X = Math.Min(Width - tsize.Width - _deleteButton.Width, 0.0f);
				_textAnchor.Y = LocalMiddle.Y - (tsize.Height / 2.0f);
				_textAnchorDirty = false;
			}
			
			PushMatrix(g);
			g.DrawString( DrawnText + "|", StackBox.ConsoleDrawProps.BoxFont, StackBox.ConsoleDrawProps.ForeBrush, _textAnchor);
			// The divider spans the middle half of the width along the top edge.
			g.DrawLine(StackBox.DividerPen, LocalLeft + (LocalWidth * 0.25f), LocalTop, LocalRight - (LocalWidth * 0.25f), LocalTop);
			PopMatrix(g);
		}
	}
} // end namespace
