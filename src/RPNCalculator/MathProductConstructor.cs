/*
 * Builds a Π box whose value compute_product finds over the integer range only when both the start
 * and stop values are integers; any non-integer bound gives NaN and computes no product.
 */
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed partial class MathProduct : MathFunction1P
    {
        /// <summary>Π(function, variable, start, stop): the product of function for variable = start..stop.</summary>
        public MathProduct(MathValue function, MathVariable variable, MathValue start, MathValue stop, DrawProps draw)
            : base("Π", new MathParen(new MathVec(new MathBox[] { function, variable, start, stop }, Irrational.Zero, draw), draw),
                start.Value is IIrrationalInteger a && stop.Value is IIrrationalInteger b ? compute_product(function.SingleVarFunction(variable.ID), a.integer, b.integer) : Irrational.NaN, draw)
        {
            _function = function;
            _variable = variable;
            _start = start;
            _stop = stop;
        }
    }
}
