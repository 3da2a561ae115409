/*
 * Represents tangent of an angle in degrees with Tan_d, so 45 gives 1. The constructor passes an
 * empty label instead of "deg" when the operand is a parenthesis around a MathDegreesSymbol or
 * MathDMS. The stack action produces that shape for atoms by marking them with
 * MathDegreesSymbol.Create before wrapping.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathTanD : MathFunctionSub1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathTanD(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathTanD(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Re-evaluation also uses Tan_d, so the operand's result is read as degrees; what
            // happens at 90 is decided by Tan_d.
            return input => LHS.MultiVarFunction(variableId)(input).Tan_d();
        }

        #endregion

        /// <summary>
        /// Declares a tan function that takes an angle in degrees.
        /// </summary>
        public MathTanD(MathValue lhs, DrawProps draw) :
            base("tan", (lhs is MathParen && (lhs.Child[0] is MathDegreesSymbol || lhs.Child[0] is MathDMS)) ? "" : "deg", lhs, lhs.Value.Tan_d(), draw)
        {
        }
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathTanD(new MathParen(MathDegreesSymbol.Create(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
