/*
 * Builds and evaluates finite sums over an integer range for the RPN stack. Action either takes a
 * function, a variable and integer start and stop from four stack items, or pops start and stop
 * and reuses the function and variable of an expression already on the stack. In both cases it
 * pushes a MathSummation item with its computed result. compute_sum adds the function's value at
 * each integer in the range. The remaining members copy, explode and hit-test the stored parts,
 * and PrePaint lays out the two child boxes.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;
using System.Drawing;

namespace RPNCalculator
{
	// calculates the summation of a function
	// 
	// example: summation(function, variable, start, stop)
	public sealed partial class MathSummation : MathFunction1P
	{
		public static StackBox.StackAction Action = s =>
		{
			// Items are read from the top down: integer stop, integer start, a variable, then the
			// function. stop and start are popped first.
			if (s.EnsureParameters(
				x => x.Value is IrrationalInteger && !x.UsesFunctions(),
				y => y.Value is IrrationalInteger && !y.UsesFunctions(),
				z => z is MathVariable,
				t => !t.UsesFunctions(), true))
			{
				MathValue stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
				MathValue start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());

				MathVariable variable = (s.Pop(false).Equation.StripDisplay() as MathVariable);
				MathValue function = s.Pop(false).Equation.StripDisplay();

				// Any use of the summation variable in start or stop is replaced by that
				// variable's current value in parentheses, so the bounds no longer refer to the
				// index.
				start = start.CloneReplace(new List<MathValue>() {  variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
				stop = stop.CloneReplace(new List<MathValue>() { variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));

				MathValue equation = new MathSummation(function, variable, start, stop, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}

			else if (s.EnsureParameters(
				x => x.Value is IrrationalInteger && !x.UsesFunctions(),
				y => y.Value is IrrationalInteger && !y.UsesFunctions(),
				z => (z as MathWhere)?.Multivariable == false || z is MathZero || z is MathDerivative || z is MathCritical || z is MathIntegral || z is MathSummation || z is MathProduct))
			{
				// Two integer bounds are popped, and the expression now on top is exploded in
				// place for its function and variable.
				MathValue stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
				MathValue start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());

				MathBoxArray parts = s.Peek.Equation.Clone().Explode();

				// With fewer than two parts, the beep is followed by pushing start back as a new
				// item and then s.LastX, restoring the popped bounds.
				if (parts.Count < 2)
				{
					StackBox.Beep();
					s.Push(new StackItem(start, new MathResult(start.Value, StackBox.ResultsDrawProps)));
					s.Push(s.LastX);

					return;
				}

				MathValue function = parts[0] as MathValue;
				MathVariable variable = parts[1] as MathVariable;

				if (function.Priority <= PriorityNone)
				{
					function = new MathParen(function, StackBox.EquationDrawProps);
				}

				MathValue equation = new MathSummation(function, variable, start, stop, StackBox.EquationDrawProps);
				MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

				s.Push(new StackItem(equation, results));
			}
		};

		/// <summary>
		/// Adds function(i) for every integer i from start to stop inclusive, so start &gt; stop
		/// returns Zero. For example, f(i) = i over 1 to 3 gives 1 + 2 + 3 = 6. The loop returns
		/// early once the running sum is no longer finite.
		/// </summary>
		public static Irrational compute_sum(Func<Irrational, Irrational> function, long start, long stop)
		{
			Irrational sum = Irrational.Zero;

			for (long i = start; i <= stop; i++)
			{
				sum += function.Invoke(IrrationalInteger.Create(i));

				if(!sum.IsFinite())
				{
					return sum;
				}
			}

			return sum;
		}

		MathValue _function;
		MathVariable _variable;
		MathValue _start;
		MathValue _stop;

		public override MathValue Clone(DrawProps draw)
		{
			return new MathSummation(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.Clone(draw), _stop.Clone(draw), draw);
		}

		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			// Replacement reaches only start and stop. The function and the index variable are
			// copied unchanged.
			return new MathSummation(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.CloneReplace(oldValues, newValue, draw), _stop.CloneReplace(oldValues, newValue, draw), draw);
		}

		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			// The inputs are ignored: the function returns the cached Value, or NaN when start or
			// stop depends on any of the given variables.
			return input =>
			{
				if (_start.UsesVariable(variableId) || _stop.UsesVariable(variableId))
				{
					return Irrational.NaN;
				}

				return Value;
			};
		}

		public override bool UsesFunctions()
		{
			// Returning true makes Action's !UsesFunctions() checks reject a summation as a bound
			// or as the function argument.
			return true;
		}

		public override MathBoxArray Explode()
		{
			// Parts come out as function, variable, start and stop, matching what Action reads
			// from parts[0] and parts[1].
			return new MathBoxArray(this)
			{
				(_function.InternalExplode() as MathValue).Clone(),
				(_variable.InternalExplode() as MathValue).Clone(),
				_start.InternalExplode(),
				_stop.InternalExplode()
			};
		}

		public override void PrePaint(BoxGraphics g)
		{
			// Layout is redone only while Dirty. Both children are measured, the left one is
			// scaled by 2, the height comes from the larger centroid above and below, and the
			// width is both widths plus LocalPadding.
			if (!Dirty)
			{
				return;
			}

			// pre-paint the children
			_lhs.PrePaint(g); 
			_rhs.PrePaint(g);

			_lhs.TransformScale(2, 2);

			float centroidUpper = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
			float centroidLower = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
			float height = centroidUpper + centroidLower;

			float width = _lhs.Width + _rhs.Width + LocalPadding;

			LocalUpperLeft = new PointF(0, 0);
			LocalLowerRight = new PointF(width, height);

			// Dirty is cleared before the children are placed. The left box is then aligned by its
			// left centroid to the left edge and the right box by its right centroid to the right
			// edge, both on the upper centroid line.
			Dirty = false;

			//position the box LHS

			// Set its centroid to the correct percentage of the centroid
			_lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, centroidUpper));

			// position the box RHS
			_rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, centroidUpper));
		}

		public override bool UsesVariable(string id)
		{
			// The index variable counts as used only through start or stop. Other ids fall back to
			// the base check.
			if (_variable.ID == id)
			{
				return _start.UsesVariable(id) || _stop.UsesVariable(id);
			}

			return base.UsesVariable(id);
		}

		public override bool MacroMouseClick(PointF pt)
		{
			if(RHS.Bounds.Contains(pt))
			{
				if(ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Parentheses are unwrapped recursively. Inside a MathVec the click is offered to the
		/// child at index 4 and then index 6, each in its own coordinates.
		/// </summary>
		private bool ChildMacroMouseClick(MathBox box, PointF pt)
		{
			if (box is MathParen)
			{
				MathBox t = (box as MathParen)?.Child[0];

				if (t?.Bounds.Contains(pt) == true)
				{
					if(t.Bounds.Contains(pt))
					{
						if(ChildMacroMouseClick(t, t.Transform.InvertTransformPoint(pt)))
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

				t = (box as MathVec)?.Child[6];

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
