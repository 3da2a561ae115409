/*
 * Models complex numbers whose real and imaginary parts are exact Irrational values, for cases a
 * real result cannot cover, such as complex powers. Magnitude and Phase return exact results for
 * numbers on an axis. Pow works in polar form and builds its result through
 * IrrationalComplex.CreateFromPolar, then unpacks the parts again.
 */
using System;
using IrrationalNumber;

namespace ComplexNumber {
	///<summary>A complex number with exact Irrational parts; the principal branch is used for powers and logs.</summary>
	public class Complex {
		public Complex(Irrational real, Irrational imaginary) { Real = real; Imaginary = imaginary; }
		public Irrational Real { get; }
		public Irrational Imaginary { get; }
		private static bool IsZero(Irrational value) { return value.IsZero(true, true, true); }
		public Irrational Magnitude {
			get {
				if (IsZero(Imaginary)) return Real.Abs();
				if (IsZero(Real)) return Imaginary.Abs();
				return (Real * Real + Imaginary * Imaginary).Sqrt();
			}
		}
		///<summary>Argument in radians, in (-π, π].</summary>
		public Irrational Phase {
			get {
				// On the real axis, a negative value gives π and anything else gives 0, including
				// zero.
				if (IsZero(Imaginary)) return Real.approximate < 0 ? IrrationalPI.Create(1, 1) : Irrational.Zero;
				if (IsZero(Real)) return IrrationalPI.Create(Imaginary.approximate < 0 ? -1 : 1, 2);
				Irrational atan = (Imaginary / Real).Atan();
				if (Real.approximate > 0) return atan;
				// In the left half-plane the atan is off by π: it is added above the axis and
				// subtracted below. For -1+i, atan(-1) = -π/4, plus π gives 3π/4.
				return atan + IrrationalPI.Create(Imaginary.approximate < 0 ? -1 : 1, 1);
			}
		}
		private static Complex From(Irrational value) { return new Complex(value.real, value.imaginary); }
		public static Complex Pow(Complex value, Complex power) {
			Irrational magnitude = value.Magnitude.Pow(power.Real), phase = value.Phase * power.Real;
			if (!IsZero(power.Imaginary)) {
				// (r·e^(iθ))^(c+id) = r^c·e^(-dθ)·e^(i(cθ + d·ln r)); the d terms are skipped when
				// d is zero.
				magnitude *= (-(power.Imaginary * value.Phase)).Exp();
				phase += power.Imaginary * value.Magnitude.Log();
			}
			return From(IrrationalComplex.CreateFromPolar(magnitude, phase));
		}
		public static Complex Sqrt(Complex value) { return Pow(value, new Complex(IrrationalRational.Create(1, 2), Irrational.Zero)); }
		public static Complex Log(Complex value) { return new Complex(value.Magnitude.Log(), value.Phase); }
		public static Complex Log(Complex value, Irrational baseValue) {
			Complex log = Log(value), logBase = Log((Complex) baseValue);
			// Log base b of z is ln z / ln b, with IrrationalComplex doing the complex division.
			return From(IrrationalComplex.Create(log.Real, log.Imaginary) / IrrationalComplex.Create(logBase.Real, logBase.Imaginary));
		}
		public static Complex operator *(Complex a, Complex b) {
			// When one factor is real, only two products are needed and exact parts stay simple.
			if (IsZero(b.Imaginary)) return new Complex(a.Real * b.Real, a.Imaginary * b.Real);
			if (IsZero(a.Imaginary)) return new Complex(a.Real * b.Real, a.Real * b.Imaginary);
			return new Complex(a.Real * b.Real - a.Imaginary * b.Imaginary, a.Real * b.Imaginary + a.Imaginary * b.Real);
		}
		public static explicit operator Complex(Irrational value) { return From(value); }
	}
}
