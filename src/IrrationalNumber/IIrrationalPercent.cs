/*
 * A term exposing actualValue as an Irrational, alongside the sum, complex and approximation
 * contracts.
 */
namespace IrrationalNumber
{
	public interface IIrrationalPercent : IIrrational, IIrrationalTerm, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		Irrational actualValue { get; }
	}
}
