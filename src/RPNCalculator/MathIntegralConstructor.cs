/*
 * Builds a ∫(function, variable, start, stop) box. The first constructor computes the definite
 * integral of the function of that variable between the start and stop values. It hands the result
 * to the second constructor, which accepts any value, shows the four arguments in parentheses and
 * stores the parts.
 */
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed partial class MathIntegral : MathFunction1P
    {
        /// <summary>∫(function, variable, start, stop): the definite integral of function from start to stop.</summary>
        public MathIntegral(MathValue function, MathVariable variable, MathValue start, MathValue stop, DrawProps draw)
            : this(function, variable, start, stop, compute_integral(function.SingleVarFunction(variable.ID), start.Value, stop.Value), draw)
        {
        }

        public MathIntegral(MathValue function, MathVariable variable, MathValue start, MathValue stop, Irrational value, DrawProps draw)
            : base("∫", new MathParen(new MathVec(new MathBox[] { function, variable, start, stop }, Irrational.Zero, draw), draw), value, draw)
        {
            _function = function;
            _variable = variable;
            _start = start;
            _stop = stop;
        }
    }
}
