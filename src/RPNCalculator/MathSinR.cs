/*
 * Represents sine of an angle in radians, passing only "sin" to its base, with value Sin of the
 * operand's value, so pi/2 gives 1. A MathDMS top item is sent to MathSinD.Action instead, so it
 * is evaluated as degrees. Other items are popped, parenthesized and replaced by this node and its
 * result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathSinR : MathFunction1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathSinR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSinR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Sin();
        }

        #endregion

        /// <summary>
        /// Declares a sin function that takes a angle in radians.
        /// </summary>
        public MathSinR(MathValue lhs, DrawProps draw) :
            base("sin", lhs, lhs.Value.Sin(), draw)
        {
        }

        public static new StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // Checked with Peek before any Pop, so the hand-off leaves the operand in place for
            // the degree action.
            if (s.Peek.Equation is MathDMS)
            {
                MathSinD.Action(s);
                return;
            }

            MathValue lhs = new MathSinR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
