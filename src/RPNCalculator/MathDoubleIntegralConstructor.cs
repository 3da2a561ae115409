/*
 * Builds ∫∫ with a nested argument list: the inner (function, x, x0, x1) group, then the outer
 * variable and its bounds. The first constructor turns the function into a two-variable function
 * of (inner, outer), and turns each inner bound into a function of the outer variable, so the
 * inner limits can vary with y. The outer bounds are fixed values. The second constructor takes a
 * ready value and stores every part.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    public sealed partial class MathDoubleIntegral : MathFunction1P
    {
        /// <summary>∫∫((function, x, x0, x1), y, y0, y1): the inner bounds may depend on the outer variable y.</summary>
        public MathDoubleIntegral(MathValue function, MathVariable innerVariable, MathValue innerStart, MathValue innerStop,
                                  MathVariable outerVariable, MathValue outerStart, MathValue outerStop, DrawProps draw)
            : this(function, innerVariable, innerStart, innerStop, outerVariable, outerStart, outerStop,
                   compute_integral(function.MultiVarFunction(new string[] { innerVariable.ID, outerVariable.ID }),
                                    innerStart.SingleVarFunction(outerVariable.ID), innerStop.SingleVarFunction(outerVariable.ID), outerStart.Value, outerStop.Value), draw)
        {
        }

        /// <summary>
        /// The value is taken as given and nothing is computed here; the inner group gets its own
        /// parentheses inside the outer argument list.
        /// </summary>
        public MathDoubleIntegral(MathValue function, MathVariable innerVariable, MathValue innerStart, MathValue innerStop,
                                  MathVariable outerVariable, MathValue outerStart, MathValue outerStop, Irrational value, DrawProps draw)
            : base("∫∫", new MathParen(new MathVec(new MathBox[] {
                       new MathParen(new MathVec(new MathBox[] { function, innerVariable, innerStart, innerStop }, Irrational.Zero, draw), draw),
                       outerVariable, outerStart, outerStop }, Irrational.Zero, draw), draw), value, draw)
        {
            _function = function;
            _innerVariable = innerVariable;
            _innerStart = innerStart;
            _innerStop = innerStop;
            _outerVariable = outerVariable;
            _outerStart = outerStart;
            _outerStop = outerStop;
        }
    }
}
