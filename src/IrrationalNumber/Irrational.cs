/*
 * Supplies the fallback for every operation on the calculator's numbers. Each fallback works from
 * the double approximate, and subclasses override where they can keep an exact form. Results are
 * built through subclass Create factories (integer, rational, multiple of π, nested square-root
 * forms, approximate). An exact input can therefore still give an exact result where an identity
 * or table applies: small integer powers, logs of rationals, trigonometry at multiples of π/360,
 * and inverse trigonometry whose answer is checked by the forward function. Complex operands are
 * handed to IrrationalComplex. Equality and the comparison operators go through Subtract and
 * IsZero, so subclasses decide exactness.
 */
using System;
using System.Collections.Generic;
using NComplex = System.Numerics.Complex;

namespace IrrationalNumber {
	///<summary>Base of all numbers: the general case of every operation, which the exact subclasses override where they can do better.</summary>
	[Serializable] public abstract class Irrational: IIrrational {
		/// <summary>
		/// All primes below 65536 in ascending order; primemax is the largest, and primemax2 is its
		/// square, which fits in a long.
		/// </summary>
		public static readonly long[] primes = Sieve(65536);
		public static readonly long primemax = primes[primes.Length - 1];
		public static readonly long primemax2 = primemax * primemax;
		public static readonly Irrational Zero = IrrationalInteger.Create(0);
		public static readonly Irrational One = IrrationalInteger.Create(1);
		public static readonly Irrational NegativeOne = IrrationalInteger.Create(-1);
		/// <summary>
		/// Non-finite values can only be approximate, since only a double holds them.
		/// </summary>
		public static readonly Irrational NaN = IrrationalApproximate.Create(double.NaN);
		public static readonly Irrational PositiveInfinity = IrrationalApproximate.Create(double.PositiveInfinity);
		public static readonly Irrational NegativeInfinity = IrrationalApproximate.Create(double.NegativeInfinity);
		public static readonly Irrational E = IrrationalExp.Create(1, 1, 1, 1);
		public static readonly Irrational True = IrrationalBool.Create(true);
		public static readonly Irrational False = IrrationalBool.Create(false);

		public abstract double approximate { get; }
		public virtual Irrational real { get { return this; } }
		public virtual Irrational imaginary { get { return Zero; } }

		#region arithmetic
		public virtual Irrational Abs() {
			return approximate < 0 ? Negate() : this;
		}
		public virtual Irrational Add(Irrational value) {
			// With a complex operand the work is handed to it, with the operands swapped, since
			// addition commutes.
			if (value is IrrationalComplex) return value.Add(this);
			return IrrationalApproximate.Create(approximate + value.approximate);
		}
		public virtual Irrational Ceiling() {
			return Integral(Math.Ceiling(approximate));
		}
		public virtual Irrational Conjugate() {
			return this;
		}
		public virtual Irrational Divide(Irrational value) {
			// Division is multiplication by the reciprocal, so a subclass with exact Invert and
			// Multiply divides exactly.
			return Multiply(value.Invert());
		}
		public virtual Irrational Floor() {
			return Integral(Math.Floor(approximate));
		}
		public virtual Irrational Invert() {
			return IrrationalApproximate.Create(1 / approximate);
		}
		public virtual Irrational Magnitude() {
			return Abs();
		}
		public virtual Irrational Max(Irrational value) {
			// On a tie, > is false, so this is returned.
			return value > this ? value : this;
		}
		public virtual Irrational Min(Irrational value) {
			return value < this ? value : this;
		}
		public virtual Irrational Multiply(Irrational value) {
			if (value is IrrationalComplex) return value.Multiply(this);
			return IrrationalApproximate.Create(approximate * value.approximate);
		}
		public virtual Irrational Negate() {
			return Multiply(NegativeOne);
		}
		public virtual Irrational Phase() {
			return approximate < 0 ? IrrationalPI.Create(1, 1) : Zero;
		}
		public virtual Irrational Pow(Irrational value) {
			if (IsNaN() || value.IsNaN()) return NaN;
			// NaN is tested first, so NaN^0 stays NaN; otherwise any value to the power zero,
			// including 0^0, is One.
			if (value.IsZero(false, true, false)) return One;
			if (value is IrrationalComplex) {
				ComplexNumber.Complex complex = ComplexNumber.Complex.Pow(new ComplexNumber.Complex(this, Zero), new ComplexNumber.Complex(value.real, value.imaginary));
				return IrrationalComplex.Create(complex.Real, complex.Imaginary);
			}
			// Small integer powers use repeated multiplication, so exact values stay exact: x^-3
			// is (1/x)·(1/x)·(1/x); |n| ≤ 32 bounds the number of multiplications.
			if (value is IIrrationalInteger n && Math.Abs(n.integer) <= 32) {
				Irrational x = n.integer < 0 ? Invert() : this, result = x;
				for (long i = Math.Abs(n.integer); i > 1; i--) result = result.Multiply(x);
				return result;
			}
			double b = value.approximate;
			if (approximate < 0) { // (-a)^b = a^b * e^(iπb)
				Irrational magnitude = Negate().Pow(value);
				// An integer exponent keeps a negative base real: (-2)^3 = -(2^3) = -8.
				if (b == Math.Floor(b)) return b % 2 == 0 ? magnitude : magnitude.Negate();
				// The phase πb stays exact when b is rational or a multiple of 1/720, so Cos and
				// Sin can use their tables. For (-4)^(1/2) the phase is π/2 and the result is 2·0
				// + 2·1 i.
				Irrational phase = value is IIrrationalRational r ? IrrationalPI.Create(r.numerator, r.denominator)
					: Math.Round(b * 720) == b * 720 ? IrrationalPI.Create((long) (b * 720), 720) : IrrationalApproximate.Create(Math.PI * b);
				return IrrationalComplex.Create(magnitude * phase.Cos(), magnitude * phase.Sin());
			}
			return IrrationalApproximate.Create(Math.Pow(approximate, b));
		}
		///<summary>The last continued-fraction convergent of this value whose denominator is at most bound.</summary>
		public virtual Irrational Rationalize(Irrational bound) {
			// f holds the remainder being expanded; max is the absolute bound.
			double x = approximate, f = x, max = Math.Abs(bound.approximate);
			if (!IsFinite() || double.IsNaN(max)) return NaN;
			// Seeds of the convergent recurrence: h = a·h1 + h0 and k = a·k1 + k0, starting from
			// 0/1 and 1/0.
			long h0 = 0, h1 = 1, k0 = 1, k1 = 0;
			try {
				while (true) { // continued fraction convergents while the denominator stays within the bound
					double a = Math.Floor(f);
					long h = checked((long) a * h1 + h0), k = checked((long) a * k1 + k0);
					// k1 is 0 only on the first pass, so at least one convergent is always taken.
					// For 0.5: a=0 gives 0/1, then a=2 gives 1/2 and the loop stops because f
					// equals a. With bound 1, k=2 exceeds it and 0/1 is returned.
					if (k1 != 0 && k > max) break;
					h0 = h1; h1 = h; k0 = k1; k1 = k;
					if (f == a || (double) h / k == x) break;
					f = 1 / (f - a);
				}
			} catch (OverflowException) {
				// If the overflow comes before any convergent exists, the value is returned
				// unchanged; otherwise the last convergent that fitted is used.
				if (k1 == 0) return this;
			}
			return IrrationalRational.Create(h1, k1);
		}
		public virtual Irrational Round() {
			// Halves round away from zero: -2.5 gives -3.
			return Integral(Math.Round(approximate, MidpointRounding.AwayFromZero));
		}
		public virtual Irrational Sign() {
			double a = approximate;
			return double.IsNaN(a) ? NaN : a > 0 ? One : a < 0 ? NegativeOne : Zero;
		}
		public virtual Irrational Sqrt() {
			return Pow(IrrationalRational.Create(1, 2));
		}
		public virtual Irrational Subtract(Irrational value) {
			return Add(value.Negate());
		}
		public virtual Irrational ToApproximate() {
			if (this is IrrationalComplex) return IrrationalComplex.Create(real.ToApproximate(), imaginary.ToApproximate());
			return IrrationalApproximate.Create(approximate);
		}
		public virtual Irrational Truncate() {
			return Integral(Math.Truncate(approximate));
		}
		public virtual Irrational UnBase() {
			return this;
		}
		private static Irrational Integral(double value) {
			// A long tops out near 9.22e18, so larger magnitudes stay approximate.
			return Math.Abs(value) < 9e18 ? IrrationalInteger.Create((long) value) : IrrationalApproximate.Create(value);
		}
		#endregion arithmetic

		#region exponentials and logarithms
		public virtual Irrational Exp() {
			return E.Pow(this);
		}
		public virtual Irrational Log() {
			// For a negative value, ln x = ln|x| + iπ on the principal branch.
			if (approximate < 0) return IrrationalComplex.Create(Negate().Log(), IrrationalPI.Create(1, 1));
			if (this is IIrrationalRational r) return IrrationalLn.Create(1, 1, r.numerator, r.denominator);
			return IrrationalApproximate.Create(Math.Log(approximate));
		}
		public virtual Irrational Log(Irrational Base) {
			double x = approximate, b = Base.approximate;
			// A positive rational in a positive integer base is kept as an exact symbolic log.
			if (x > 0 && this is IIrrationalRational r && Base is IIrrationalInteger n && n.integer > 0) return IrrationalLog.Create(1, 1, r.numerator, r.denominator, n.integer);
			// If either side is approximate, plain doubles are used, with Math.Log10 for base 10.
			if (x > 0 && b > 0 && (this is IrrationalApproximate || Base is IrrationalApproximate)) return IrrationalApproximate.Create(b == 10 ? Math.Log10(x) : Math.Log(x) / Math.Log(b));
			return Log().Divide(Base.Log());
		}
		public virtual Irrational Log10() {
			return Log(IrrationalInteger.Create(10));
		}
		#endregion exponentials and logarithms

		#region trigonometry
		public virtual Irrational Acos() {
			double x = approximate;
			// Outside [-1, 1] the result is complex, computed by System.Numerics.
			if (Math.Abs(x) > 1) return FromComplex(NComplex.Acos(x));
			return InverseTrig(Math.Acos(x), z => z.Cos());
		}
		public virtual Irrational Acos_d() {
			return Acos().Divide(Degree);
		}
		public virtual Irrational Acosh() {
			double x = approximate;
			// Below -1, acosh x = acosh(-x) + iπ; between -1 and 1 it is i·acos x.
			if (x < -1) return IrrationalComplex.Create(Negate().Acosh(), IrrationalPI.Create(1, 1));
			if (x < 1) return IrrationalComplex.Create(Zero, Acos());
			return IrrationalApproximate.Create(Math.Acosh(x));
		}
		public virtual Irrational Asin() {
			double x = approximate;
			if (Math.Abs(x) > 1) return FromComplex(NComplex.Asin(x));
			return InverseTrig(Math.Asin(x), z => z.Sin());
		}
		public virtual Irrational Asin_d() {
			return Asin().Divide(Degree);
		}
		public virtual Irrational Asinh() {
			return IrrationalApproximate.Create(Math.Asinh(approximate));
		}
		public virtual Irrational Atan() {
			return InverseTrig(Math.Atan(approximate), z => z.Tan());
		}
		public virtual Irrational Atan_d() {
			return Atan().Divide(Degree);
		}
		public virtual Irrational Atan2(Irrational value) {
			return IrrationalApproximate.Create(Math.Atan2(approximate, value.approximate));
		}
		public virtual Irrational Atan2_d(Irrational value) {
			return Atan2(value).Divide(Degree);
		}
		public virtual Irrational Atanh() {
			double x = approximate;
			NComplex z = x;
			// Outside [-1, 1], atanh z = (ln(1+z) − ln(1−z))/2, computed in complex doubles.
			if (Math.Abs(x) > 1) return FromComplex((NComplex.Log(1 + z) - NComplex.Log(1 - z)) / 2);
			return IrrationalApproximate.Create(Math.Atanh(x));
		}
		public virtual Irrational Cos() {
			long h = HalfDegrees();
			// The table is used only for exact multiples of π/360; a null entry falls back to the
			// double.
			return (h < 0 ? null : CosTable(h)) ?? IrrationalApproximate.Create(Math.Cos(approximate));
		}
		public virtual Irrational Cos_d() {
			return Multiply(Degree).Cos();
		}
		public virtual Irrational Cosh() {
			return IrrationalApproximate.Create(Math.Cosh(approximate));
		}
		public virtual Irrational Sin() {
			long h = HalfDegrees();
			// sin θ = cos(π/2 − θ); 900 − h is 180 − h kept non-negative before the modulo. For
			// π/6, h = 60 gives 840 % 720 = 120, whose cosine entry is 1/2.
			return (h < 0 ? null : CosTable((900 - h) % 720)) ?? IrrationalApproximate.Create(Math.Sin(approximate));
		}
		public virtual Irrational Sin_d() {
			return Multiply(Degree).Sin();
		}
		public virtual Irrational Sinh() {
			return IrrationalApproximate.Create(Math.Sinh(approximate));
		}
		public virtual Irrational Tan() {
			long h = HalfDegrees();
			// Tangent has period π, which is 360 half-degrees.
			return (h < 0 ? null : TanTable(h % 360)) ?? IrrationalApproximate.Create(Math.Tan(approximate));
		}
		public virtual Irrational Tan_d() {
			return Multiply(Degree).Tan();
		}
		public virtual Irrational Tanh() {
			return IrrationalApproximate.Create(Math.Tanh(approximate));
		}
		private static Irrational Degree { get { return IrrationalPI.Create(1, 180); } }
		private static Irrational FromComplex(NComplex value) {
			return IrrationalComplex.Create(IrrationalApproximate.Create(value.Real), IrrationalApproximate.Create(value.Imaginary));
		}
		///<summary>The angle a (radians) as an exact multiple of π when f of that multiple is exactly this value.</summary>
		private Irrational InverseTrig(double a, Func<Irrational, Irrational> f) {
			// The angle in half-degrees: radians × 360/π.
			double h = a * 360 / Math.PI;
			// Only exact inputs qualify. The angle must be within 1e-9 of a whole half-degree, and
			// the forward function must map the candidate back to this value. For Asin of the
			// rational 1/2, h is 60, and π·60/360 is kept if its Sin equals 1/2.
			if (!(this is IrrationalApproximate) && Math.Abs(h - Math.Round(h)) < 1e-9) {
				Irrational z = IrrationalPI.Create((long) Math.Round(h), 360);
				if (f(z) == this) return z;
			}
			return IrrationalApproximate.Create(a);
		}
		///<summary>This value in units of π/360 within [0, 720) when it is such an exact multiple of π, else -1.</summary>
		private long HalfDegrees() {
			// Zero counts as angle 0 whatever its type.
			if (IsZero(false, true, false)) return 0;
			// Only denominators dividing 360 land on whole half-degrees.
			if (!(this is IIrrationalPI pi) || 360 % pi.coefficient.denominator != 0) return -1;
			long d = pi.coefficient.denominator;
			// The numerator modulo 2d drops full turns, the scale gives half-degrees, and adding
			// 720 fixes a negative remainder. For -π/2: d = 2, -1 % 4 = -1, times 180 gives -180,
			// and adding 720 gives 540.
			return (pi.coefficient.numerator % (2 * d) * (360 / d) + 720) % 720;
		}
		private static Irrational CosTable(long h) {
			// Cosine is symmetric about π, so h and 720 − h share a value.
			if (h > 360) h = 720 - h;
			// Keys run over 0..180 half-degrees; values past 180 use cos(π − θ) = −cos θ and are
			// negated below.
			Irrational c = (h > 180 ? 360 - h : h) switch {
				0 => One, 30 => SqrtTuple(1, 6, 1, 2, 4), 36 => TupleSqrt(1, 4, 2, 5, 10), 45 => TupleSqrt(1, 2, 1, 2, 2),
				60 => IrrationalSqrt.Create(1, 2, 3), 72 => SqrtTuple(1, 5, 1, 1, 4), 90 => IrrationalSqrt.Create(1, 2, 2),
				108 => TupleSqrt(1, 4, -2, 5, 10), 120 => IrrationalRational.Create(1, 2), 135 => TupleSqrt(1, 2, -1, 2, 2),
				144 => SqrtTuple(1, 5, -1, 1, 4), 150 => SqrtTuple(1, 6, -1, 2, 4), 180 => Zero, _ => null
			};
			return c is object && h > 180 ? c.Negate() : c;
		}
		private static Irrational TanTable(long h) {
			// Folded over [0, 360) by tan(π − θ) = −tan θ; 180 (a right angle) maps to positive
			// infinity.
			Irrational t = (h > 180 ? 360 - h : h) switch {
				0 => Zero, 30 => SqrtTuple(-1, 3, 2, 1, 1), 36 => TupleSqrt(1, 5, -10, 5, 25), 45 => SqrtTuple(1, 2, -1, 1, 1),
				60 => IrrationalSqrt.Create(1, 3, 3), 72 => TupleSqrt(1, 1, -2, 5, 5), 90 => One, 108 => TupleSqrt(1, 5, 10, 5, 25),
				120 => IrrationalSqrt.Create(1, 1, 3), 135 => SqrtTuple(1, 2, 1, 1, 1), 144 => TupleSqrt(1, 1, 2, 5, 5),
				150 => SqrtTuple(1, 3, 2, 1, 1), 180 => PositiveInfinity, _ => null
			};
			return t is object && h > 180 ? t.Negate() : t;
		}
		///<summary>(a√r + b√s)/d</summary>
		private static Irrational SqrtTuple(long a, long r, long b, long s, long d) {
			return IrrationalSqrtTuple.Create(a, r, b, s, d);
		}
		///<summary>(n/d)·√(a√r + b)</summary>
		private static Irrational TupleSqrt(long n, long d, long a, long r, long b) {
			return IrrationalTupleSqrt.Create(n, d, (IrrationalSqrtTuple) IrrationalSqrtTuple.Create(a, r, b, 1, 1));
		}
		#endregion trigonometry

		#region combinatorics and number theory
		public virtual Irrational Factorial() {
			// n! = Γ(n+1).
			return Add(One).Gamma();
		}
		public virtual Irrational Gamma() {
			// Integers go to Factorial of n − 1, so Γ(5) becomes 4!.
			if (this is IIrrationalInteger) return Subtract(One).Factorial();
			return IrrationalApproximate.Create(LanczosGamma(approximate));
		}
		public virtual Irrational GCD(Irrational value) {
			return NaN;
		}
		public virtual Irrational LCM(Irrational value) {
			return NaN;
		}
		public virtual Irrational NCR(Irrational value) {
			return Factorial() / (value.Factorial() * Subtract(value).Factorial());
		}
		public virtual Irrational NPR(Irrational value) {
			return Factorial() / Subtract(value).Factorial();
		}
		private static double LanczosGamma(double x) {
			// Reflection formula Γ(x) = π / (sin(πx)·Γ(1−x)) for x below 0.5.
			if (x < 0.5) return Math.PI / (Math.Sin(Math.PI * x) * LanczosGamma(1 - x));
			double[] g = { 0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313, -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6, 1.5056327351493116e-7 };
			// Lanczos approximation: t is x − 1 + 7.5.
			double sum = g[0], t = x + 6.5;
			for (int i = 1; i < g.Length; i++) sum += g[i] / (x - 1 + i);
			return Math.Exp(0.5 * Math.Log(2 * Math.PI) + (x - 0.5) * Math.Log(t) - t + Math.Log(sum));
		}
		public static long npow(long x, long n) {
			long result = 1;
			while (n > 0) {
				// Square-and-multiply with checked arithmetic, so overflow throws instead of
				// wrapping: npow(3, 5) takes bits 101 and gives 3·81 = 243.
				if ((n & 1) == 1) result = checked(result * x);
				n >>= 1;
				// The square after the last bit is skipped, so an unneeded square cannot overflow.
				if (n > 0) x = checked(x * x);
			}
			return result;
		}
		public static long get_gcd(long a, long b) {
			// Euclid's algorithm; the result is non-negative, and gcd(0, 0) is 0.
			while (b != 0) { long t = a % b; a = b; b = t; }
			return Math.Abs(a);
		}
		public static long gcd(long a, long b) {
			return get_gcd(a, b);
		}
		///<summary>The exact integer root of value, or 0 when there is none.</summary>
		public static long get_integer_root(long value, long root) {
			if (value < 1 || root < 1) return 0;
			// The double estimate may be off by one, so the neighbours are tested too. For 1000
			// and root 3 the guess is 10, and 9, 10, 11 are tried. An overflowing candidate ends
			// the search with 0.
			long guess = (long) Math.Round(Math.Pow(value, 1.0 / root));
			try {
				for (long i = Math.Max(guess - 1, 1); i <= guess + 1; i++) if (npow(i, root) == value) return i;
			} catch (OverflowException) { }
			return 0;
		}
		///<summary>value with every prime factor of the table (all primes below 2^16) divided out.</summary>
		public static long remove16BitFactors(long value) {
			foreach (long p in primes) {
				// Once p² exceeds the remainder, the remainder is 1 or a prime. A prime within the
				// table has already been divided out, so the result is 1; a larger prime stays.
				// For 2·65537, halving leaves 65537, and at p = 257 that is returned.
				if (p * p > value) return value <= primemax ? 1 : value;
				while (value % p == 0) value /= p;
			}
			// Reached only when the remainder is at least primemax squared after all table primes
			// are divided out.
			return value;
		}
		private static long[] Sieve(int limit) {
			bool[] composite = new bool[limit];
			List<long> list = new List<long>();
			for (int i = 2; i < limit; i++) {
				if (composite[i]) continue;
				list.Add(i);
				// Marking starts at i², since smaller multiples are already marked; long keeps i·i
				// from overflowing for i near 65536.
				for (long j = (long) i * i; j < limit; j += i) composite[j] = true;
			}
			return list.ToArray();
		}
		#endregion combinatorics and number theory

		#region bitwise (integers only)
		public virtual Irrational And(Irrational value) { return Bitwise(value, (a, b) => a & b); }
		/// <summary>
		/// The count is cast to int, and C# uses only its low six bits for a long shift.
		/// </summary>
		public virtual Irrational LShift(Irrational value) { return Bitwise(value, (a, b) => a << (int) b); }
		public virtual Irrational Nand(Irrational value) { return Bitwise(value, (a, b) => ~(a & b)); }
		public virtual Irrational Nor(Irrational value) { return Bitwise(value, (a, b) => ~(a | b)); }
		/// <summary>
		/// Passes this twice; the second operand is ignored.
		/// </summary>
		public virtual Irrational Not() { return Bitwise(this, (a, b) => ~a); }
		public virtual Irrational Or(Irrational value) { return Bitwise(value, (a, b) => a | b); }
		public virtual Irrational RShift(Irrational value) { return Bitwise(value, (a, b) => a >> (int) b); }
		public virtual Irrational Xnor(Irrational value) { return Bitwise(value, (a, b) => ~(a ^ b)); }
		public virtual Irrational Xor(Irrational value) { return Bitwise(value, (a, b) => a ^ b); }
		private Irrational Bitwise(Irrational value, Func<long, long, long> operation) {
			long? a = ToInt64(this), b = ToInt64(value);
			// Both operands must be integer-valued, either an IIrrationalInt64 or an
			// IIrrationalInteger; anything else gives NaN.
			return a.HasValue && b.HasValue ? IrrationalInt64.Create(operation(a.Value, b.Value)) : NaN;
		}
		private static long? ToInt64(Irrational value) {
			if (value is IIrrationalInt64 based) return based.Int64;
			if (value is IIrrationalInteger integer) return integer.integer;
			return null;
		}
		#endregion bitwise (integers only)

		#region tests
		public virtual bool IsFinite() {
			// A complex value is finite only when both parts are.
			return this is IrrationalComplex ? real.IsFinite() && imaginary.IsFinite() : double.IsFinite(approximate);
		}
		public virtual bool IsInfinity() {
			return !IsNaN() && !IsFinite();
		}
		public virtual bool IsNaN() {
			return this is IrrationalComplex ? real.IsNaN() || imaginary.IsNaN() : double.IsNaN(approximate);
		}
		public virtual bool IsNegativeInfinity() {
			return double.IsNegativeInfinity(approximate);
		}
		public virtual bool IsPositiveInfinity() {
			return double.IsPositiveInfinity(approximate);
		}
		public virtual bool IsZero() {
			return IsZero(true, true, true);
		}
		///<summary>Zero test restricted to the kinds of number allowed: approximate, perfect (exact), based (integer modes).</summary>
		public virtual bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			// The base class knows only the double: zero counts only when perfect values are
			// allowed.
			return allowPerfect && approximate == 0;
		}
		#endregion tests

		#region operators and comparison
		public static Irrational operator +(Irrational a, Irrational b) { return a.Add(b); }
		public static Irrational operator -(Irrational a, Irrational b) { return a.Subtract(b); }
		public static Irrational operator *(Irrational a, Irrational b) { return a.Multiply(b); }
		public static Irrational operator /(Irrational a, Irrational b) { return a.Divide(b); }
		public static Irrational operator -(Irrational a) { return a.Negate(); }
		public static bool operator ==(Irrational a, Irrational b) { return a is null ? b is null : a.Equals(b); }
		public static bool operator !=(Irrational a, Irrational b) { return !(a == b); }
		/// <summary>
		/// Strict comparisons need both the doubles in order and the values unequal. Two exact
		/// values equal by Equals are never &lt; or &gt;, and &lt;= accepts equal values even when
		/// their doubles differ.
		/// </summary>
		public static bool operator <(Irrational a, Irrational b) { return a.approximate < b.approximate && a != b; }
		public static bool operator >(Irrational a, Irrational b) { return a.approximate > b.approximate && a != b; }
		public static bool operator <=(Irrational a, Irrational b) { return a.approximate < b.approximate || a == b; }
		public static bool operator >=(Irrational a, Irrational b) { return a.approximate > b.approximate || a == b; }
		///<summary>Equality by value: exact when both values are exact.</summary>
		public override bool Equals(object obj) {
			Irrational value = obj as Irrational;
			// NaN equals nothing, not even itself, since this check comes before the reference
			// check.
			if (value is null || IsNaN() || value.IsNaN()) return false;
			if (ReferenceEquals(this, value)) return true;
			if (this is IrrationalComplex || value is IrrationalComplex) return real == value.real && imaginary == value.imaginary;
			// Infinities are compared by their doubles, which avoids ∞ − ∞.
			if (!IsFinite() || !value.IsFinite()) return approximate == value.approximate;
			// Finite values are equal when their difference is zero, so exactness depends on the
			// subclasses' Subtract and IsZero.
			return Subtract(value).IsZero();
		}
		public override int GetHashCode() {
			// Hashing the double rounded to float gives equal values whose doubles differ only in
			// the lowest bits the same hash in most cases.
			return ((float) approximate).GetHashCode();
		}
		public virtual string ToString(string format) {
			return ToString();
		}
		#endregion operators and comparison
	}
}
