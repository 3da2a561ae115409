/*
 * Represents cosecant of an angle in degrees as the reciprocal of Sin_d, so 30 gives 1/0.5 = 2; a
 * zero sine is left to Invert. The "deg" label passed to the base is dropped when the operand is a
 * parenthesis around a MathDegreesSymbol or MathDMS. The stack action produces that shape for
 * atoms through MathDegreesSymbol.Create.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathCscD : MathFunctionSub1P
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathCscD(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathCscD(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Takes the sine first, then the reciprocal, matching the constructor so stored and
            // re-evaluated values agree.
            return input => LHS.MultiVarFunction(variableId)(input).Sin_d().Invert();
        }

        #endregion

        /// <summary>
        /// Declares a csc function that takes a angle in degrees.
        /// </summary>
        public MathCscD(MathValue lhs, DrawProps draw)  :
            base("csc", (lhs is MathParen && (lhs.Child[0] is MathDegreesSymbol || lhs.Child[0] is MathDMS)) ? "" : "deg", lhs, lhs.Value.Sin_d().Invert(), draw) 
        {
        }
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue lhs = new MathCscD(new MathParen(MathDegreesSymbol.Create(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(lhs, rhs));
        };
    }
}
