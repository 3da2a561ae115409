/*
 * Represents square-root values numerator/denominator·√radicant, optionally raised to radPower,
 * built through the shared IrrationalNRoot simplification. The factory applies the same
 * degenerate-input checks, complex handling for negative radicants and double fallback on overflow
 * or timeout as the cube-root factory. It also provides an arctangent that recognizes exact
 * results at four fixed multiples of π, and a display form with an unindexed √.
 */
using System;
using ComplexNumber;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalSqrt : IrrationalNRoot, IIrrationalSqrt, IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalRoot
	{
		private IrrationalSqrt(long numerator, long denominator, long radicant) : base(numerator, denominator, 2L, radicant)
		{
		}

		private IrrationalSqrt(long numerator, long denominator, long radicant, long radPower) : base(numerator, denominator, 2L, radicant, radPower, false)
		{
		}

		public static Irrational Create(long numerator, long denominator, long radicant)
		{
			return IrrationalSqrt.Create(numerator, denominator, radicant, 1L);
		}

		internal new static Irrational Create(long numerator, long denominator, long radicant, long radPower)
		{
			if (denominator == 0L)
			{
				return Irrational.NaN;
			}
			if (numerator == 0L)
			{
				return Irrational.Zero;
			}
			if (radPower == 0L)
			{
				return IrrationalRational.Create(numerator, denominator);
			}
			if (radicant == 0L)
			{
				return Irrational.Zero;
			}
			// Negative radicants use Complex.Pow with exponent radPower/2, giving the principal
			// complex value scaled by the coefficient.
			if (radicant < 0L)
			{
				Complex left = new Complex(IrrationalInteger.Create(radicant), Irrational.Zero);
				Complex right = new Complex(IrrationalRational.Create(radPower, 2L), Irrational.Zero);
				Complex complex = Complex.Pow(left, right);
				return IrrationalComplex.Create(complex.Real, complex.Imaginary) * IrrationalRational.Create(numerator, denominator);
			}
			try
			{
				// For example, radicant 12 has 2^2 pulled out, leaving numerator 2 and radicant 3,
				// that is 2·√3.
				IrrationalSqrt irrationalSqrt = new IrrationalSqrt(numerator, denominator, radicant, radPower);
				if (irrationalSqrt.radicant.integer != 1L)
				{
					return irrationalSqrt;
				}
				return IrrationalRational.Create(irrationalSqrt.coefficient.numerator, irrationalSqrt.coefficient.denominator);
			}
			catch (OverflowException)
			{
			}
			catch (TimeoutException)
			{
			}
			return IrrationalApproximate.Create((double)Math.Sign(radicant) * numerator * Math.Pow(Math.Abs(radicant), radPower / 2.0) / denominator);
		}

		/// <summary>
		/// Four fixed multiples of π are tried in turn. If an angle's Tan equals this value, that
		/// angle is returned as the exact arctangent; otherwise Math.Atan of the approximation is
		/// used.
		/// </summary>
		public override Irrational Atan()
		{
			Irrational angle = IrrationalPI.Create(4L, 12L);
			if (angle.Tan() == this)
			{
				return angle;
			}
			angle = IrrationalPI.Create(2L, 12L);
			if (angle.Tan() == this)
			{
				return angle;
			}
			angle = IrrationalPI.Create(-2L, 12L);
			if (angle.Tan() == this)
			{
				return angle;
			}
			angle = IrrationalPI.Create(-4L, 12L);
			if (angle.Tan() == this)
			{
				return angle;
			}
			return IrrationalApproximate.Create(Math.Atan(base.approximate));
		}

		/// <summary>
		/// Prints the root sign without an index; for example, coefficient 3/2 with radicant 5
		/// gives 3*√5/2.
		/// </summary>
		public override string ToString()
		{
			string text = "";
			if (this.coefficient.numerator == -1L)
			{
				text += "-";
			}
			else if (this.coefficient.numerator == 1L)
			{
				text ??= "";
			}
			else
			{
				text = string.Concat(new string[]
				{
					text,
					this.coefficient.numerator.ToString(),
					"*"
				});
			}
			text = text + "√" + this.radicant.integer.ToString();
			if (this.coefficient.denominator != 1L)
			{
				text = text + "/" + this.coefficient.denominator.ToString();
			}
			return text;
		}
	}
}
