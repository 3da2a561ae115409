/*
 * Wraps an expression in the base-ten logarithm, labelled "log". The value is computed at
 * construction and again through a lambda in MultiVarFunction. The stack Action accepts any single
 * item and parenthesizes it before wrapping.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;

    public sealed class MathLog : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathLog(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathLog(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                // Log10 is applied directly to the inner result with no domain check here; an
                // argument of 1000 gives 3.
                return LHS.MultiVarFunction(variableId)(input).Log10();
            };

            return ret;
        }

        public MathLog(MathValue lhs, DrawProps draw)
            : base("log", lhs, lhs.Value.Log10(), draw)
        {
        }

        public static StackBox.StackAction Action = stack =>
        {
            if (!stack.EnsureParameters(1))
            {
                return;
            }

            // Parentheses keep the popped argument grouped under the label.
            MathValue lhs = new MathLog(new MathParen(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
