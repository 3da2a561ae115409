/*
 * A fraction held as a long numerator and denominator, also usable as a sum, complex value and
 * root form.
 */
namespace IrrationalNumber
{
	public interface IIrrationalRational : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalSqrt, IIrrationalRoot, IIrrationalCubeRoot
	{
		long numerator{get;}
		long denominator{get;}
	}
}
