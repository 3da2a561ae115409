/*
 * A term of the form coefficient times the log of exponent in base lbase; coefficient and exponent
 * are rational, while the base is limited to an integer.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalLog : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		// <value>coefficient * Math.log(exponent, lbase)</value>
		IIrrationalRational coefficient {get;}
		// <value>coefficient * Math.log(exponent, lbase)</value>
		IIrrationalRational exponent {get;}
		IIrrationalInteger lbase {get;}
	}
}
