/*
 * Holds Count pairs of integer base and exponent, read by index, with complex and approximate
 * views.
 */
namespace IrrationalNumber
{
	public interface IIrrationalPrimeFactorization : IIrrational, IIrrationalApproximate, IIrrationalComplex
	{
		int Count{ get; }
		// <value>power: 0-based  [Base, Power]</value>
		IIrrationalInteger Base(int index);
		IIrrationalInteger Exponent(int index);
	}
}
