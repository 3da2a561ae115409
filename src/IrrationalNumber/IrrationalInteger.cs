/*
 * Exact integer of the perfect kind. Arithmetic between two IIrrationalInteger operands uses
 * checked long math and falls back to an IrrationalApproximate on overflow. Mixed operations hand
 * the work to the other operand's type, division produces an IrrationalRational, and Pow can yield
 * rationals, roots or a simplified logarithm. NCR, NPR and Factorial build results by repeated
 * Multiply, so large values become approximate on their own. NCR and NPR stop early on infinity or
 * when TimeoutTimer reports time exceeded.
 */
using System;

namespace IrrationalNumber {
	[Serializable] public class IrrationalInteger: IrrationalTerm, IIrrationalInteger {
		private Int64 _value;
		protected IrrationalInteger(Int64 value) { _value = value; }
		public static Irrational Create(Int64 value) {
			return new IrrationalInteger(value);
		}
		public override double approximate { get { return _value; } }
		public Int64 integer { get { return _value; } }
		/// <summary>
		/// These properties present the integer as the rational n/1 with a radical part of one, so
		/// code reading them can treat it like any other term.
		/// </summary>
		public IIrrationalRational coefficient { get { return this; } }
		public Int64 numerator { get { return _value; } }
		public Int64 denominator { get { return 1; } }
		public IIrrational radicantToPow { get { return Irrational.One; } }
		public IIrrationalInteger radicant { get { return (IIrrationalInteger) Irrational.One; } }
		public IIrrationalInteger radPow { get { return (IIrrationalInteger) Irrational.One; } }
		public Int64 root { get { return 1; } }
		public override Irrational Add(Irrational value) {
			try {
				// Checked arithmetic: long.MaxValue + 1 throws, and the catch returns the double
				// sum instead of wrapping.
				if (value is IIrrationalInteger) return IrrationalInteger.Create(checked(_value + ((IIrrationalInteger) value).integer));
			} catch (OverflowException) {
				return IrrationalApproximate.Create(this.approximate + value.approximate);
			}
			// Other operand types do the addition, since it commutes.
			return value.Add(this);
		}
		public override Irrational Atan() {
			// Tries three angles built by IrrationalPI.Create and returns the exact one whose
			// Tan() equals this value. If none matches, it returns the double arctangent.
			Irrational ret = IrrationalPI.Create(3, 12);
			if (ret.Tan() == this) return ret;
			ret = IrrationalPI.Create(0, 12);
			if (ret.Tan() == this) return ret;
			ret = IrrationalPI.Create(-3, 12);
			if (ret.Tan() == this) return ret;
			return IrrationalApproximate.Create(Math.Atan(approximate));
		}
		public override Irrational Ceiling() {
			return IrrationalInteger.Create(integer);
		}
		public override Irrational Divide(Irrational value) {
			// 7 / 2 becomes IrrationalRational.Create(7, 2). Other divisors become value⁻¹ · this.
			if (value is IIrrationalInteger) return IrrationalRational.Create(this._value, ((IIrrationalInteger) value).integer);
			else return value.Invert() * this;
		}
		public override Irrational Factorial() {
			if (this.integer < 0) return Irrational.NaN;
			// 171! exceeds the double range, so inputs above 170 return infinity directly.
			if (this.integer > 170) return Irrational.PositiveInfinity;
			Irrational result = One;
			// Products stay exact through 20!. At 21! the checked multiply overflows a long, and
			// the result continues as an approximate value.
			for (var i = 2; i <= this.integer; i++) result *= IrrationalInteger.Create(i);
			return result;
		}
		public override Irrational Floor() {
			return IrrationalInteger.Create(integer);
		}
		public override Irrational GCD(Irrational value) {
			// Only IrrationalInteger instances use the gcd helper; other types go to the base
			// implementation.
			if (!(value is IrrationalInteger)) return base.GCD(value);
			return IrrationalInteger.Create(gcd(integer, ((IrrationalInteger) value).integer));
		}
		public override Irrational Invert() {
			return IrrationalRational.Create(1, _value);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			return allowPerfect && _value == 0;
		}
		public override Irrational LCM(Irrational value) {
			// lcm = |a · (b / gcd)|, so 4 and 6 give 4 · (6/2) = 12.
			return ((this * (value / this.GCD(value)))).Abs();
		}
		public override Irrational Multiply(Irrational value) {
			// Zero times any finite value is exact zero, whatever the other operand's type.
			if (_value == 0 && value.IsFinite()) return IrrationalInteger.Zero;
			try {
				if (value is IIrrationalInteger) return IrrationalInteger.Create(checked(_value * ((IIrrationalInteger) value).integer));
			} catch (OverflowException) {
				return IrrationalApproximate.Create(this.approximate * value.approximate);
			}
			return value.Multiply(this);
		}
		public override Irrational NCR(Irrational value) {
			if (!(value is IrrationalInteger)) return base.NCR(value);
			IrrationalInteger b = (IrrationalInteger) value;
			try {
				long n = this.integer;
				long r = b.integer;
				if (n < r) return Irrational.NaN;
				if (r < 0) return Irrational.NaN;
				if (n > primemax) return Irrational.NaN; // otherwise it would overflow
				// now loop over each prime
				Irrational result = One;
				// nCr is the product of p^(e(n) − e(r) − e(n−r)), where e(m) is the exponent of p
				// in m!. For C(5,2): p=2 gives 3−1−1 = 1, p=3 gives 1−0−1 = 0, and p=5 gives 1−0−0
				// = 1, so the result is 2·5 = 10. The break expects primes in ascending order.
				foreach(var p in primes) {
					if (p > n) break;
					result *= IrrationalInteger.Create(p).Pow(IrrationalInteger.Create(checked(FactorialExponent(n, p) - FactorialExponent(r, p) - FactorialExponent(n - r, p))));
					if (double.IsInfinity(result.approximate)) return result; // overflow
					if (TimeoutTimer.TimeExceeded()) return Irrational.NaN; // timeout
				}
				return result;
			} catch(OverflowException) {
				return Irrational.NaN;
			}
		}
		public override Irrational Negate() {
			try {
				// 0 − long.MinValue overflows, so that value becomes approximate instead.
				return IrrationalInteger.Create(checked(0 - this._value));
			} catch (OverflowException) {
				return IrrationalApproximate.Create(-this.approximate);
			}
		}
		public override Irrational NPR(Irrational value) {
			// Arguments that are not IrrationalInteger give NaN.
			if (!(value is IrrationalInteger)) return Irrational.NaN;
			long n = this.integer, r = ((IrrationalInteger) value).integer;
			if (n > primemax) return Irrational.NaN;
			if (r < 0) return Irrational.NaN;
			if (r > n) return Irrational.NaN;
			Irrational result = One;
			// Multiplies the r largest factors of n!: 5P2 = 4 · 5 = 20, and r = 0 leaves One.
			for (long i = n - r + 1; i <= n; i++) {
				result *= IrrationalInteger.Create(i);
				if (double.IsInfinity(result.approximate)) return result; // overflow
				if (TimeoutTimer.TimeExceeded()) return Irrational.NaN; // timeout
			}
			return result;
		}
		public override Irrational Pow(Irrational value) {
			if (value.IsNaN()) return Irrational.NaN;
			// Zero-base cases, in order: an exact zero exponent gives exact 1, and 0.0 gives 1.0.
			// Then negative real exponents give +∞ and the rest give 0. Complex exponents skip
			// these cases.
			if (_value == 0 && value.IsZero(false, true, false)) return Irrational.One;
			if (_value == 0 && value is IrrationalApproximate && value.approximate == 0) return IrrationalApproximate.Create(1);
			if (_value == 0 && !(value is IrrationalComplex)) return (value.approximate < 0) ? Irrational.PositiveInfinity : Irrational.Zero;
			if (value.IsNaN()) return Irrational.NaN;
			// 1 to any non-complex power is exact 1. Negative bases go to the shared
			// implementation.
			if (_value == 1 && !(value is IrrationalComplex)) return Irrational.One;
			if (_value < 0) return base.Pow(value);
			if (value is IrrationalInteger) {
				try {
					// Negative exponents are raised to |e| and then inverted, so 2^-3 becomes the
					// IrrationalRational 1/8. Overflow or division by zero inside npow falls back
					// to the base.
					long b, e = b = ((IrrationalInteger) value).integer;
					if (e < 0) e = Math.Abs(e);
					long result = npow(this.integer, e);
					if (b < 0) return IrrationalRational.Create(1, result);
					return IrrationalInteger.Create(result);
				} catch (OverflowException) {
					return base.Pow(value);
				} catch (DivideByZeroException) {
					return base.Pow(value);
				}
			} else if (value is IrrationalRational) {
				// A rational exponent passes its numerator and denominator with this value to
				// IrrationalNRoot.Create, which keeps the result as a radical rather than a
				// double.
				long numerator = ((IIrrationalRational) value).numerator;
				long denominator = ((IIrrationalRational) value).denominator;
				return IrrationalNRoot.Create(1, 1, denominator, _value, numerator);
			} else if (value is IIrrationalLog && (value as IIrrationalLog).lbase.integer == _value) return (value as IIrrationalLog).exponent.Pow((Irrational) (value as IIrrationalLog).coefficient);
			
			// Reached for other exponents, including a log whose base differs from this value.
			// When the log's base matches, b^(c·log_b x) has already been returned as x^c.
			return base.Pow(value);
		}
		public override Irrational Round() {
			return IrrationalInteger.Create(integer);
		}
		public override Irrational Subtract(Irrational value) {
			try {
				if (value is IIrrationalInteger) return IrrationalInteger.Create(checked(_value - ((IIrrationalInteger) value).integer));
			} catch (OverflowException) {
				return IrrationalApproximate.Create(this.approximate - value.approximate);
			}
			return value.Negate().Add(this);
		}
		public override Irrational Sign() {
			if (this._value == 0) return IrrationalInteger.Zero;
			if (this._value < 0) return IrrationalInteger.NegativeOne;
			else return IrrationalInteger.One;
		}
		public override String ToString() {
			return _value.ToString();
		}
		public override Irrational Truncate() {
			return IrrationalInteger.Create(integer);
		}
		/// <summary>
		/// Legendre's count of factors p in m! is the sum of m/p^k. For example,
		/// FactorialExponent(10, 2) = 5 + 2 + 1 + 0 = 8.
		/// </summary>
		private long FactorialExponent(long m, long p) { if (m == 0) return 0; return (m / p) + FactorialExponent((m / p), p); }
	}
}
