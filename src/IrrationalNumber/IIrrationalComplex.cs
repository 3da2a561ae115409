/*
 * Exposes a number's real and imaginary parts, each as an Irrational.
 */
namespace IrrationalNumber
{
	public interface IIrrationalComplex : IIrrational
	{
		Irrational real { get; }
		Irrational imaginary { get; }
	}
}
