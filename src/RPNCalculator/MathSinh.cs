/*
 * Represents hyperbolic sine as an expression-tree node labelled "sinh", whose value is Sinh of
 * the operand's value, so 0 gives 0. Clone and CloneReplace rebuild the node around the copied or
 * substituted operand, recomputing the value. The stack action turns the top item into this node
 * plus a result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathSinh : MathFunction1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathSinh(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSinh(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Applies Sinh after the operand's own delegate evaluates the input.
            return input => LHS.MultiVarFunction(variableId)(input).Sinh();
        }

        #endregion

        /// <summary>
        /// Declares a sinh function.
        /// </summary>
        public MathSinh(MathValue lhs, DrawProps draw) :
            base("sinh", lhs, lhs.Value.Sinh(), draw)
        {
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathSinh(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
