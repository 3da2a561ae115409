/*
 * Heads a one-argument function with a zero-valued MathConstant showing the name with both
 * superscript and subscript.
 */
using IrrationalNumber;

namespace RPNCalculator
{
    public abstract class MathFunctionSuperSub1P : MathFunction1P
    {
        public MathFunctionSuperSub1P(string name, string super, string sub, MathValue lhs, Irrational value, DrawProps draw)
            : base(new MathConstant(name, super, sub, "", Irrational.Zero, draw), lhs, value, draw)
        { }
    }
}
