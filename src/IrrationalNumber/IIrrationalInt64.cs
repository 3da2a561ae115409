/*
 * Adds a 64-bit integer view plus string formatting in a given base.
 */
using System;

namespace IrrationalNumber
{
	public interface IIrrationalInt64 : IIrrational, IIrrationalApproximate
	{
		Int64 Int64 { get; }
		string ToString(int Base);
		string ToString(int Base, bool prefix);
	}
}
