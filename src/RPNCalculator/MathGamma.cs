/*
 * Wraps an expression in a gamma-function node labelled Γ. Its value comes from Irrational.Gamma,
 * computed once at construction and again on each call of the evaluation delegate. The Action
 * accepts any single stack item.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathGamma : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw) { return new MathGamma(LHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathGamma(LHS.CloneReplace(oldValues, newValue, draw), draw); }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input)
            {
                var n1 = LHS.MultiVarFunction(variableId)(input);
                return n1.Gamma();
            };
        }

        public MathGamma(MathValue lhs, DrawProps draw) : base("Γ", lhs, lhs.Value.Gamma(), draw) { }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(1)) { return; }

            // The operand is always wrapped in parentheses, whatever its priority, so Γ is
            // followed by a bracketed expression.
            MathValue newEquation = new MathGamma(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(newEquation, newResults));
        };
    }
}
