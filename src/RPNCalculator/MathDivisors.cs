/*
 * Wraps an integer expression in the divisor-counting function, shown with the label "d".
 * compute_divisors does the arithmetic in two places: for the value cached by the constructor and
 * inside the lambda that MultiVarFunction builds. The static Action only accepts an integer-valued
 * top item. It parenthesizes that item and pushes the equation together with its result.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;

    public sealed class MathDivisors : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathDivisors(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathDivisors(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                return compute_divisors(LHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public MathDivisors(MathValue lhs, DrawProps draw)
            : base("d", lhs, compute_divisors(lhs.Value), draw)
        {
        }

        public static IrrationalNumber.Irrational compute_divisors(IrrationalNumber.Irrational value)
        {
            // Non-integer inputs yield NaN instead of a count.
            if (!(value is IrrationalInteger))
            {
                return Irrational.NaN;
            }

            // One has no prime factors, so it is answered directly as 1 before any factoring.
            if (value == Irrational.One)
            {
                return Irrational.One;
            }

            IrrationalPrimeFactorization factors = IrrationalPrimeFactorization.Create(value as IrrationalInteger) as IrrationalPrimeFactorization;

            if (factors == null)
            {
                return Irrational.NaN;
            }

            // A factorization that could not be built or is not complete gives NaN, so the product
            // below is only formed from a full factorization.
            if (!factors.Complete)
            {
                return Irrational.NaN;
            }

            Irrational ret = Irrational.One;

            for (int i = 0; i < factors.Factors; ++i)
            {
                // Each prime exponent e contributes e+1 choices of power. For 12 = 2²·3 the
                // product is (2+1)(1+1) = 6, matching the divisors 1, 2, 3, 4, 6 and 12.
                ret *= (factors.Exponent(i) as Irrational) + Irrational.One;
            }

            return ret;
        }

        public static StackBox.StackAction Action = stack =>
        {
            if (!stack.EnsureParameters(delegate (MathValue x)
            {
                return x.Value is IrrationalInteger;
            }))
            {
                return;
            }

            // The popped equation is parenthesized before the label is applied, and the result
            // item carries the value the constructor computed.
            MathValue lhs = new MathDivisors(new MathParen(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
