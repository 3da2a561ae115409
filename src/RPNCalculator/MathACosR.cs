/*
 * Represents inverse cosine with a radian result as an expression-tree node. It passes "cos" and
 * "-1" to its base with no degree label, and its value is fixed in the constructor from the
 * operand's value. The stack action pops the top item, wraps its stripped equation in parentheses,
 * and pushes an item pairing this node with a result built from its value.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathACosR : MathFunctionSuper1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathACosR(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathACosR(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Acos();
        }

        #endregion

        /// <summary>
        /// Declares an acos function that outputs radians.
        /// </summary>
        public MathACosR(MathValue lhs, DrawProps draw) :
            base("cos", "-1", lhs, lhs.Value.Acos(), draw)
        { }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            // This delegate pops nothing when EnsureParameters reports too few items.
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathACosR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
