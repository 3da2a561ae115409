/*
 * Builds and evaluates numerical derivative expressions for the RPN stack. Action tries several
 * argument patterns against the stack in a fixed order. The first pattern that matches supplies a
 * function, its variable, a point and optionally a step, and Action pushes a new MathDerivative
 * item together with its computed result. compute_derivative does the numeric work: it picks a
 * spacing h by nudging the point through delta, which moves a double by a count of raw bit
 * patterns. It then applies a five-point difference, falling back to a one-sided formula when a
 * sample on one side is not finite or is complex. The other members keep the stored parts
 * consistent for cloning, exploding back into parts, variable tracking and click routing.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;
using System.Drawing;

namespace RPNCalculator
{
	// calculates the derivative of a function at the point initial
	// 
	// example: derivative(function, variable)
	//
	// example 2: derivative(function, variable, initial)
	//
	// example 3: derivative(function, variable, initial, h)
	//
	// function is evaluated at the point; initial
	public sealed partial class MathDerivative : MathDouble
	{
		/// <summary>
		/// The patterns form an else-if chain, so at most the first one EnsureParameters accepts
		/// runs, and if none match the stack is left alone.
		/// </summary>
		public static StackBox.StackAction Action = s =>
		{
			// Items are read from the top down: a finite real constant point, then a variable,
			// then a function. The point is popped first.
			if (s.EnsureParameters(
				x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(),
				y => y is MathVariable,
				z => !z.UsesFunctions(), true))
			{
				MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
				
				MathVariable variable = (s.Pop(false).Equation.StripDisplay() as MathVariable);
				MathValue value = s.Pop(false).Equation.StripDisplay();

				// If the point mentions the variable being differentiated, that variable is
				// replaced by its current value in parentheses, so the point becomes a fixed
				// value.
				initial = initial.CloneReplace(new List<MathValue>() {  variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));

				// An expression with priority at or below PriorityNone is wrapped in a MathParen
				// before being stored as the function.
				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathDerivative(value, variable, initial, StackBox.EquationDrawProps);
				// Reading equation.Value evaluates the derivative, so the pushed item carries both
				// the expression and its number.
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if (s.EnsureParameters(
				x => !(x.Value is IrrationalComplex) && !x.UsesFunctions() && x.Value.IsFinite(),
				y => !(y.Value is IrrationalComplex) && !y.UsesFunctions() && !(y is MathVariable),
				z => z is MathVariable,
				t => !t.UsesFunctions(), true))
			{
				// This is the four-item form: step h on top, then a point that is not itself a
				// variable, then the variable, then the function. Both h and the point get the
				// same variable substitution below.
				MathValue h = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
				MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

				MathVariable variable = (s.Pop(false).Equation.StripDisplay() as MathVariable);
				MathValue value = s.Pop(false).Equation.StripDisplay();

				initial = initial.CloneReplace(new List<MathValue>() { variable}, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
				h = h.CloneReplace(new List<MathValue>() { variable}, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
				
				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathDerivative(value, variable, initial, h, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if(s.EnsureParameters(
				x => (x as MathWhere)?.Multivariable == false, true))
			{
				// A single-variable MathWhere on top is exploded through Peek, so it stays on the
				// stack. Its parts must be function, variable and point, and fewer than three only
				// beeps.
				MathBoxArray e = s.Peek.Equation.Clone().Explode();

				if (e.Count < 3)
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

				MathValue equation = new MathDerivative(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if (s.EnsureParameters(
				x => x is MathZero || x is MathCritical, true))
			{
				MathBoxArray e = s.Peek.Equation.Clone().Explode();
				MathValue value = e[0] as MathValue;

				MathVariable variable = e[1] as MathVariable;
				// For a zero or critical-point item, its computed result becomes the point, giving
				// the derivative at that root or critical point. The item itself stays below the
				// new one.
				MathValue initial = MathResult.IrrationalToEquation(s.Peek.Results.Value, StackBox.EquationDrawProps, false);

				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathDerivative(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if (s.EnsureParameters(
				x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(),
				y => (y as MathWhere)?.Multivariable == false || y is MathZero || y is MathDerivative || y is MathCritical || y is MathIntegral || y is MathSummation || y is MathProduct))
			{
				// Here a constant point is popped, and the expression now on top is exploded in
				// place for its function and variable.
				MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

				MathBoxArray e = s.Peek.Equation.Clone().Explode();

				if (e.Count < 2)
				{
					StackBox.Beep();
					// The point was already popped, so after the beep s.LastX is pushed back onto
					// the stack.
					s.Push(s.LastX);

					return;
				}

				MathValue value = e[0] as MathValue;

				MathVariable variable = e[1] as MathVariable;

				if (value.Priority <= PriorityNone)
				{
					value = new MathParen(value, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathDerivative(value, variable, initial, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}
		};

		/// <summary>
		/// Shifts x by offset steps of its raw 64-bit pattern through BitConverter. Within one
		/// sign, neighbouring patterns are neighbouring doubles, so a positive offset moves x
		/// upward and a negative offset moves it downward, and the step grows with the magnitude of
		/// x. Patterns outside the two accepted ranges give NaN.
		/// </summary>
		public static double delta(double x, long offset)
		{
			long value = BitConverter.DoubleToInt64Bits(x);

			// In this non-negative range the pattern rises with the value, so adding offset moves
			// x by offset representable steps.
			if (value >= 0 && value <= 9218868437227405311)
			{
				long nVal = value + offset;

				if (nVal >= 0 && nVal <= 9218868437227405311)
				{
					return BitConverter.Int64BitsToDouble(nVal);
				}

				else
				{
					// A result pushed below zero is remapped into the negative range. For example,
					// value 5 with offset -10 gives -5, which becomes long.MinValue + 5: five
					// patterns past the negative-zero pattern long.MinValue.
					if (nVal < -0)
					{
						nVal = long.MinValue - nVal;
					}

					if (nVal >= long.MinValue && nVal <= -4503599627370497)
					{
						return BitConverter.Int64BitsToDouble(nVal);
					}

					else
					{
						return double.NaN;
					}
				}
			}

			else if (value >= long.MinValue && value <= -4503599627370497)
			{
				// In the negative range the pattern rises with the magnitude, so subtracting
				// offset keeps the same direction as the branch above: a positive offset still
				// moves x upward.
				long nVal = value - offset;

				if (nVal >= long.MinValue && nVal <= -4503599627370497)
				{
					return BitConverter.Int64BitsToDouble(nVal);
				}

				else
				{
					if (nVal > 9218868437227405311)
					{
						// Subtracting past long.MinValue wraps to a large positive long, and
						// long.MinValue - nVal maps that back just above zero. For example,
						// long.MinValue + 2 with offset 5 ends at pattern 3.
						nVal = long.MinValue - nVal;
					}

					if (nVal >= 0 && nVal <= 9218868437227405311)
					{
						return BitConverter.Int64BitsToDouble(nVal);
					}

					else
					{
						return double.NaN;
					}
				}
			}

			else
			{
				return double.NaN;
			}
		}

		public static Irrational compute_derivative(Func<Irrational, Irrational> function, Irrational initial)
		{
			// These are the default spacing settings: a shift of 0.0000000001, then 100000000
			// further bit patterns on each side.
			return compute_derivative(function, initial, 100000000, 0.0000000001);
		}

		public static Irrational compute_derivative(Func<Irrational, Irrational> function, Irrational initial, long iDelta, double fDelta)
		{
			// Complex or non-finite points return NaN before any sampling. Otherwise the result is
			// computed immediately by the lambda at the end.
			if (initial is IrrationalComplex)
			{
				return Irrational.NaN;
			}

			else if (!initial.IsFinite())
			{
				return Irrational.NaN;
			}

			double x0 = initial.approximate;
			// The two neighbours start at x0 plus and minus fDelta, and each is pushed further
			// outward by iDelta patterns, so their distance from x0 scales with the size of x0.
			double newx1 = delta((x0) + fDelta, iDelta);
			double newxn1 = delta((x0) - fDelta, -iDelta);

			// When the neighbours fall on opposite signs, one is mirrored from the other. For x0 =
			// 0, or when x0 shares the upper neighbour's sign, the lower neighbour becomes -newx1.
			if (Math.Sign(newx1) != Math.Sign(newxn1))
			{
				if (Math.Sign(x0) == Math.Sign(newx1) || x0 == 0)
				{
					newxn1 = -newx1;
				}

				else
				{
					newx1 = -newxn1;
				}
			}
			
			Irrational two = IrrationalApproximate.Create(2);
			Irrational eight = IrrationalApproximate.Create(8);
			Irrational twelve = IrrationalApproximate.Create(12);

			// h is the larger of the two neighbour distances from the point, and every sample
			// below sits at a whole multiple of h.
			Irrational h = (IrrationalApproximate.Create(newxn1) - initial).Abs().Max((IrrationalApproximate.Create(newx1) - initial).Abs());
			
			Irrational dh = h * two;
			// This is the backward one-sided formula. It samples only x down to x - 4h, with
			// weights 25, -48, 36, -16 and 3 over 12h.
			Func<Irrational> Left = () =>
			{
				Irrational three = IrrationalApproximate.Create(3);

				return (
				 IrrationalApproximate.Create(25) * function(initial)
				- IrrationalApproximate.Create(48) * function(initial - h)
				+ IrrationalApproximate.Create(36) * function(initial - dh)
				- IrrationalApproximate.Create(16) * function(initial - three * h)
				+ three * function(initial - IrrationalApproximate.Create(4) * h)
			   ) / (twelve * h);
			};

			// This is the forward mirror of Left. It samples x up to x + 4h with negated weights.
			Func<Irrational> Right = () =>
			{
				Irrational three = IrrationalApproximate.Create(3);

				return (
				 -IrrationalApproximate.Create(25) * function(initial)
				+ IrrationalApproximate.Create(48) * function(initial + h)
				- IrrationalApproximate.Create(36) * function(initial + dh)
				+ IrrationalApproximate.Create(16) * function(initial + three * h)
				- three * function(initial + IrrationalApproximate.Create(4) * h)
			   ) / (twelve * h);
			};

			// center difference
			return new Func<Irrational>(() =>
			{
				// The central five-point difference is (f(x-2h) - 8f(x-h) + 8f(x+h) - f(x+2h)) /
				// 12h. For f = x² at x = 1 it gives (-8h + 32h) / 12h = 2. The left samples are
				// checked first, and a bad one switches to Right; a bad right sample switches to
				// Left.
				Irrational fV = function(initial - dh);

				if (!fV.IsFinite() || fV is IrrationalComplex)
				{
					return Right();
				}

				Irrational fh = function(initial - h);

				if (!fh.IsFinite() || fh is IrrationalComplex)
				{
					return Right();
				}

				Irrational fV2 = function(initial + dh);

				if (!fV2.IsFinite() || fV2 is IrrationalComplex)
				{
					return Left();
				}

				Irrational fh2 = function(initial + h);

				if (!fh2.IsFinite() || fh2 is IrrationalComplex)
				{
					return Left(); 
				}

				return (fV - eight * fh + eight * fh2 - fV2) / (twelve * h);
			})();
		}

		public override MathValue LHS
		{
			get
			{
				// LHS and RHS return the same part.
				return RHS;
			}
		}

		public override int Priority
		{
			get
			{
				return PriorityFunction;
			}
		}

		/// <summary>
		/// _h stays null when the derivative is built without a step, and Clone, CloneReplace,
		/// Explode and click routing all branch on it.
		/// </summary>
		MathValue _function;
		MathVariable _variable;
		MathValue _initial;
		MathValue _h;

		public override MathValue Clone(DrawProps draw)
		{
			if (_h == null)
			{
				return new MathDerivative(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.Clone(draw), draw);
			}

			else
			{
				return new MathDerivative(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.Clone(draw), _h.Clone(draw), draw);
			}
		}

		/// <summary>
		/// Replacement reaches only the point and the step. The function and its variable are
		/// copied unchanged.
		/// </summary>
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			if (_h == null)
			{
				return new MathDerivative(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.CloneReplace(oldValues, newValue, draw), draw);
			}

			else
			{
				return new MathDerivative(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.CloneReplace(oldValues, newValue, draw), _h.CloneReplace(oldValues, newValue, draw), draw);
			}
		}

		/// <summary>
		/// Whatever the inputs, the function returns the already computed Value, or NaN when the
		/// point depends on any of the given variables.
		/// </summary>
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			return input =>
			{
				if (_initial.UsesVariable(variableId))
				{
					return Irrational.NaN;
				}

				return Value;
			};
		}

		/// <summary>
		/// Returning true makes Action's !UsesFunctions() checks reject a derivative as a point, a
		/// step or a function argument.
		/// </summary>
		public override bool UsesFunctions()
		{
			return true;
		}

		/// <summary>
		/// Parts come out in constructor order (function, variable, point, then step if present),
		/// which is the order Action reads back from e[0], e[1] and e[2].
		/// </summary>
		public override MathBoxArray Explode()
		{
			if (_h == null)
			{
				return new MathBoxArray(this)
				{
					(_function.InternalExplode() as MathValue).Clone(),
					(_variable.InternalExplode() as MathValue).Clone(),
					_initial.InternalExplode()
				};
			}

			return new MathBoxArray(this)
			{
				(_function.InternalExplode() as MathValue).Clone(),
				(_variable.InternalExplode() as MathValue).Clone(),
				_initial.InternalExplode(),
				_h.InternalExplode()
			};
		}

		/// <summary>
		/// The differentiation variable is bound inside the function, so it counts as used only
		/// when the point uses it. Other ids fall back to the base check.
		/// </summary>
		public override bool UsesVariable(string id)
		{
			if (_variable.ID == id)
			{
				return _initial.UsesVariable(id);
			}

			return base.UsesVariable(id);
		}

		/// <summary>
		/// Clicks are routed only into RHS, after the point is converted into RHS-local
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

		/// <summary>
		/// Parentheses are unwrapped recursively. Inside a MathVec the click goes to the child at
		/// index 4 and, when a step exists, then to index 6, each in that child's own coordinates.
		/// </summary>
		private bool ChildMacroMouseClick(MathBox box, PointF pt)
		{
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

			else if (box is MathVec)
			{
				MathBox t = (box as MathVec)?.Child[4];

				if (t?.Bounds.Contains(pt) == true)
				{
					if (t.MacroMouseClick(t.Transform.InvertTransformPoint(pt)))
					{
						return true;
					}
				}

				if(_h != null)
				{
					MathBox t2 = (box as MathVec)?.Child[6];

					if (t2?.Bounds.Contains(pt) == true)
					{
						if (t2.MacroMouseClick(t2.Transform.InvertTransformPoint(pt)))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
