/*
 * Adds a signed 8-bit view; implementers must supply all wider integer views.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalInt8 : IIrrationalInt16, IIrrationalInt32, IIrrationalInt64, IIrrational, IIrrationalApproximate
	{
		SByte Int8 { get; }
	}
}
