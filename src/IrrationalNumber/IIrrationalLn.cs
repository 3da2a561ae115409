/*
 * A term of the form coefficient times the natural log of exponent, both rational, usable as a
 * sum, complex value and approximation.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalLn : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		// <value>coefficient * Math.ln(exponent)</value>
		IIrrationalRational coefficient { get; }
		// <value>coefficient * Math.ln(exponent)</value>
		IIrrationalRational exponent { get; }
	}
}
