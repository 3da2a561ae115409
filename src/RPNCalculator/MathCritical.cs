using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
	// calculates a critical point of an equation f(x) = ?, y = ?, or x = ?
	// x is the dependent variable
	// ? is the result that y or x must equal, or zero
	// initial is the initial estimate to base the search on
	//
	// where is used to specify the exact location of the critical point
	//
	// example: critical(2 * x - 8, x) = y
	//
	// example: critical(2 * x - 8, x, 2) = y
	//
	// example: critical(2 * x - 8, x) =  y where y = 5
	//
	// example 4: critical(2 * x - 8, x, 2) = y where y = 5
	//
	// example 2: critical(2 * x - 8, y) = x
	//
	// example 2: critical(2 * x - 8, y) = x where x = 4
	//
	// example 3: critical(2 * x - 8, y, 2) = x
	//
	// example 4: critical(2 * x - 8, y, 2) = x where x = 4
	//
	// critical(function, variable, initial)
	//
	// NOTE: Critical point must always be a real number or *
	// NOTE: if the estimate is wrong, Critical may return * or an incorrect value

	public sealed partial class MathCritical : MathFunction1P
	{
		/// <summary>
		/// Three argument layouts are tried in order, and the first that matches wins. The first is
		/// separate function, variable and initial entries. The second reuses the arguments of a
		/// where, derivative or zero entry on top. The third is an initial estimate above such an
		/// entry.
		/// </summary>
		public static StackBox.StackAction Action = s =>
		{
			// The initial estimate must be a finite real value that calls no functions.
			if (s.EnsureParameters(
				x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(),
				y => y is MathVariable,
				z => !z.UsesFunctions(), true))
			{
				MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

				MathVariable variable = (s.Pop(false).Equation.StripDisplay() as MathVariable);
				MathValue value = s.Pop(false).Equation.StripDisplay();

				// Any use of the variable inside the initial estimate is replaced by the
				// variable's current value, in parentheses.
				initial = initial.CloneReplace(new List<MathValue>() { variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));

				// Low-priority expressions are parenthesized so they display as a single argument.
				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathCritical(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if (s.EnsureParameters(
				x => (x as MathWhere)?.Multivariable == false || x is MathDerivative || x is MathZero, true))
			{
				// The top entry is read with Peek, not popped, and is exploded into its argument
				// list.
				MathBoxArray e = s.Peek.Equation.Clone().Explode();

				if (e.Count < 2)
				{
					StackBox.Beep();

					return;
				}

				MathValue value = e[0] as MathValue;

				MathVariable variable = e[1] as MathVariable;
				MathValue initial = e[2] as MathValue;

				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathCritical(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if(s.EnsureParameters(
				x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(),
				y => (y as MathWhere)?.Multivariable == false || y is MathZero || y is MathDerivative || y is MathCritical || y is MathIntegral || y is MathSummation || y is MathProduct))
			{
				MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

				MathBoxArray e = s.Peek.Equation.Clone().Explode();

				// The initial estimate was already popped, so LastX is pushed back before
				// returning.
				if (e.Count < 2)
				{
					StackBox.Beep();
					s.Push(s.LastX);

					return;
				}

				MathValue value = e[0] as MathValue;

				MathVariable variable = e[1] as MathVariable;

				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathCritical(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}
		};

		/// <summary>
		/// A critical point is where the derivative is zero, so this searches for a zero of the
		/// derivative, starting from initial. For 2x² - 8x the derivative is 4x - 8, which gives 2.
		/// </summary>
		public static IrrationalNumber.Irrational compute_critical(Func<Irrational, Irrational> function, Irrational initial)
		{
			return MathZero.compute_zero(x => MathDerivative.compute_derivative(function, x), initial);
		}

		MathValue _function;
		MathVariable _variable;
		MathValue _initial;

		public override MathValue Clone(DrawProps draw)
		{
			return new MathCritical(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.Clone(draw), draw);
		}

		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return new MathCritical(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.CloneReplace(oldValues, newValue, draw), draw);
		}

		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			return input =>
			{
				// Value was fixed at construction from a constant initial estimate. If the
				// estimate depends on a requested variable, a fixed Value would be misleading, so
				// NaN is returned.
				if(_initial.UsesVariable(variableId))
				{
					return Irrational.NaN;
				}

				return Value;
			};
		}

		/// <summary>
		/// Always true, so a critical entry never satisfies the !UsesFunctions() checks in Action.
		/// </summary>
		public override bool UsesFunctions()
		{
			return true;
		}

		/// <summary>
		/// The order function, variable, initial is the layout that Action reads back by index.
		/// </summary>
		public override MathBoxArray Explode()
		{
			return new MathBoxArray(this)
			{
				(_function.InternalExplode() as MathValue).Clone(),
				(_variable.InternalExplode() as MathValue).Clone(),
				_initial.InternalExplode()
			};
		}

		/// <summary>
		/// The bound variable is local to the function. Only the initial estimate can still depend
		/// on a variable with that id.
		/// </summary>
		public override bool UsesVariable(string id)
		{
			if(_variable.ID == id)
			{
				return _initial.UsesVariable(id);
			}

			return base.UsesVariable(id);
		}

		/// <summary>
		/// Only clicks inside the argument list are handled. They are passed on in the child's own
		/// coordinates.
		/// </summary>
		public override bool MacroMouseClick(PointF pt)
		{
			if (RHS.Bounds.Contains(pt))
			{
				if (ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
				{
					return true;
				}
			}

			return false;
		}

		private bool ChildMacroMouseClick(MathBox box, PointF pt)
		{
			// Parentheses are unwrapped so the click reaches the box inside them.
			if (box is MathParen)
			{
				MathBox t = (box as MathParen)?.Child[0];

				if (t?.Bounds.Contains(pt) == true)
				{
					if (t.Bounds.Contains(pt))
					{
						if (ChildMacroMouseClick(t, t.Transform.InvertTransformPoint(pt)))
						{
							return true;
						}
					}
				}
			}

			else if(box is MathVec)
			{
				MathBox t = (box as MathVec)?.Child[4];

				if (t?.Bounds.Contains(pt) == true)
				{
					if (t.MacroMouseClick(t.Transform.InvertTransformPoint(pt)))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
