/*
 * Builds expression nodes for percent, percent change, percent of total, factorial and
 * subfactorial. Each node holds its operand nodes, a display symbol and a value computed once in
 * the constructor. Each class pairs a static Action with MultiVarFunction. The Action pops
 * operands from a StackBox, wraps them and pushes a new StackItem holding the equation and a
 * MathResult. MultiVarFunction rebuilds the same calculation as a delegate over variable inputs.
 * Clone and CloneReplace rebuild the node from cloned operands, so its value is recomputed from
 * them.
 */
using System;
using System.Collections.Generic;

using IrrationalNumber;

namespace RPNCalculator {
	//Unary functions
	public sealed class MathPercent : MathDouble {
		/// <summary>
		/// Postfix percent of one operand, given the same priority as multiply and divide when
		/// deciding on parentheses.
		/// </summary>
		public override MathValue Clone(DrawProps draw) {return new MathPercent(LHS.Clone(draw), draw);}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {return new MathPercent(LHS.CloneReplace(oldValues, newValue, draw), draw);}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
			return delegate(Irrational[] input) {
				return IrrationalPercent.Create(LHS.MultiVarFunction(variableId)(input));
			};
		}
		public override int Priority {get{return PriorityMultiplyDivide;}}
		
		public static StackBox.StackAction Action = delegate(StackBox s) {
			// Leaves the stack untouched when the top operand fails the non-complex check.
			if(!s.EnsureParameters(x => !(x.Value is IrrationalComplex))) return;
			// Does nothing when the X entry's result already shows a percent on the right of its
			// equals sign, so % cannot be applied twice to a shown percent.
			if(((s.PeekX.Results as MathResult)?.TopChild as MathUnaryEquals)?.RHS is MathPercent) return;
			var lhs = s.Pop().Equation.StripDisplay();
			// Products are parenthesized too, so a percent of 2×3 shows as (2×3)% and does not
			// read as 2×3%.
			if(lhs.Priority < PriorityMultiplyDivide || lhs is MathMultiply) lhs = new MathParen(lhs, StackBox.EquationDrawProps);
			var equation = new MathPercent(lhs, StackBox.EquationDrawProps);
			var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(equation, result));
		};
		public MathPercent(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("%", draw), IrrationalPercent.Create(lhs.Value), draw) {}
		/// <summary>
		/// Negates the exploded operand and puts it inside a new percent, adding parentheses by the
		/// same rule as the Action.
		/// </summary>
		public override MathValue BetterNegate() {
			var neglhs = MathNegation.Make((MathValue)LHS.StripDisplay().InternalExplode());
			if(neglhs.Priority < PriorityMultiplyDivide || neglhs is MathMultiply) neglhs = new MathParen(neglhs, StackBox.EquationDrawProps);
			return new MathPercent(neglhs, StackBox.EquationDrawProps);
		}
		public override MathValue BetterUnNegate() {
			// When the operand reports an un-negated form, the whole percent is handed to
			// BetterNegate; otherwise the base behaviour decides.
			if(((MathValue)LHS.StripDisplay().InternalExplode()).BetterUnNegate() != null) {
				return BetterNegate();
			}
			return base.BetterUnNegate();
		}
	}
	//Binary functions
	public sealed class MathDeltaPercent : MathFunction2P {
		/// <summary>
		/// Percent change from LHS to RHS: IrrationalPercent.Create receives the difference RHS −
		/// LHS, with LHS as the second argument.
		/// </summary>
		public override MathValue Clone(DrawProps draw) {return new MathDeltaPercent(LHS.Clone(draw), RHS.Clone(draw), draw);}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {return new MathDeltaPercent(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
			return delegate(Irrational[] input) {
				return IrrationalPercent.Create(RHS.MultiVarFunction(variableId)(input) - LHS.MultiVarFunction(variableId)(input), LHS.MultiVarFunction(variableId)(input));
			};
		}
		
		/// <summary>
		/// RHS is popped first, so it is the X entry and LHS is the Y entry beneath it; entering 50
		/// then 75 makes LHS 50 and passes a difference of 25.
		/// </summary>
		public static StackBox.StackAction Action = delegate(StackBox s) {
			if(!s.EnsureParameters(2, x => !(x.Value is IrrationalComplex))) return;
			var rhs = s.Pop().Equation.StripDisplay();
			var equation = new MathDeltaPercent(s.Pop(false).Equation.StripDisplay(), rhs, StackBox.EquationDrawProps);
			var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(equation, result));
		};
		public MathDeltaPercent(MathValue lhs, MathValue rhs, DrawProps draw) : base("Δ%", lhs, rhs, IrrationalPercent.Create(rhs.Value - lhs.Value, lhs.Value), draw) {}
	}
	/// <summary>
	/// Percent of total: passes RHS and then LHS to IrrationalPercent.Create, with Y as LHS and X
	/// as RHS, as in its Action.
	/// </summary>
	public sealed class MathPercentTotal : MathFunction2P {
		public override MathValue Clone(DrawProps draw) {return new MathPercentTotal(LHS.Clone(draw), RHS.Clone(draw), draw);}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {return new MathPercentTotal(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
			return delegate(Irrational[] input) {
				return IrrationalPercent.Create(RHS.MultiVarFunction(variableId)(input), LHS.MultiVarFunction(variableId)(input));
			};
		}
		
		public static StackBox.StackAction Action = delegate(StackBox s) {
			if(!s.EnsureParameters(2, x => !(x.Value is IrrationalComplex))) return;
			var rhs = s.Pop().Equation.StripDisplay();
			var equation = new MathPercentTotal(s.Pop(false).Equation.StripDisplay(), rhs, StackBox.EquationDrawProps);
			var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(equation, result));
		};
		public MathPercentTotal(MathValue lhs, MathValue rhs, DrawProps draw) : base("%T", lhs, rhs, IrrationalPercent.Create(rhs.Value, lhs.Value), draw) {}
	}
	public sealed class MathFactorial : MathDouble {
		public override MathValue Clone(DrawProps draw) {return new MathFactorial(LHS.Clone(draw), draw);}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {return new MathFactorial(LHS.CloneReplace(oldValues, newValue, draw), draw);}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
			return delegate(Irrational[] input) {
				return LHS.MultiVarFunction(variableId)(input).Factorial();
			};
		}
		public override int Priority {get{return PriorityMultiplyDivide;}}
		
		/// <summary>
		/// Accepts any single operand, complex included; unlike percent, operands at
		/// multiply/divide priority are parenthesized as well, because the postfix ! binds tighter.
		/// </summary>
		public static StackBox.StackAction Action = delegate(StackBox s) {
			if(!s.EnsureParameters(1)) return;
			var lhs = s.Pop().Equation.StripDisplay();
			if(lhs.Priority <= PriorityMultiplyDivide) lhs = new MathParen(lhs, StackBox.EquationDrawProps);
			var equation = new MathFactorial(lhs, StackBox.EquationDrawProps);
			var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(equation, result));
		};
		public MathFactorial(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("!", draw), lhs.Value.Factorial(), draw) {}
	}

	/// <summary>
	/// Subfactorial drawn with the ! in front: the base receives the symbol first and the operand
	/// second, so LHS is overridden to return RHS and Clone, CloneReplace and MultiVarFunction
	/// still work on the operand.
	/// </summary>
	public sealed class MathSubFactorial : MathDouble {
		public override MathValue Clone(DrawProps draw) {return new MathSubFactorial(LHS.Clone(draw), draw);}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {return new MathSubFactorial(LHS.CloneReplace(oldValues, newValue, draw), draw);}
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
			return delegate(Irrational[] input) {
				// Below one, zero gives 1 and anything else gives NaN; otherwise n!/e is rounded,
				// so 4 gives round(24/2.718…) = round(8.83) = 9.
				return LHS.MultiVarFunction(variableId)(input) < Irrational.One
					? (LHS.MultiVarFunction(variableId)(input).IsZero() ? Irrational.One : Irrational.NaN)
					: (LHS.MultiVarFunction(variableId)(input).Factorial() / Irrational.E).Round();
			};
		}
		public override int Priority {get{return PriorityMultiplyDivide;}}
		
		public static StackBox.StackAction Action = delegate(StackBox s) {
			// Only integer operands get through here, although the constructor also handles
			// non-integers below one by yielding NaN.
			if(!s.EnsureParameters(x => x.Value is IIrrationalInteger)) return;
			var lhs = s.Pop().Equation.StripDisplay();
			if(lhs.Priority <= PriorityMultiplyDivide) lhs = new MathParen(lhs, StackBox.EquationDrawProps);
			var equation = new MathSubFactorial(lhs, StackBox.EquationDrawProps);
			var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
			s.Push(new StackItem(equation, result));
		};
		public MathSubFactorial(MathValue lhs, DrawProps draw) : base(new MathStringAtom("!", draw), lhs, lhs.Value < Irrational.One ? (lhs.Value.IsZero() ? Irrational.One : Irrational.NaN) : ( lhs.Value.Factorial() / Irrational.E ).Round() , draw) {}
		public override MathValue LHS {get{return RHS;}}
	}
}
