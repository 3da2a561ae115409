/*
 * Wraps an integer expression in Euler's totient function, labelled "ɸ". compute_eulerPhi supplies
 * both the value cached at construction and the result of the lambda built by MultiVarFunction.
 * The static Action only takes an integer-valued item; it parenthesizes that item and pushes the
 * equation with its result.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;

    public sealed class MathEulerPhi : MathFunction1P
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathEulerPhi(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathEulerPhi(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                return compute_eulerPhi(LHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public MathEulerPhi(MathValue lhs, DrawProps draw)
            : base("ɸ", lhs, compute_eulerPhi(lhs.Value), draw)
        {
        }

        public static IrrationalNumber.Irrational compute_eulerPhi(IrrationalNumber.Irrational value)
        {
            // Non-integer inputs give NaN.
            if (!(value is IrrationalInteger))
            {
                return Irrational.NaN;
            }

            // One has no prime factors and maps directly to 1.
            if (value == Irrational.One)
            {
                return Irrational.One;
            }

            IrrationalPrimeFactorization factors = IrrationalPrimeFactorization.Create(value as IrrationalInteger) as IrrationalPrimeFactorization;

            if (factors == null)
            {
                return Irrational.NaN;
            }

            // Without a complete factorization NaN is returned, never a partial product.
            if (!factors.Complete)
            {
                return Irrational.NaN;
            }

            // The product starts from the number itself and is reduced once per distinct prime.
            Irrational ret = value;

            for (int i = 0; i < factors.Factors; ++i)
            {
                // Multiplies by (1 − 1/p) for each prime p, using only the bases and never the
                // exponents. For 12 = 2²·3 this gives 12·(1/2)·(2/3) = 4.
                ret *= Irrational.One - (factors.Base(i) as Irrational).Invert();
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

            MathValue lhs = new MathEulerPhi(new MathParen(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
