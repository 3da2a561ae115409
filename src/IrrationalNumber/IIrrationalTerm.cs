/*
 * Joins four irrational interfaces into one type without adding any members of its own.
 */
namespace IrrationalNumber
{
	public interface IIrrationalTerm : IIrrational, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
	}
}
