/*
 * Defines the expression nodes for powers, base-2 and general logarithms, squares, cubes and
 * square roots. Each constructor passes its numeric result, computed with Irrational arithmetic
 * from the operands' Values, to its base type. Each static Action is the RPN entry point: it pops
 * operands from the StackBox, strips their display wrappers and adds parentheses where needed,
 * builds the node, and pushes a StackItem pairing the equation with a MathResult of its Value.
 * Clone and CloneReplace rebuild the tree with new draw props or with substituted subtrees.
 * MultiVarFunction turns the node into a lambda over variable inputs. Explode hands the child
 * boxes back, each with its scale undone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
	/// <summary>
	/// Two raised to an operand: the constant atom 2 is passed as the base's first operand and the
	/// given value as the second, so the operand is RHS here.
	/// </summary>
	public sealed class Math2x : MathSuper
	{
		public override MathValue Clone(DrawProps draw)
		{
			return new Math2x(RHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return new Math2x(RHS.CloneReplace(oldValues, newValue, draw), draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// RHS's function is rebuilt and evaluated on every call, so for input x = 3 the lambda
			// returns 2^3 = 8.
			return input => IrrationalInteger.Create(2).Pow(RHS.MultiVarFunction(variableId)(input));
		}
		public override int Priority
		{
			get { return PriorityPower; }
		}
		/// <summary>
		/// The parameter named lhs becomes the exponent, and 2^lhs.Value is computed once, here.
		/// </summary>
		public Math2x(MathValue lhs, DrawProps draw) : base(new MathAtom(2, draw), lhs, 0.67f, IrrationalInteger.Create(2).Pow(lhs.Value), draw) { }

		public override MathBoxArray Explode()
		{
			MathBoxArray exp = new MathBoxArray(this);
			MathBox child = _rhs.InternalExplode();
			if (child != null)
			{
				// Scales the child by the reciprocal of its transform's Elements[0]; e.g. a child
				// carrying a 0.5 scale gets a further factor of 2.
				child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
				exp.Add(child);
			}
			return exp;
		}
		public override MathValue BetterInvert()
		{
			// The inverse of 2^x is built as 2^(-x), by negating a copy of the exponent.
			return new Math2x(MathNegation.Make(RHS.Clone()), StackBox.EquationDrawProps);
		}
		public override bool MacroMouseClick(PointF pt)
		{
			// The point is mapped into the exponent's local coordinates before forwarding; only
			// the exponent is hit-tested, never the constant 2.
			if (RHS.Bounds.Contains(pt) && RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
				return true;

			return false;
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(1))
				return;

			// Unlike MathSquare, the operand is never parenthesized before it becomes the
			// exponent.
			MathValue left = (new Math2x(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps));
			MathValue result = new MathResult(left.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(left, result));
		};
	}
	public sealed class MathLog2 : MathFunctionSub1P
	{
		public override MathValue Clone(DrawProps draw)
		{
			return new MathLog2(LHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return new MathLog2(LHS.CloneReplace(oldValues, newValue, draw), draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// The base is fixed at 2, so an input of 8 evaluates to 3.
			return input => LHS.MultiVarFunction(variableId)(input).Log(IrrationalInteger.Create(2));
		}
		public MathLog2(MathValue lhs, DrawProps draw) : base("log", "2", lhs, lhs.Value.Log(IrrationalInteger.Create(2)), draw) { }

		public override bool MacroMouseClick(PointF pt)
		{
			if (LHS.Bounds.Contains(pt) && LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
				return true;

			return false;
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(1))
				return;

			// The operand is always wrapped in MathParen, even a single atom, so it displays as
			// log₂(x).
			MathValue exp = new MathLog2(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
	}
	/// <summary>
	/// Logarithm of an argument to a given base; the base is the first operand, the "log" string
	/// atom sits in the center, and the argument is the second operand.
	/// </summary>
	public sealed class MathLogn : MathTriple
	{
		/// <summary>
		/// What is drawn as the subscript: the base itself when it is an atom or variable,
		/// otherwise a separate atom made from the base's value and text.
		/// </summary>
		private MathValue _lhsDisp;
		public override MathValue Clone(DrawProps draw)
		{
			return new MathLogn(RHS.Clone(draw), LHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
			// After substitution, a base that is neither integer-valued nor a MathConstant
			// switches to change-of-base form; e.g. base b replaced by 2.5 yields ln(x)/ln(2.5)
			// instead of a MathLogn.
			if(!(lhs.Value is IrrationalInteger) && !(lhs is MathConstant)) //the base is not an integer or constant.
			{
				lhs = new MathLn(lhs, draw);
				return new MathDivide(new MathLn(RHS.CloneReplace(oldValues, newValue, draw), draw), lhs, draw);
			}
			return new MathLogn(RHS.CloneReplace(oldValues, newValue, draw), lhs, draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// Both the argument and the base are evaluated per input; argument 9 with base 3 gives
			// 2.
			return input => RHS.MultiVarFunction(variableId)(input).Log(LHS.MultiVarFunction(variableId)(input));
		}
		public override int Priority
		{
			get { return PriorityFunction; }
		}
		/// <summary>
		/// The constructor takes (argument, base), but the base type receives the base first; the
		/// Value is computed once from both.
		/// </summary>
		public MathLogn(MathValue value, MathValue lbase, DrawProps draw) : base(lbase, new MathStringAtom("log", draw), value, value.Value.Log(lbase.Value), draw)
		{
			// With the fallback atom, _lhsDisp is a different object from _lhs, and
			// MacroMouseClick relies on that distinction.
			_lhsDisp = _lhs as MathAtom ?? (MathValue)(_lhs as MathVariable) ?? new MathAtom(lbase.Value, lbase.ToString(), draw);
		}

		public override MathBoxArray Explode()
		{
			MathBoxArray exp = new MathBoxArray(this);
			MathBox child = _rhs.InternalExplode();
			if (child != null)
			{
				child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
				exp.Add(child);
			}
			// The base is exploded after the argument, so the array holds argument boxes before
			// base boxes.
			child = _lhs.InternalExplode();
			if (child != null)
			{
				child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
				exp.Add(child);
			}
			return exp;
		}
		public override void PrePaint(BoxGraphics g)
		{
			// Layout is cached and only recomputed while Dirty is set.
			if (!Dirty)
				return;
			_center.PrePaint(g);
			_lhs.PrePaint(g);
			_rhs.PrePaint(g);
			_lhsDisp.PrePaint(g);
			// The subscript is measured first and then scaled by half before its size is used
			// below.
			_lhsDisp.TransformScale(0.5f, 0.5f);
			// The box is split at a centroid line: the argument and "log" are centered on it,
			// while the subscript hangs entirely below it, so its whole Height counts toward
			// bottomHeight.
			float topHeight = Box.Max(_rhs.HeightTopCentroid, _center.HeightTopCentroid);
			float bottomHeight = Box.Max(_lhsDisp.Height, _rhs.HeightBottomCentroid, _center.HeightBottomCentroid);
			//Width
			float width = _lhsDisp.Width + _center.Width + _rhs.Width + _lhsDisp.Padding + LocalPadding;
			float height = topHeight + bottomHeight;
			LocalUpperLeft = new PointF(0f, 0f);
			LocalLowerRight = new PointF(width, height);
			Dirty = false;
			//translate
			_rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, topHeight));
			_center.Translate(_center.MiddleLeft, new PointF(LocalLeft, topHeight));
			_lhsDisp.Translate(_lhsDisp.UpperLeft, new PointF(_center.Right + (LocalPadding * 0.5f), topHeight));
		}
		public override void Paint(BoxGraphics g)
		{
			PushMatrix(g);
			LocalPaintHighlight(g);
			_center.Paint(g);
			// Only _lhsDisp is painted for the base; _lhs is measured in PrePaint but never drawn
			// or positioned.
			_lhsDisp.Paint(g);
			_rhs.Paint(g);
			PopMatrix(g);
		}
		public override bool MacroMouseClick(PointF pt)
		{
			// The base is only clickable when it is the displayed object itself, since a fallback
			// atom is not part of the base's tree.
			if(ReferenceEquals(LHS, _lhsDisp) && LHS.Bounds.Contains(pt) && LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
				return true;
			if (RHS.Bounds.Contains(pt) && RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
				return true;
			return false;
		}
		public static StackBox.StackAction Action = s =>
		{
			if (!s.EnsureParameters(2))
				return;

			// The top of the stack is the base and the item below it is the argument: entering 8,
			// then 2, gives log₂(8) = 3.
			MathValue left = s.Pop().Equation.StripDisplay();
			MathValue right = s.Pop(false).Equation.StripDisplay();
			// Integer-valued bases and variable bases keep log notation; constants are not
			// accepted here, unlike in CloneReplace.
			if (left.Value is IrrationalInteger || left is MathVariable)
			{
				MathValue exp = new MathLogn(new MathParen(right, StackBox.EquationDrawProps), left, StackBox.EquationDrawProps);
				MathValue res = new MathResult(exp.Value, StackBox.ResultsDrawProps);
				s.Push(new StackItem(exp, res));
				return;
			}

			// Any other base uses change of base; e.g. base 2.5 with argument 10 yields
			// ln(10)/ln(2.5), each operand parenthesized.
			MathValue quotient = new MathDivide(new MathLn(new MathParen(right, StackBox.EquationDrawProps), StackBox.EquationDrawProps), new MathLn(new MathParen(left, StackBox.EquationDrawProps), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
			MathValue quotientResult = new MathResult(quotient.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(quotient, quotientResult));
		};
	}
	/// <summary>
	/// The operand is the base and the constant atom 2 is the exponent.
	/// </summary>
	public sealed class MathSquare : MathSuper
	{
		public override MathValue Clone(DrawProps draw)
		{
			return new MathSquare(LHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
			// This reads oldValues[0], so the list must be non-empty. When substitution leaves a
			// parenthesized result and the first replaced value is not a variable, the parentheses
			// are dropped if the inner node binds tighter than a power.
			if (lhs is MathParen && !(oldValues[0] is MathVariable))
				if (lhs.Child[0] as MathValue != null)
					if ((lhs.Child[0] as MathValue).Priority > PriorityPower)
						lhs = (MathValue)lhs.Child[0];
			// Anything binding looser than a power is re-wrapped, so substituting a + b yields (a
			// + b)².
			if (lhs.Priority < PriorityPower)
				lhs = new MathParen(lhs, draw);
			return new MathSquare(lhs, draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// When the base uses none of the variables, the lambda returns the cached Value and
			// skips re-evaluation.
			if (!LHS.UsesVariable(variableId))
				return input => Value;
			return input => LHS.MultiVarFunction(variableId)(input).Pow(IrrationalInteger.Create(2));
		}
		public override int Priority
		{
			get { return PriorityPower; }
		}
		public MathSquare(MathValue lhs, DrawProps draw) : base(lhs, new MathAtom(2, draw), 0.67f, lhs.Value.Pow(IrrationalInteger.Create(2)), draw) { }

		public override MathBoxArray Explode()
		{
			MathBoxArray exp = new MathBoxArray(this);
			MathBox child = _lhs.InternalExplode();
			if (child != null)
			{
				child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
				exp.Add(child);
			}
			return exp;
		}
		public override MathValue BetterInvert()
		{
			// x² inverts to a general power x^(-2) built from a negated copy of the exponent atom.
			return new MathPower(LHS, MathNegation.Make(RHS.Clone()), StackBox.EquationDrawProps);
		}
		public override bool MacroMouseClick(PointF pt)
		{
			if (LHS.Bounds.Contains(pt) && LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
				return true;

			return false;
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(1))
				return;

			MathValue left = s.Pop().Equation.StripDisplay();
			// Operands of power priority or lower get parentheses, so (a^b)² stays unambiguous; a
			// negative atom does too, so -3 displays as (-3)² with value 9.
			if(left.Priority <= PriorityPower) left = new MathParen(left, StackBox.EquationDrawProps);
			else if(left is MathAtom && left.Value < Irrational.Zero) left = new MathParen(left, StackBox.EquationDrawProps);
			MathValue exp = new MathSquare(left, StackBox.EquationDrawProps);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
	}
	/// <summary>
	/// Same structure and rules as MathSquare, with the exponent atom 3.
	/// </summary>
	public sealed class MathCube : MathSuper
	{
		public override MathValue Clone(DrawProps draw)
		{
			return new MathCube(LHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
			// Same unwrap-then-rewrap parenthesis rule as MathSquare, again requiring a non-empty
			// oldValues.
			if (lhs is MathParen && !(oldValues[0] is MathVariable))
				if (lhs.Child[0] as MathValue != null)
					if ((lhs.Child[0] as MathValue).Priority > PriorityPower)
						lhs = (MathValue)lhs.Child[0];
			if (lhs.Priority < PriorityPower)
				lhs = new MathParen(lhs, draw);
			return new MathCube(lhs, draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			if (!LHS.UsesVariable(variableId))
				return input => Value;
			// For input 2 this returns 2^3 = 8; a base that uses no variables returns the cached
			// Value instead.
			return input => LHS.MultiVarFunction(variableId)(input).Pow(IrrationalInteger.Create(3));
		}
		public override int Priority
		{
			get { return PriorityPower; }
		}
		public MathCube(MathValue lhs, DrawProps draw) : base(lhs, new MathAtom(3, draw), 0.67f, lhs.Value.Pow(IrrationalInteger.Create(3)), draw) { }

		public override MathBoxArray Explode()
		{
			MathBoxArray exp = new MathBoxArray(this);
			MathBox child = _lhs.InternalExplode();
			if (child != null)
			{
				child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
				exp.Add(child);
			}
			return exp;
		}
		public override MathValue BetterInvert()
		{
			return new MathPower(LHS, MathNegation.Make(RHS.Clone()), StackBox.EquationDrawProps);
		}
		public override bool MacroMouseClick(PointF pt)
		{
			if (LHS.Bounds.Contains(pt) && LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
				return true;

			return false;
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(1))
				return;

			MathValue left = s.Pop().Equation.StripDisplay();
			// Parenthesizes exactly as MathSquare does, so -2 cubed displays as (-2)³ with value
			// -8.
			if(left.Priority <= PriorityPower) left = new MathParen(left, StackBox.EquationDrawProps);
			else if(left is MathAtom && left.Value < Irrational.Zero) left = new MathParen(left, StackBox.EquationDrawProps);
			MathValue exp = new MathCube(left, StackBox.EquationDrawProps);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
	}
	public sealed class MathPower : MathSuper
	{
		/// <summary>
		/// Controls whether Explode emits children in reverse order; it is kept by Clone and
		/// CloneReplace and written out by Serialize.
		/// </summary>
		private readonly bool _reverseExplode;
		public override MathValue Clone(DrawProps draw)
		{
			return new MathPower(LHS.Clone(draw), RHS.Clone(draw), draw, _reverseExplode);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
			if (lhs is MathParen && !(oldValues[0] is MathVariable))
				if (lhs.Child[0] as MathValue != null)
					if ((lhs.Child[0] as MathValue).Priority > PriorityPower)
						lhs = (MathValue)lhs.Child[0];
			if (lhs.Priority < PriorityPower)
				lhs = new MathParen(lhs, draw);
			return new MathPower(lhs, RHS.CloneReplace(oldValues, newValue, draw), draw, _reverseExplode);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// Picks one of four lambdas, depending on which side uses the variables; a side that
			// uses none contributes its cached Value rather than being re-evaluated.
			bool lhsConst = !LHS.UsesVariable(variableId);
			bool rhsConst = !RHS.UsesVariable(variableId);
			if (lhsConst && rhsConst)
				return input => Value;
			if (lhsConst)
				return input => LHS.Value.Pow(RHS.MultiVarFunction(variableId)(input));
			if (rhsConst)
				return input => LHS.MultiVarFunction(variableId)(input).Pow(RHS.Value);
			return input => LHS.MultiVarFunction(variableId)(input).Pow(RHS.MultiVarFunction(variableId)(input));
		}
		public override int Priority
		{
			get { return PriorityPower; }
		}
		public MathPower(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, rhs, 0.67f, lhs.Value.Pow(rhs.Value), draw)
		{
			_reverseExplode = false;
		}
		public MathPower(MathValue lhs, MathValue rhs, DrawProps draw, bool reverseExplode) : base(lhs, rhs, 0.67f, lhs.Value.Pow(rhs.Value), draw)
		{
			_reverseExplode = reverseExplode;
		}
		public override MathBoxArray Explode()
		{
			MathBoxArray exp = new MathBoxArray(this);
			// The reversed order emits the exponent before the base; Serialize writes children in
			// this same order.
			if (_reverseExplode)
			{
				for (int i = Child.Count - 1; i >= 0; i--)
				{
					MathBox child = Child[i].InternalExplode();
					if (child != null)
					{
						child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
						exp.Add(child);
					}
				}
			}
			else
			{
				for (int i = 0; i < Child.Count; i++)
				{
					MathBox child = Child[i].InternalExplode();
					if (child != null)
					{
						child.TransformScale(1f / child.Transform.Elements[0], 1f / child.Transform.Elements[0]);
						exp.Add(child);
					}
				}
			}
			return exp;
		}
		public override MathValue BetterInvert()
		{
			// An exponent that is the literal atom -1 inverts to the base itself (x^-1 → x); any
			// other exponent is negated, e.g. x^3 → x^(-3).
			return ((RHS is MathAtom && RHS.Value is IrrationalInteger && ((IrrationalInteger)RHS.Value).integer == -1) ? (MathValue)LHS.InternalExplode() :
				new MathPower(LHS, MathNegation.Make(RHS.Clone()), StackBox.EquationDrawProps));
		}
		public override void Serialize(System.Xml.XmlWriter x)
		{
			// The element name is the node's full type name, and the reverseExplode flag is
			// written with invariant culture, so it reads "True" or "False".
			x.WriteStartElement(GetType().FullName);
			x.WriteAttributeString("reverseExplode", _reverseExplode.ToString(System.Globalization.CultureInfo.InvariantCulture));
			foreach (MathBox mathBox in Explode())
				(mathBox as MathValue)?.Serialize(x);
			x.WriteEndElement();
		}
		public static void Deserialize(StackBox s, System.Xml.XmlNode x)
		{
			// Deserialization rebuilds the node by running a stack action on the operands already
			// on the stack. Action treats the top as the exponent and Action2 treats it as the
			// base, which matches the two child orders Serialize can write when children are
			// pushed in that order.
			if (x.Attributes?.GetNamedItem("reverseExplode")?.Value == bool.TrueString)
			{
				Action2(s);
				return;
			}
			Action(s);
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(2))
				return;

			MathValue left = s.Pop().Equation.StripDisplay();
			MathValue right = s.Pop(false).Equation.StripDisplay();
			// In Action the top of the stack is the exponent and the item below is the base:
			// entering 2, then 3, gives 2^3 = 8. The base is parenthesized by the same rule as
			// MathSquare.
			if(right.Priority <= PriorityPower) right = new MathParen(right, StackBox.EquationDrawProps);
			else if(right is MathAtom && right.Value < Irrational.Zero) right = new MathParen(right, StackBox.EquationDrawProps);
			MathValue exp = new MathPower(right, left, StackBox.EquationDrawProps);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
		public static StackBox.StackAction Action2 = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(2))
				return;

			MathValue left = s.Pop().Equation.StripDisplay();
			MathValue right = s.Pop(false).Equation.StripDisplay();
			if(left.Priority <= PriorityPower) left = new MathParen(left, StackBox.EquationDrawProps);
			else if(left is MathAtom && left.Value < Irrational.Zero) left = new MathParen(left, StackBox.EquationDrawProps);
			// Action2 swaps the roles, so the top item is the base: entering 3, then 2, gives 2^3
			// = 8. The node is flagged for reversed explode.
			MathValue exp = new MathPower(left, right, StackBox.EquationDrawProps, true);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
	}
	/// <summary>
	/// Square root with a single child, the radicand, drawn under a radical sign.
	/// </summary>
	public sealed class MathSqrt : MathValue
	{
		private MathBox _lhs;
		public override MathValue Clone(DrawProps draw)
		{
			return new MathSqrt(LHS.Clone(draw), draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return new MathSqrt(LHS.CloneReplace(oldValues, newValue, draw), draw);
		}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			if (!LHS.UsesVariable(variableId))
				return input => Value;
			return input => LHS.MultiVarFunction(variableId)(input).Sqrt();
		}
		public override int Priority
		{
			get { return PriorityPower; }
		}
		public MathValue LHS
		{
			get { return (MathValue)_lhs; }
		}
		public MathSqrt(MathValue lhs, DrawProps draw) : base(lhs.Value.Sqrt(), draw)
		{
			_lhs = lhs;
			Child.Add(_lhs);
		}
		/// <summary>
		/// Using the radicand's centroid lets the root line up with neighboring terms on their
		/// shared baseline.
		/// </summary>
		public override PointF LocalCentroid
		{
			get { return _lhs.Centroid; }
		}
		public override void PrePaint(BoxGraphics g)
		{
			if (!Dirty)
				return;
			//measure each component
			_lhs.PrePaint(g);
			float topPadding = 0f;
			float leftPadding = 0f;
			float bottomPadding = LocalPadding * 2f;
			// Sizing: the radicand plus two paddings and the pen width, plus a further two
			// paddings of width for the sign's left stroke. Height adds one padding and the pen
			// width above the radicand.
			float radicandWidth = _lhs.Width + LocalPadding * 2f + _draw.ForePen.Width;
			//set the total size of this object (not the component size, the total size)
			float height = _lhs.Height + LocalPadding + _draw.ForePen.Width + topPadding;
			float width = radicandWidth + leftPadding + bottomPadding;
			LocalUpperLeft = new PointF(0f, 0f);
			LocalLowerRight = new PointF(width, height);
			Dirty = false;
			//set each components location
			_lhs.Translate(_lhs.LowerRight, new PointF(LocalRight - LocalPadding, LocalBottom));
		}
		public override void Paint(BoxGraphics g)
		{
			PushMatrix(g);
			// Paint recomputes the same dimensions as PrePaint rather than storing them, so both
			// formulas must change together or the sign will not fit the box; rightPadding equals
			// bottomPadding, so width matches.
			float topPadding = 0f;
			float leftPadding = 0f;
			float bottomPadding = LocalPadding * 2f;
			float rightPadding = bottomPadding;
			float radicandWidth = _lhs.Width + LocalPadding * 2f + _draw.ForePen.Width;
			//set the total size of this object (not the component size, the total size)
			float height = _lhs.Height + LocalPadding + _draw.ForePen.Width + topPadding;
			float width = radicandWidth + leftPadding + rightPadding;
			//Left Joint
			PointF start = new PointF(leftPadding, height - bottomPadding);
			//Bottom Joint
			PointF mid = new PointF(leftPadding + bottomPadding, height);
			//Right joint
			PointF mid2 = new PointF(leftPadding + rightPadding, topPadding);
			//End
			PointF finish = new PointF(width, topPadding);
			// Worked example with padding 2, pen width 1 and a 10×8 radicand: radicandWidth 15,
			// width 19, height 11, giving start (0,7), mid (4,11), mid2 (4,0) and finish (19,0).
			LocalPaintHighlight(g);
			LocalPaintChildren(g);
			// The sign is three strokes: from the left joint down to the bottom joint, up to the
			// top, then across the top to the full width.
			g.DrawLine(_draw.ForePen, start, mid);
			g.DrawLine(_draw.ForePen, mid, mid2);
			g.DrawLine(_draw.ForePen, mid2, finish);
			PopMatrix(g);
		}
		public static StackBox.StackAction Action = s =>
		{
			//Error: too few parameters
			if (!s.EnsureParameters(1))
				return;

			// The operand is never parenthesized, since the radical's top stroke spans it.
			MathValue exp = new MathSqrt(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
			MathValue result = new MathResult(exp.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(exp, result));
		};
	}
}
