/*
 * Represents secant of an angle in radians as the reciprocal of Cos, so an operand of 0 gives 1/1
 * = 1. The stack action defers to MathSecD.Action when the top equation is a MathDMS. Otherwise it
 * pops, parenthesizes and pushes this node with its result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathSecR : MathFunction1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathSecR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSecR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Cos().Invert();
        }

        #endregion

        /// <summary>
        /// Declares a sec function that takes a angle in radians.
        /// </summary>
        public MathSecR(MathValue lhs, DrawProps draw) :
            base("sec", lhs, lhs.Value.Cos().Invert(), draw)
        {
        }

        public static new StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // The test uses Peek, so nothing is consumed before the hand-off; the degree action
            // then runs its own EnsureParameters and Pop.
            if (s.Peek.Equation is MathDMS)
            {
                MathSecD.Action(s);
                return;
            }

            MathValue lhs = new MathSecR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            // The result item is made from the node's stored value.
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
