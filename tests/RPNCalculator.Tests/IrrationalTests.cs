/*
 * Checks the Irrational types directly: which type each result takes, when it stays exact and when
 * it falls back to IrrationalApproximate. It also checks NaN and infinities, exact comparisons,
 * complex results that return to reals, powers and logs, and n-th roots with negative degrees or
 * powers.
 */
using IrrationalNumber;
using Xunit;

namespace RPNCalculator.Tests
{
    public class IrrationalTests
    {
        static Irrational Int(long value) => IrrationalInteger.Create(value);
        static Irrational Frac(long numerator, long denominator) => IrrationalRational.Create(numerator, denominator);
        static readonly Irrational Pi = IrrationalPI.Create(1, 1), I = IrrationalComplex.Create(Irrational.Zero, Int(1));

        [Fact]
        public void MultiplesOfPiStayExact()
        {
            Assert.IsType<IrrationalPI>(Pi + Pi);
            Assert.True(Pi + Pi == IrrationalPI.Create(2, 1));
            Assert.Equal("2π/3", (Pi * Frac(2, 3)).ToString());
            Assert.IsType<IrrationalInteger>(Pi / Pi);
            // π·π has no exact form among these types, so it is approximate.
            Assert.IsType<IrrationalApproximate>(Pi * Pi);
        }

        [Fact]
        public void OverflowFallsBackToApproximate()
        {
            // long.MaxValue + 1 overflows a long, so the sum becomes the double 2^63.
            var sum = Int(long.MaxValue) + Int(1);
            Assert.IsType<IrrationalApproximate>(sum);
            Assert.Equal(9.223372036854775808e18, sum.approximate);
            // Negating long.MinValue has no long result either.
            Assert.IsType<IrrationalApproximate>(-Int(long.MinValue));
            Assert.IsType<IrrationalInteger>(Int(2).Pow(Int(62)));
            // 2^62 still fits in a long, but 2^64 does not.
            Assert.IsType<IrrationalApproximate>(Int(2).Pow(Int(64)));
            // The common denominator of these two fractions overflows a long.
            Assert.IsType<IrrationalApproximate>(Frac(1, long.MaxValue) + Frac(1, long.MaxValue - 1));
        }

        [Fact]
        public void NaNAndInfinities()
        {
            Irrational nan = Int(0) / Int(0), infinity = Int(1) / Int(0);
            // NaN is unequal even to itself and is neither less nor greater than any value.
            Assert.False(nan == nan);
            Assert.False(nan < Int(1) || nan > Int(1));
            Assert.True((Int(-1) / Int(0)).IsNegativeInfinity());
            Assert.True((infinity - infinity).IsNaN());
            Assert.True((Int(1) / infinity).IsZero());
        }

        [Fact]
        public void ComparisonsAreExact()
        {
            Assert.True(Frac(1, 3) < Frac(1, 2));
            Assert.True(Int(2).Sqrt() < Frac(3, 2) && Pi > Int(3));
            // 1/2 and 2/4 compare as equal.
            Assert.True(Frac(1, 2) <= Frac(2, 4));
            Assert.False(Frac(1, 2) < Frac(2, 4));
            Assert.IsType<IrrationalSqrt>(Int(2).Sqrt().Min(Frac(3, 2)));
            Assert.True(Pi.Max(Frac(22, 7)) == Frac(22, 7));
        }

        [Fact]
        public void ComplexArithmeticReturnsToReals()
        {
            Assert.IsType<IrrationalInteger>(I * I);
            Assert.True(I * I == Int(-1));
            Assert.True(I.Invert() == -I);
        }

        [Fact]
        public void PowersAndLogsStayExact()
        {
            Assert.True(Int(8).Pow(Frac(2, 3)) == Int(4));
            // 16^(1/3) = 2·∛2 stays a cube root.
            Assert.IsType<IrrationalCubeRoot>(Int(16).Pow(Frac(1, 3)));
            // log base 4 of 8 is 3/2, because 4^(3/2) = 8.
            Assert.True(Int(8).Log(Int(4)) == Frac(3, 2));
            Assert.True(Frac(1, 8).Log(Int(2)) == Int(-3));
            Assert.IsType<IrrationalInteger>(Int(5).Log().Exp());
            // ln 2 + ln 3 stays a logarithm and equals ln 6.
            Assert.IsType<IrrationalLn>(Int(2).Log() + Int(3).Log());
            Assert.True(Int(2).Log() + Int(3).Log() == Int(6).Log());
        }

        [Fact]
        public void RootsKeepTheirCoefficientUnderNegativeDegreesAndPowers()
        {
            // The expected values read Create(2, 3, −4, 5) as 2/3 times the −4th root of 5, that
            // is 2/3 · 5^(−0.25); a fifth argument of 3 raises only the root, giving 5^(−0.75).
            Assert.Equal(2.0 / 3 * Math.Pow(5, -0.25), IrrationalNRoot.Create(2, 3, -4, 5).approximate, 12);
            Assert.Equal(2.0 / 3 * Math.Pow(5, -0.75), IrrationalNRoot.Create(2, 3, -4, 5, 3).approximate, 12);
            Assert.Equal(2.0 / 3 * Math.Pow(5, -0.75), IrrationalNRoot.Create(2, 3, 4, 5, -3).approximate, 12);
            const long p = 65539;   // a prime above the sieve: (2p³)^(2/3) = p²·∛4
            // The value is large, so its ratio to p²·∛4 is compared with 1.
            Assert.Equal(1, IrrationalNRoot.Create(1, 1, 3, p * p * p * 2, 2).approximate / (p * p * Math.Cbrt(4)), 12);
        }
    }
}
