using System;
using System.Collections.Generic;

using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>The Math iPart function</summary>
    public sealed class MathIPart : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathIPart(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathIPart(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // When Truncate drops the fraction and keeps the sign, iPart(-2.7) is -2, not -3.
            return input => LHS.MultiVarFunction(variableId)(input).Truncate();
        }

        /// <summary>Public constructor</summary>
        public MathIPart(MathValue lhs, DrawProps draw)
            : base("iPart", lhs, lhs.Value.Truncate(), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            // The argument is always parenthesized, whatever its priority, giving "iPart(x)".
            MathValue equation = new MathIPart(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }

    /// <summary>The Math fPart function</summary>
    public sealed class MathFPart : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathFPart(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathFPart(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The argument's function is evaluated twice for each input: once for x and once for
            // its truncation.
            return input => LHS.MultiVarFunction(variableId)(input) - LHS.MultiVarFunction(variableId)(input).Truncate();
        }

        /// <summary>Public constructor</summary>
        public MathFPart(MathValue lhs, DrawProps draw)
            : base("fPart", lhs, lhs.Value - lhs.Value.Truncate(), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            // As with iPart, the argument is always wrapped in parentheses.
            MathValue equation = new MathFPart(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }
}
