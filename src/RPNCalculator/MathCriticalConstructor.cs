/*
 * Builds a critical(function, variable, initial) box. compute_critical computes its value once,
 * from the function of that variable and starting at initial's value, and the three parts are
 * stored in fields.
 */
using IrrationalNumber;

namespace RPNCalculator
{
	public sealed partial class MathCritical : MathFunction1P
	{
		/// <summary>critical(function, variable, initial): the critical point of function near initial.</summary>
		public MathCritical(MathValue function, MathVariable variable, MathValue initial, DrawProps draw)
			: base("critical", new MathParen(new MathVec(new MathBox[] { function, variable, initial }, Irrational.Zero, draw), draw), compute_critical(function.SingleVarFunction(variable.ID), initial.Value), draw)
		{
			_function = function;
			_variable = variable;
			_initial = initial;
		}
	}
}
