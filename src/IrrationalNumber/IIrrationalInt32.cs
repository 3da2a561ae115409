/*
 * Adds a 32-bit integer view; implementers must also supply the 64-bit view.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalInt32 : IIrrationalInt64, IIrrational, IIrrationalApproximate
	{
		Int32 Int32 { get; }
	}
}
