/*
 * A term defined by a rational coefficient, usable as a sum, complex value and approximation.
 */
namespace IrrationalNumber
{
	public interface IIrrationalPI : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		IIrrationalRational coefficient{ get; }
	}
}
