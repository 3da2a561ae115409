using System;
using System.Collections.Generic;

using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>The Math sign function</summary>
    public sealed class MathSign : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathSign(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSign(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // This composes with the operand's compiled function, so sign is applied to the
            // operand's result for the same input array.
            return input => LHS.MultiVarFunction(variableId)(input).Sign();
        }

        /// <summary>Public constructor</summary>
        public MathSign(MathValue lhs, DrawProps draw)
            : base("sign", lhs, lhs.Value.Sign(), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            // The operand is always wrapped in brackets, so the display reads sign(…) whatever the
            // operand's priority.
            MathValue equation = new MathSign(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }
}
