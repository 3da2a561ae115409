/*
 * Adds a 16-bit integer view; implementers must also supply the wider integer views.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalInt16 : IIrrationalInt32, IIrrationalInt64, IIrrational, IIrrationalApproximate
	{
		Int16 Int16 { get; }
	}
}
