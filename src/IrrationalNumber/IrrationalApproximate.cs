/*
 * Wraps a double as an inexact value that arithmetic never turns back into an exact form. Most
 * operations read the other operand's approximate value and return a new IrrationalApproximate.
 * Complex operands are instead handed to the complex type, and Multiply and Pow first settle some
 * exact special cases. IsZero answers only when approximate values are allowed, which keeps 0.0
 * apart from an exact zero, and ToString marks whole numbers with a trailing separator.
 */
using System;
using System.Globalization;

namespace IrrationalNumber {
	///<summary>Maintains an approximate value. The difference from a perfect value is that the approximate value cannot be simplified. For example sqrt(36) = 6, but sqrt(36.0) == 6.0, even though they are the same number.</summary>
	[Serializable] public class IrrationalApproximate: Irrational, IIrrationalApproximate {
		private double _value;
		/// <summary>
		/// Construction goes only through Create, which returns the base type Irrational.
		/// </summary>
		private IrrationalApproximate(Double value) { _value = value; }
		public static Irrational Create(Double value) {
			return new IrrationalApproximate(value);
		}
		public override double approximate { get { return _value; } }
		public override Irrational Add(Irrational value) {
			// Addition commutes, so the complex type adds this value to itself.
			if (value is IrrationalComplex) return value + this;
			return IrrationalApproximate.Create(_value + value.approximate);
		}
		public override Irrational Divide(Irrational value) {
			// a / c is computed as (1/c) · a, so the complex type does the division.
			if (value is IrrationalComplex) return value.Invert() * this;
			return IrrationalApproximate.Create(_value / value.approximate);
		}
		public override Irrational Invert() {
			if (IsInfinity()) return IrrationalApproximate.Zero;
			return IrrationalApproximate.Create(1 / _value);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			return allowApproximate && _value == 0;
		}
		public override Irrational Multiply(Irrational value) {
			// A zero factor absorbs a finite value and is returned unchanged, so 2.5 × exact 0
			// stays exact 0. Approximate and perfect zeros count here, but based integer types do
			// not, because allowBased is false.
			if (value.IsZero(true, true, false) && IsFinite()) return value;
			if (value is IrrationalComplex) return value * this;
			return IrrationalApproximate.Create(_value * value.approximate);
		}
		public override Irrational Negate() {
			return IrrationalApproximate.Create(_value * -1);
		}
		public override Irrational Pow(Irrational value) {
			// Checks run in order: NaN on either side, then exponent One returns this, then an
			// exact zero exponent gives exact One, then an approximate 0.0 exponent gives 1.0.
			if (value.IsNaN()) return Irrational.NaN;
			if (IsNaN()) return Irrational.NaN;
			if (value == Irrational.One) return this;
			if (value.IsZero(false, true, false)) return Irrational.One;
			if (value is IrrationalApproximate && value.approximate == 0) return IrrationalApproximate.Create(1);
			// Negative bases go to the shared implementation, since Math.Pow with a negative base
			// and a fractional exponent returns NaN.
			if (_value < 0) return base.Pow(value);
			if (value is IrrationalComplex) {
				ComplexNumber.Complex complex = ComplexNumber.Complex.Pow(new ComplexNumber.Complex(this, Irrational.Zero), new ComplexNumber.Complex(((IrrationalComplex) value).real, ((IrrationalComplex) value).imaginary));
				return IrrationalComplex.Create(complex.Real, complex.Imaginary);
			}
			return IrrationalApproximate.Create(Math.Pow(_value, value.approximate));
		}
		public override Irrational Subtract(Irrational value) {
			if (value is IrrationalComplex) return value.Negate() + this;
			return IrrationalApproximate.Create(_value - value.approximate);
		}
		public override string ToString() {
			// The format is cloned so the infinity symbols are set on a writable copy, not on the
			// culture's own object.
			NumberFormatInfo numberFormatInfo = (NumberFormatInfo) CultureInfo.CurrentCulture.NumberFormat.Clone();
			numberFormatInfo.PositiveInfinitySymbol = "∞";
			numberFormatInfo.NegativeInfinitySymbol = numberFormatInfo.NegativeSign + "∞";
			String returnValue = _value.ToString(numberFormatInfo);
			// If the output already has a separator, or the value is not finite, it is returned as
			// is. Otherwise the separator marks the value as approximate: 6 prints as "6." and
			// 1E+20 as "1.0E+20".
			if (returnValue.Contains(numberFormatInfo.NumberDecimalSeparator) || !IsFinite()) return returnValue;
			if (returnValue.Contains("E")) return returnValue.Insert(returnValue.IndexOf('E'), numberFormatInfo.NumberDecimalSeparator + "0");
			return returnValue + numberFormatInfo.NumberDecimalSeparator;
		}
		public override string ToString(string format) {
			NumberFormatInfo numberFormatInfo = (NumberFormatInfo) CultureInfo.CurrentCulture.NumberFormat.Clone();
			numberFormatInfo.PositiveInfinitySymbol = "∞";
			numberFormatInfo.NegativeInfinitySymbol = numberFormatInfo.NegativeSign + "∞";
			// The same marking as ToString() is applied after the caller's format string.
			String returnValue = _value.ToString(format, numberFormatInfo);
			if (returnValue.Contains(numberFormatInfo.NumberDecimalSeparator) || !IsFinite()) return returnValue;
			if (returnValue.Contains("E")) return returnValue.Insert(returnValue.IndexOf('E'), numberFormatInfo.NumberDecimalSeparator + "0");
			return returnValue + numberFormatInfo.NumberDecimalSeparator;
		}
	}
}
