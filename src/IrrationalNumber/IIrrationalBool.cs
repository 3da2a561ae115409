/*
 * A boolean-valued number that must also supply every integer width view.
 */
namespace IrrationalNumber
{
	public interface IIrrationalBool : IIrrationalInt8, IIrrationalInt16, IIrrationalInt32, IIrrationalInt64, IIrrational, IIrrationalApproximate
	{
		bool Bool { get; }
	}
}
