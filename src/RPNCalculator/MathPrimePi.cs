/*
 * Wraps a real expression in the prime-counting function, labelled "π". compute_primePi counts the
 * entries of Irrational.primes that are not above the argument. It supplies both the value cached
 * at construction and the result of the lambda. The Action rejects complex items and parenthesizes
 * the argument.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class MathPrimePi : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathPrimePi(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathPrimePi(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                return compute_primePi(LHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public MathPrimePi(MathValue lhs, DrawProps draw)
            : base("π", lhs, compute_primePi(lhs.Value), draw)
        {
        }

        public static IrrationalNumber.Irrational compute_primePi(IrrationalNumber.Irrational value)
        {
            // Complex and NaN inputs give NaN.
            if (value is IrrationalComplex)
            {
                return Irrational.NaN;
            }

            if (value.IsNaN())
            {
                return Irrational.NaN;
            }

            // The count uses the approximate double, so non-integer arguments work; 10.5 counts
            // the same entries as 10.
            double limit = value.approximate;

            // Below 2 the count is 0 without scanning the table.
            if (limit < 2)
            {
                return Irrational.Zero;
            }

            // Above this bound NaN is returned rather than a count.
            if (limit > 65521)
            {
                return Irrational.NaN;
            }

            // Every table entry is compared, so the cost grows with the table's length.
            return IrrationalInteger.Create(Irrational.primes.Count(x => x <= limit));
        }

        public static StackBox.StackAction Action = stack =>
        {
            if (!stack.EnsureParameters(delegate (MathValue x)
            {
                return !(x.Value is IrrationalComplex);
            }))
            {
                return;
            }

            // Parentheses keep the popped argument grouped under the label.
            MathValue lhs = new MathPrimePi(new MathParen(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
