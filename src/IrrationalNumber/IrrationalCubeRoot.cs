/*
 * Represents cube-root values of the form numerator/denominator·radicant^(radPower/3). The factory
 * first screens degenerate inputs and sends negative radicants through a complex principal power.
 * Otherwise the shared IrrationalNRoot constructor pulls cube factors out of the radicant. If the
 * radicant simplifies to 1, the result is a plain rational. Overflow or timeout falls back to a
 * double approximation.
 */
using System;
using ComplexNumber;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalCubeRoot : IrrationalNRoot, IIrrationalCubeRoot, IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalRoot
	{
		private IrrationalCubeRoot(long numerator, long denominator, long radicant) : base(numerator, denominator, 3L, radicant)
		{
		}

		private IrrationalCubeRoot(long numerator, long denominator, long radicant, long radPower) : base(numerator, denominator, 3L, radicant, radPower, false)
		{
		}

		public new static Irrational Create(long numerator, long denominator, long radicant)
		{
			return IrrationalCubeRoot.Create(numerator, denominator, radicant, 1L);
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
			if (radicant < 0L)
			{
				// Negative radicants go through Complex.Pow with exponent radPower/3, so the
				// principal complex value is returned, scaled by the rational coefficient.
				Complex left = new Complex(IrrationalInteger.Create(radicant), Irrational.Zero);
				Complex right = new Complex(IrrationalRational.Create(radPower, 3L), Irrational.Zero);
				Complex complex = Complex.Pow(left, right);
				return IrrationalComplex.Create(complex.Real, complex.Imaginary) * IrrationalRational.Create(numerator, denominator);
			}
			try
			{
				IrrationalCubeRoot irrationalCubeRoot = new IrrationalCubeRoot(numerator, denominator, radicant, radPower);
				// For example, radicant 8 has 2^3 divided out, leaving radicant 1 and a doubled
				// numerator, so a rational is returned.
				if (irrationalCubeRoot.radicant.integer != 1L)
				{
					return irrationalCubeRoot;
				}
				return IrrationalRational.Create(irrationalCubeRoot.coefficient.numerator, irrationalCubeRoot.coefficient.denominator);
			}
			catch (OverflowException)
			{
			}
			catch (TimeoutException)
			{
			}
			return IrrationalApproximate.Create((double)Math.Sign(radicant) * numerator * Math.Pow(Math.Abs(radicant), radPower / 3.0) / denominator);
		}
	}
}
