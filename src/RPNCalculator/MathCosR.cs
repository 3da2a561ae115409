/*
 * Represents cosine of an angle in radians, passing only "cos" to its base and taking its value
 * from Cos of the operand's value, so 0 gives 1. Its stack action hands a MathDMS entry to
 * MathCosD.Action instead, so such an entry is evaluated by the degree variant.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathCosR : MathFunction1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathCosR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathCosR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Cos();
        }

        #endregion

        /// <summary>
        /// Declares a cos function that takes a angle in radians.
        /// </summary>
        public MathCosR(MathValue lhs, DrawProps draw) :
            base("cos", lhs, lhs.Value.Cos(), draw)
        {
        }

        public static new StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // Peek checks the top item before anything is popped, so the degree action receives
            // the stack untouched and does its own parameter check and pop.
            if (s.Peek.Equation is MathDMS)
            {
                MathCosD.Action(s);
                return;
            }

            MathValue lhs = new MathCosR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
