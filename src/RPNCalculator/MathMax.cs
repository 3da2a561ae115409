using System;
using System.Collections.Generic;

using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>The Math max function</summary>
    public sealed class MathMax : MathFunction2P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathMax(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathMax(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Both operand functions are rebuilt on every call. Both operands are evaluated on the
            // same input before Max compares them.
            return input => LHS.MultiVarFunction(variableId)(input).Max(RHS.MultiVarFunction(variableId)(input));
        }

        /// <summary>Public constructor</summary>
        public MathMax(MathValue lhs, MathValue rhs, DrawProps draw)
            : base("max", lhs, rhs, lhs.Value.Max(rhs.Value), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(2, x => !(x.Value is IrrationalComplex)))
                return;

            // The right operand is on top of the stack, so it is popped first. Swapping the two
            // pops would swap the operands in the displayed equation.
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue equation = new MathMax(s.Pop(false).Equation.StripDisplay(), rhs, StackBox.EquationDrawProps);
            // The result display reuses the value the constructor already computed with Max, so
            // nothing is evaluated twice.
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }
}
