/*
 * Heads a one-argument function with a zero-valued MathConstant showing the name and a
 * superscript.
 */
using static RPNCalculator.StackBox;
using IrrationalNumber;

namespace RPNCalculator
{
	public abstract class MathFunctionSuper1P : MathFunction1P
	{
		public MathFunctionSuper1P(string name, string super, MathValue lhs, Irrational value, DrawProps draw)
			: base(new MathConstant(name, super, "", "", Irrational.Zero, draw), lhs, value, draw)
		{ }
	}
}
