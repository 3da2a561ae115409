/*
 * Represents inverse hyperbolic sine as an expression-tree node labelled "sinh" and "-1", with its
 * value taken from Asinh of the operand's value at construction.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathASinh : MathFunctionSuper1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathASinh(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // Substitution happens inside the operand; wrapping it in a new MathASinh recomputes
            // the value from the substituted operand.
            return new MathASinh(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Asinh();
        }

        #endregion

        /// <summary>
        /// Declares an asinh function.
        /// </summary>
        public MathASinh(MathValue lhs, DrawProps draw) :
            base("sinh", "-1", lhs, lhs.Value.Asinh(), draw)
        { }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // Wraps the stripped, popped equation in MathParen before building the node.
            MathValue lhs = new MathASinh(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
