/*
 * Represents inverse sine with a degree result, passing "sin", "-1" and "deg" to its base; an
 * operand of 0.5 gives 30 degrees. The value is computed once from the operand in the constructor,
 * while MultiVarFunction recomputes it through the operand's delegate on each call.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathASinD : MathFunctionSuperSub1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathASinD(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathASinD(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Asin_d();
        }

        #endregion

        /// <summary>
        /// Declares an asin function that outputs degrees.
        /// </summary>
        public MathASinD(MathValue lhs, DrawProps draw) :
            base("sin", "-1", "deg", lhs, lhs.Value.Asin_d(), draw)
        { }
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            // StripDisplay is applied to the popped equation before it becomes the parenthesized
            // operand of the new node.
            MathValue lhs = new MathASinD(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
