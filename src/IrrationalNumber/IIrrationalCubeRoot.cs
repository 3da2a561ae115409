/*
 * Joins the same six irrational interfaces, root included, into one type; it declares no members.
 */
namespace IrrationalNumber
{
	public interface IIrrationalCubeRoot : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalRoot
	{
	}
}
