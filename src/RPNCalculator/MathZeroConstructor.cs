/*
 * Builds a node shown as zero(function, variable, initial) whose value is computed once, at
 * construction, by compute_zero from function as a one-variable function of variable and from
 * initial's value.
 */
using IrrationalNumber;

namespace RPNCalculator {
    public sealed partial class MathZero : MathFunction1P {
        /// <summary>zero(function, variable, initial): the root of function near initial.</summary>
        public MathZero(MathValue function, MathVariable variable, MathValue initial, DrawProps draw) : base("zero", new MathParen(new MathVec(new MathBox[] { function, variable, initial }, Irrational.Zero, draw), draw), compute_zero(function.SingleVarFunction(variable.ID), initial.Value), draw) {
            _function = function;
            _variable = variable;
            _initial = initial;
        }
    }
}
