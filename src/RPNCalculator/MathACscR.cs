/*
 * Represents inverse cosecant with a radian result, computed as the inverse sine of the operand's
 * reciprocal; an operand of 2 gives asin(0.5), that is pi/6. The stack action builds this node
 * over the parenthesized, stripped top equation and pushes it with a result item.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathACscR : MathFunctionSuper1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathACscR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathACscR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Invert runs before Asin, matching the constructor, so the delegate and the stored
            // value follow the same formula.
            return input => LHS.MultiVarFunction(variableId)(input).Invert().Asin();
        }

        #endregion

        /// <summary>
        /// Declares an acsc function that outputs radians.
        /// </summary>
        public MathACscR(MathValue lhs, DrawProps draw) :
            base("csc", "-1", lhs, lhs.Value.Invert().Asin(), draw)
        { }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathACscR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
