/*
 * Extends IIrrational with a read-only double for approximate numeric use.
 */
namespace IrrationalNumber
{
	public interface IIrrationalApproximate : IIrrational
	{
		double approximate { get; }
	}
}
