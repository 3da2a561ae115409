/*
 * Builds a Σ box whose value compute_sum finds for start..stop only when both bound values are
 * integers; otherwise the value is NaN and no sum is computed.
 */
using IrrationalNumber;

namespace RPNCalculator
{
	public sealed partial class MathSummation : MathFunction1P
	{
		/// <summary>Σ(function, variable, start, stop): the sum of function for variable = start..stop.</summary>
		public MathSummation(MathValue function, MathVariable variable, MathValue start, MathValue stop, DrawProps draw)
			: base("Σ", new MathParen(new MathVec(new MathBox[] { function, variable, start, stop }, Irrational.Zero, draw), draw),
				start.Value is IIrrationalInteger a && stop.Value is IIrrationalInteger b ? compute_sum(function.SingleVarFunction(variable.ID), a.integer, b.integer) : Irrational.NaN, draw)
		{
			_function = function;
			_variable = variable;
			_start = start;
			_stop = stop;
		}
	}
}
