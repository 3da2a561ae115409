/*
 * A term of the form coefficient times e raised to exponent, both rational, usable as a sum,
 * complex value and approximation.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalExp : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		// <value>coefficient * Math.e ^ exponent</value>
		IIrrationalRational coefficient{ get; }
		// <value>coefficient * Math.e ^ exponent</value>
		IIrrationalRational exponent{ get; }
	}
}
