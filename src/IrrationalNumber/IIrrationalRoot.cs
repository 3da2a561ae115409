using System;

namespace IrrationalNumber
{
	public interface IIrrationalRoot
	{
		// <value>root: 0 is root constant, otherwise it is Math.Pow(radicantToPow, (1/(double)root)) * coefficient</value>
		long root { get ; }
		// <value>coefficient * (radicant ^ 1/radPow)ROOT</value>
		IIrrationalRational coefficient{ get; }
		// <value>coefficient * (radicant ^ 1/radPow)ROOT</value>
		IIrrationalInteger radicant{ get; }
		// <value>coefficient * (radicant ^ 1/radPow)ROOT</value>
		IIrrationalInteger radPow{ get; }
		// <value>coefficient * (radicant ^ 1/radPow)ROOT</value>
		IIrrational radicantToPow{ get; }
	}
}
