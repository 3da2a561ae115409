/*
 * Represents a + b·i as two Irrational parts, and returns a plain real whenever construction finds
 * the imaginary part exactly zero. Addition, real division, inversion, conjugation and integer
 * powers combine the parts exactly. Multiplication, logarithm, phase, magnitude and general powers
 * go through ComplexNumber.Complex built from the exact parts. The trigonometric and hyperbolic
 * functions and their inverses use System.Numerics.Complex on double approximations, so their
 * results are approximate. Every result passes back through Create or From, so a result whose
 * imaginary part is zero comes back as a real.
 */
using System;
using SC = System.Numerics.Complex;

namespace IrrationalNumber {
	///<summary>A complex number a + b·i whose parts are exact where possible.</summary>
	[Serializable] public class IrrationalComplex: Irrational, IIrrationalComplex {
		private Irrational _real, _imaginary;
		private IrrationalComplex(Irrational real, Irrational imaginary) { _real = real; _imaginary = imaginary; }
		///<summary>a + b·i; a plain real when b is exactly zero.</summary>
		public static Irrational Create(Irrational real, Irrational imaginary) {
			// allowApproximate is false, so an approximate zero keeps the complex form; only an
			// exact zero imaginary part returns the real part alone.
			if (imaginary.IsZero(false, true, true)) return real;
			return new IrrationalComplex(real, imaginary);
		}
		///<summary>magnitude·(cos phase + i·sin phase), phase in radians.</summary>
		public static Irrational CreateFromPolar(Irrational magnitude, Irrational phase) {
			// Here an approximate zero phase also counts and returns the magnitude unchanged;
			// otherwise the parts are magnitude·cos(phase) and magnitude·sin(phase), which Create
			// may still reduce to a real.
			if (phase.IsZero(true, true, true)) return magnitude;
			return Create(magnitude * phase.Cos(), magnitude * phase.Sin());
		}
		private static Irrational From(ComplexNumber.Complex value) { return Create(value.Real, value.Imaginary); }
		private static Irrational From(SC value) {
			// A double result with an exactly zero imaginary part becomes an approximate real
			// directly.
			if (value.Imaginary == 0) return IrrationalApproximate.Create(value.Real);
			return Create(IrrationalApproximate.Create(value.Real), IrrationalApproximate.Create(value.Imaginary));
		}
		private ComplexNumber.Complex Exact { get { return new ComplexNumber.Complex(_real, _imaginary); } }
		/// <summary>
		/// Built from each part's double approximation; every System.Numerics call below starts
		/// from this, so its result is approximate.
		/// </summary>
		private SC Approximate { get { return new SC(_real.approximate, _imaginary.approximate); } }
		///<summary>A complex number has no real approximation.</summary>
		public override double approximate { get { return double.NaN; } }
		public override Irrational real { get { return _real; } }
		public override Irrational imaginary { get { return _imaginary; } }
		public override Irrational Abs() { return Exact.Magnitude; }
		public override Irrational Acos() { return From(SC.Acos(Approximate)); }
		/// <summary>
		/// acosh(z) = log(z + √(z+1)·√(z−1)).
		/// </summary>
		public override Irrational Acosh() { return From(SC.Log(Approximate + SC.Sqrt(Approximate + 1) * SC.Sqrt(Approximate - 1))); }
		public override Irrational Add(Irrational value) {
			if (value is IrrationalComplex complex) return Create(_real + complex._real, _imaginary + complex._imaginary);
			return Create(_real + value, _imaginary);
		}
		public override Irrational Asin() { return From(SC.Asin(Approximate)); }
		/// <summary>
		/// asinh(z) = log(z + √(z²+1)).
		/// </summary>
		public override Irrational Asinh() { return From(SC.Log(Approximate + SC.Sqrt(Approximate * Approximate + 1))); }
		public override Irrational Atan() { return From(SC.Atan(Approximate)); }
		/// <summary>
		/// atanh(z) = (log(1+z) − log(1−z)) / 2.
		/// </summary>
		public override Irrational Atanh() { return From((SC.Log(1 + Approximate) - SC.Log(1 - Approximate)) / 2); }
		public override Irrational Conjugate() { return Create(_real, -_imaginary); }
		public override Irrational Cos() { return From(SC.Cos(Approximate)); }
		public override Irrational Cosh() { return From(SC.Cosh(Approximate)); }
		public override Irrational Divide(Irrational value) {
			// A complex divisor is handled as multiplication by its reciprocal; a real divisor
			// divides each part, e.g. (4+6i)/2 gives 2+3i.
			if (value is IrrationalComplex) return Multiply(value.Invert());
			return Create(_real / value, _imaginary / value);
		}
		/// <summary>
		/// e^(a+bi) = e^a·(cos b + i·sin b), so the magnitude is e^a and the phase is b.
		/// </summary>
		public override Irrational Exp() { return CreateFromPolar(_real.Exp(), _imaginary); }
		public override Irrational Invert() {
			// 1/z = (a − bi)/(a² + b²); e.g. 3+4i gives 25, and so 3/25 − 4/25·i.
			Irrational magnitude2 = _real * _real + _imaginary * _imaginary;
			return Create(_real / magnitude2, -_imaginary / magnitude2);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			// The value is zero only when both parts pass the same test.
			return _real.IsZero(allowApproximate, allowPerfect, allowBased) && _imaginary.IsZero(allowApproximate, allowPerfect, allowBased);
		}
		public override Irrational Log() { return From(ComplexNumber.Complex.Log(Exact)); }
		/// <summary>
		/// The argument is cast to ComplexNumber.Complex, so real and complex factors take the same
		/// exact path.
		/// </summary>
		public override Irrational Multiply(Irrational value) { return From(Exact * (ComplexNumber.Complex) value); }
		public override Irrational Phase() { return Exact.Phase; }
		public override Irrational Pow(Irrational value) {
			// Non-integer exponents use the general complex power; integer exponents use the
			// square-and-multiply loop below.
			if (!(value is IIrrationalInteger integer)) return From(ComplexNumber.Complex.Pow(Exact, (ComplexNumber.Complex) value));
			// For a negative exponent the loop starts from the reciprocal and uses |n|.
			Irrational result = One, power = integer.integer < 0 ? Invert() : this;
			// Square-and-multiply: for n = 5 (binary 101), power runs z, z², z⁴ and result takes z
			// and z⁴. The loop needs about log2 n squarings.
			for (long n = Math.Abs(integer.integer); n > 0; n >>= 1, power *= power) if ((n & 1) != 0) result *= power;
			return result;
		}
		public override Irrational Sign() { return this / Magnitude(); }
		public override Irrational Sin() { return From(SC.Sin(Approximate)); }
		public override Irrational Sinh() { return From(SC.Sinh(Approximate)); }
		public override Irrational Tan() { return From(SC.Tan(Approximate)); }
		public override Irrational Tanh() { return From(SC.Tanh(Approximate)); }
		public override string ToString() {
			// The real part is left out when it is zero, and "+" is added only when the imaginary
			// text has no leading minus; e.g. 3 and −2 give "3-2i", and 3 and 2 give "3+2i".
			string imaginary = _imaginary.ToString() + "i";
			if (_real.IsZero()) return imaginary;
			return _real.ToString() + (imaginary.StartsWith("-") ? "" : "+") + imaginary;
		}
	}
}
