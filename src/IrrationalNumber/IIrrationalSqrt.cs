/*
 * Joins six irrational interfaces, root included, into one type without adding members of its own.
 */
namespace IrrationalNumber
{
	public interface IIrrationalSqrt : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex, IIrrationalRoot
	{
	}
}
