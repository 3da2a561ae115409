/*
 * Represents a named constant in an equation tree: a fixed Irrational value displayed as a name
 * with an optional superscript, subscript and trailing parameter, each held as a child box.
 * PrePaint measures these parts and lays them out, then skips the work until the box is marked
 * dirty again. ActionMaker turns the constant into a stack action that either pushes it or
 * multiplies a popped operand by it. Serialize writes the parts and value as XML attributes, and
 * DeserializeBlock rebuilds a MathConstant from them and pushes it.
 */
using System;
using System.Drawing;
using System.Xml;
using static RPNCalculator.StackBox;
using System.Collections.Generic;
using System.Xml.XPath;
using IrrationalNumber;

namespace RPNCalculator
{
	public class MathConstant : MathValue
	{
		/// <summary>
		/// The name part, added first to Child; PrePaint and ToString use it without a null check,
		/// so it must be set.
		/// </summary>
		protected MathStringAtom _name;
		/// <summary>
		/// Optional parts; each stays null when its constructor string is null or empty, and every
		/// later use checks for null.
		/// </summary>
		protected MathStringAtom _superscript;
		protected MathStringAtom _subscript;
		protected MathStringAtom _parameter;

		/// <summary>
		/// Wraps each non-empty string in a MathStringAtom drawn with the given props; Child order
		/// is always name, parameter, superscript, subscript, whatever the argument order.
		/// </summary>
		public MathConstant(string name, string superscript, string subscript, string parameter, Irrational value, DrawProps draw)
			: base(value, draw)
		{
			_name = new MathStringAtom(name, draw);
			if (parameter?.Length > 0)
				_parameter = new MathStringAtom(parameter, draw);
			if (superscript?.Length > 0)
				_superscript = new MathStringAtom(superscript, draw);
			if (subscript?.Length > 0)
				_subscript = new MathStringAtom(subscript, draw);
			Child.Add(_name);
			if (_parameter != null)
				Child.Add(_parameter);
			if (_superscript != null)
				Child.Add(_superscript);
			if (_subscript != null)
				Child.Add(_subscript);
		}

		/// <summary>
		/// Same as the string constructor but takes a prebuilt box as the name, so the head can be
		/// any MathValue.
		/// </summary>
		public MathConstant(MathValue name, string superscript, string subscript, string parameter, Irrational value, DrawProps draw)
			: base(value, draw)
		{
			_name = name;
			if (parameter?.Length > 0)
				_parameter = new MathStringAtom(parameter, draw);
			if (superscript?.Length > 0)
				_superscript = new MathStringAtom(superscript, draw);
			if (subscript?.Length > 0)
				_subscript = new MathStringAtom(subscript, draw);
			Child.Add(_name);
			if (_parameter != null)
				Child.Add(_parameter);
			if (_superscript != null)
				Child.Add(_superscript);
			if (_subscript != null)
				Child.Add(_subscript);
		}

		/// <summary>
		/// Rebuilds from the text of each part, so a name given as a MathValue comes back as a
		/// plain string atom; the value is carried over unchanged.
		/// </summary>
		public override MathValue Clone(DrawProps draw)
		{
			return new MathConstant(_name?.ToString(), Superscript, Subscript, Parameter, Value, draw);
		}

		/// <summary>
		/// A constant has nothing to substitute, so replacement is just a fresh clone.
		/// </summary>
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return Clone(draw);
		}

		/// <summary>
		/// The function ignores its inputs and returns this constant's Value.
		/// </summary>
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			return input => Value;
		}

		public override int Priority => PriorityConstant;

		/// <summary>
		/// Scale factors applied in PrePaint to the superscript and subscript boxes and to the
		/// padding beside them.
		/// </summary>
		private float _superscriptScale = 0.67f;
		private float _subscriptScale = 0.5f;
		public override void PrePaint(BoxGraphics g)
		{
			// Determine if we need to do calculations, so we don't have to
			// recalculate this box (it's expensive).
			if (!Dirty)
				return;
			// The local bounds of this element expand to contain the super and subscripts, the
			// name and the parameter.
			float scriptWidth = 0.0f;
			float scriptHeight = 0.0f;
			float parameterWidth = 0.0f;
			float parameterHeight = 0.0f;
			// Children are measured first because the bounds below are built from their widths and
			// heights.
			_name.PrePaint(g);
			if (_parameter != null)
			{
				_parameter.PrePaint(g);
				parameterWidth = _parameter.Width;
				parameterHeight = _parameter.Height;
			}
			if (_superscript != null)
			{
				_superscript.PrePaint(g);
				// Scale the superscript.
				_superscript.TransformScale(_superscriptScale, _superscriptScale);
				// Both scripts share one column to the right of the name, so the column is as wide
				// as the wider script plus padding on both sides at that script's scale; e.g. a
				// reported Width of 10 with LocalPadding 3 gives 10 + 3 * 0.67 * 2 = 14.02.
				scriptWidth = Math.Max(scriptWidth, _superscript.Width + LocalPadding * _superscriptScale * 2);
				// Twice the script height is reserved, and the taller of the two scripts sets it.
				scriptHeight = Math.Max(scriptHeight, _superscript.Height * 2);
			}
			if (_subscript != null)
			{
				_subscript.PrePaint(g);
				// Scale the subscript.
				_subscript.TransformScale(_subscriptScale, _subscriptScale);
				scriptWidth = Math.Max(scriptWidth, _subscript.Width + LocalPadding * _subscriptScale * 2);
				scriptHeight = Math.Max(scriptHeight, _subscript.Height * 2);
			}
			// Name, script column and parameter sit side by side, so their widths add, while the
			// height is the tallest of the three.
			float width = _name.Width + scriptWidth + parameterWidth;
			float height = Math.Max(Math.Max(_name.Height, scriptHeight), parameterHeight);
			// Define the local bounds of this entry.
			LocalUpperLeft = new PointF(0, 0);
			LocalLowerRight = new PointF(width, height);
			// This is now up to date.
			Dirty = false;
			// Position the MathBoxes.
			_name.Translate(_name.MiddleLeft, LocalMiddleLeft);
			// The parameter is pinned to the right edge, so it lands after the script column that
			// the width reserves.
			if (_parameter != null)
				_parameter.Translate(_parameter.MiddleRight, LocalMiddleRight);
			// The superscript's lower-left corner goes just right of the name at the name's
			// vertical middle, so it rises above that line.
			if (_superscript != null)
				_superscript.Translate(_superscript.LowerLeft,
					new PointF(_name.Right + LocalPadding * _superscriptScale, _name.Middle.Y));
			// The subscript's lower-left corner sits at the name's bottom, with the same
			// horizontal offset scaled by the subscript factor.
			if (_subscript != null)
				_subscript.Translate(_subscript.LowerLeft,
					new PointF(_name.Right + LocalPadding * _subscriptScale, _name.Bottom));
			Dirty = false;
		}

		public override string ToString()
		{
			// Absent parts add nothing, so this text does not show which part is which.
			return _name.ToString() + _superscript?.ToString() + _subscript?.ToString() + _parameter?.ToString();
		}

		/// <summary>
		/// When the console holds text, pops one operand and pushes operand times a clone of this
		/// constant, wrapping the operand in parentheses if its Priority is below
		/// PriorityMultiplyDivide; otherwise pushes a clone with its value as the result. LastX is
		/// set before either path, even when EnsureParameters fails and nothing else changes.
		/// </summary>
		public virtual StackBox.StackAction ActionMaker()
		{
			return s =>
			{
				s.LastX = s.Peek;
				if (s.Console.Text.Length > 0)
				{
					// Multiply LHS against this.
					if (!s.EnsureParameters(1))
						return;
					MathValue lhs = s.Pop(false).Equation.StripDisplay();
					// Wrap lower-priority expressions in parentheses.
					if (lhs.Priority < PriorityMultiplyDivide)
						lhs = new MathParen(lhs, EquationDrawProps);
					// A fresh clone keeps the new stack item from sharing this node; the product's
					// Value becomes the result display.
					MathMultiply multiply = new MathMultiply(lhs, Clone(EquationDrawProps), EquationDrawProps);
					MathResult result = new MathResult(multiply.Value, s, ResultsDrawProps);
					s.Push(new StackItem(multiply, result));
					return;
				}
				MathValue node = new MathResult(Value, s, ResultsDrawProps);
				s.Push(new StackItem(Clone(EquationDrawProps), node));
			};
		}

		/// <summary>
		/// Binds the stack so the action runs as a parameterless Action; the inner action is
		/// rebuilt on each call.
		/// </summary>
		public virtual Action ActionMaker(StackBox s)
		{
			return () =>
			{
				ActionMaker().Invoke(s);
			};
		}

		/// <summary>
		/// The element is named after the runtime type, and optional parts are written only when
		/// present, which DeserializeBlock reads back as null.
		/// </summary>
		public override void Serialize(XmlWriter x)
		{
			x.WriteStartElement(GetType().FullName);
			x.WriteAttributeString("label", _name.ToString());
			if (_superscript != null)
				x.WriteAttributeString("superscript", _superscript.ToString());
			if (_subscript != null)
				x.WriteAttributeString("subscript", _subscript.ToString());
			if (_parameter != null)
				x.WriteAttributeString("parameter", _parameter.ToString());
			SerializeIrrational(Value, x, true);
			x.WriteEndElement();
		}

		/// <summary>
		/// Builds a MathConstant from the attributes without looking at the element name, then
		/// pushes it with a result built from its value.
		/// </summary>
		public static void DeserializeBlock(StackBox s, XmlNode x)
		{
			string name = x.Attributes?.GetNamedItem("label")?.Value;
			string superscript = x.Attributes?.GetNamedItem("superscript")?.Value;
			string subscript = x.Attributes?.GetNamedItem("subscript")?.Value;
			string parameter = x.Attributes?.GetNamedItem("parameter")?.Value;
			Irrational value = DeserializeIrrational(x, false);
			MathValue mathValue = new MathConstant(name, superscript, subscript, parameter, value, EquationDrawProps);
			MathResult result = new MathResult(mathValue.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(mathValue, result));
		}

		/// <summary>
		/// Empty string when there is no name; the other accessors return null for missing parts.
		/// </summary>
		public string Label => _name?.ToString() ?? "";

		public string Superscript => _superscript?.ToString();

		public string Subscript => _subscript?.ToString();

		public string Parameter => _parameter?.ToString();

		/// <summary>
		/// Setting the font weight passes it on to every present part so the whole constant draws
		/// in one weight.
		/// </summary>
		public override bool UseLightFont
		{
			get
			{
				return base.UseLightFont;
			}
			set
			{
				base.UseLightFont = value;
				if (_name != null)
					_name.UseLightFont = value;
				if (_superscript != null)
					_superscript.UseLightFont = value;
				if (_subscript != null)
					_subscript.UseLightFont = value;
				if (_parameter != null)
					_parameter.UseLightFont = value;
			}
		}
	}
}
