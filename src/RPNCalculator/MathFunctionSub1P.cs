/*
 * Heads a one-argument function with a zero-valued MathConstant showing the name and a subscript.
 */
using IrrationalNumber;

namespace RPNCalculator
{
    public abstract class MathFunctionSub1P : MathFunction1P
    {
        public MathFunctionSub1P(string name, string sub, MathValue lhs, Irrational value, DrawProps draw)
            : base(new MathConstant(name, "", sub, "", Irrational.Zero, draw), lhs, value, draw)
        { }
    }
}
