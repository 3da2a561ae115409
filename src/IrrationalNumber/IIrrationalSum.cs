using System;

namespace IrrationalNumber
{
	public interface IIrrationalSum : IIrrationalComplex, IIrrational
	{
		// <value>Number of terms</value>
		Int32 Count { get; }
		// <value>Gets a term by index.</value>
		IIrrationalTerm this[int index]{ get; }
	}
}
