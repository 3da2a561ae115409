/*
 * Represents inverse secant with a radian result as acos of the operand's reciprocal; an operand
 * of 2 gives acos(0.5), which is pi/3. Unlike the degree variant, it passes only "sec" and "-1" to
 * its base.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathASecR : MathFunctionSuper1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathASecR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathASecR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Invert().Acos();
        }

        #endregion

        /// <summary>
        /// Declares an asec function that outputs radians.
        /// </summary>
        public MathASecR(MathValue lhs, DrawProps draw) :
            base("sec", "-1", lhs, lhs.Value.Invert().Acos(), draw)
        { }

        /// <summary>
        /// Checks for one operand, pops it, wraps its stripped equation in parentheses and pushes
        /// the equation together with its computed result.
        /// </summary>
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathASecR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
