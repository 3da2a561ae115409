/*
 * Wraps an integer expression in the Möbius function, labelled "μ". compute_moebiusMu supplies
 * both the value cached at construction and the result of the per-input lambda. The stack Action
 * requires an integer-valued item; it parenthesizes that item and pushes equation and result.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;

    public sealed class MathMoebiusMu : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathMoebiusMu(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathMoebiusMu(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                return compute_moebiusMu(LHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public MathMoebiusMu(MathValue lhs, DrawProps draw)
            : base("μ", lhs, compute_moebiusMu(lhs.Value), draw)
        {
        }

        public static IrrationalNumber.Irrational compute_moebiusMu(IrrationalNumber.Irrational value)
        {
            // Non-integer inputs give NaN.
            if (!(value is IrrationalInteger))
            {
                return Irrational.NaN;
            }

            // One is answered as 1 before any factoring is attempted.
            if (value == Irrational.One)
            {
                return Irrational.One;
            }

            IrrationalPrimeFactorization factors = IrrationalPrimeFactorization.Create(value as IrrationalInteger) as IrrationalPrimeFactorization;

            if (factors == null)
            {
                return Irrational.NaN;
            }

            // Only a complete factorization is used; anything less gives NaN.
            if (!factors.Complete)
            {
                return Irrational.NaN;
            }

            Irrational ret = Irrational.One;

            for (int i = 0; i < factors.Factors; ++i)
            {
                // Any exponent above 1 means a repeated prime, so the result is 0 at once. For 12
                // = 2²·3 the loop stops at the first factor.
                if (factors.Exponent(i).integer > 1)
                {
                    return Irrational.Zero;
                }

                // Each distinct prime flips the sign, so k primes give (−1)^k; 30 = 2·3·5 yields
                // −1.
                ret = -ret;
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

            MathValue lhs = new MathMoebiusMu(new MathParen(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
