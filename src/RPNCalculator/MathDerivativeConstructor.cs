using IrrationalNumber;

namespace RPNCalculator
{
	public sealed partial class MathDerivative : MathDouble
	{
		/// <summary>derivative(function, variable, initial): the slope of function at initial.</summary>
		public MathDerivative(MathValue function, MathVariable variable, MathValue initial, DrawProps draw)
			: base(new MathStringAtom("derivative", draw), new MathParen(new MathVec(new MathBox[] { function, variable, initial }, Irrational.Zero, draw), draw), compute_derivative(function.SingleVarFunction(variable.ID), initial.Value), draw)
		{
			// The value is computed once in the base call, from initial's value at construction
			// time.
			_function = function;
			_variable = variable;
			_initial = initial;
		}

		/// <summary>derivative(function, variable, initial, h): the slope of function at initial with step h.</summary>
		public MathDerivative(MathValue function, MathVariable variable, MathValue initial, MathValue h, DrawProps draw)
			: base(new MathStringAtom("derivative", draw), new MathParen(new MathVec(new MathBox[] { function, variable, initial, h }, Irrational.Zero, draw), draw), compute_derivative(function.SingleVarFunction(variable.ID), initial.Value, 0, h.Value.approximate), draw)
		{
			// With iDelta 0, delta returns its input unchanged, so the step is |h| itself. For x0
			// = 1 and h = 0.01 the central samples run from 0.98 to 1.02.
			_function = function;
			_variable = variable;
			_initial = initial;
			_h = h;
		}
	}
}
