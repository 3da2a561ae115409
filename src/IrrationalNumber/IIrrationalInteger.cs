/*
 * A whole number held as a long that also satisfies the rational, root, sum and complex contracts.
 */
namespace IrrationalNumber
{
	public interface IIrrationalInteger : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalRational, IIrrationalSqrt, IIrrationalRoot, IIrrationalCubeRoot
	{
		long integer { get; }
	}
}
