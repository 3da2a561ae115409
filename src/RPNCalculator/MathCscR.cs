/*
 * Represents cosecant of an angle in radians as the reciprocal of Sin, so pi/2 gives 1/1 = 1. Its
 * stack action passes a MathDMS top item to MathCscD.Action, so that operand is handled by the
 * degree variant. Any other item is popped, parenthesized and turned into this node plus a result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathCscR : MathFunction1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathCscR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathCscR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Sin().Invert();
        }

        #endregion

        /// <summary>
        /// Declares a csc function that takes a angle in radians.
        /// </summary>
        public MathCscR(MathValue lhs, DrawProps draw) :
            base("csc", lhs, lhs.Value.Sin().Invert(), draw)
        {
        }

        public static new StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // Only Peek is used here, leaving the item on the stack for the degree action to pop.
            if (s.Peek.Equation is MathDMS)
            {
                MathCscD.Action(s);
                return;
            }

            MathValue lhs = new MathCscR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
