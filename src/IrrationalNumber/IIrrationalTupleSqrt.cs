using System;

namespace IrrationalNumber
{
	public interface IIrrationalTupleSqrt : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		// <value>coefficient * (tuple)Math.Sqrt(radicant)</value>
		// <returns>the coefficient of the term</returns>
		IIrrationalRational coefficient {get;}
		// <value>coefficient * (tuple)Math.Sqrt(radicant)</value>
		// <returns>the radiccant under the squareroot of the term</returns>
		IIrrationalTuple radicant {get;}
	}
}
