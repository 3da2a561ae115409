/*
 * Builds an if(condition, a, b) box whose value is chosen once, at construction: b's value when
 * the condition's value passes IsZero(), otherwise a's, so a condition of 0 gives b.
 */
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed partial class MathIf : MathDouble
    {
        /// <summary>if(condition, trueValue, falseValue): trueValue when condition is non-zero, else falseValue.</summary>
        public MathIf(MathValue condition, MathValue trueValue, MathValue falseValue, DrawProps draw)
            : base(new MathStringAtom("if", draw), new MathParen(new MathVec(new MathBox[] { condition, trueValue, falseValue }, Irrational.Zero, draw), draw),
                  condition.Value.IsZero() ? falseValue.Value : trueValue.Value, draw)
        {
            _condition = condition;
            _trueValue = trueValue;
            _falseValue = falseValue;
        }
    }
}
