/*
 * Represents inverse hyperbolic cosine as an expression-tree node labelled "cosh" and "-1", whose
 * value comes from Acosh on the operand's value at construction.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathACosh : MathFunctionSuper1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathACosh(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathACosh(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The returned delegate evaluates the operand's own function on the input, then
            // applies Acosh, so nested expressions compose from the inside out.
            return input => LHS.MultiVarFunction(variableId)(input).Acosh();
        }

        #endregion

        /// <summary>
        /// Declares an acosh function.
        /// </summary>
        public MathACosh(MathValue lhs, DrawProps draw) :
            base("cosh", "-1", lhs, lhs.Value.Acosh(), draw)
        { }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // The new node and the result item use the same value, computed once in the MathACosh
            // constructor.
            MathValue lhs = new MathACosh(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
