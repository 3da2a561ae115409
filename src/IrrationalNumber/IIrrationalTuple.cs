/*
 * A number described by two sets of coefficient, radicant, radPow and root integers, numbered 1
 * and 2, plus one denominator. It also acts as a sum, complex value and approximation.
 */
namespace IrrationalNumber
{
	public interface IIrrationalTuple : IIrrational, IIrrationalApproximate, IIrrationalSum, IIrrationalComplex
	{
		IIrrationalInteger coefficient1 {get;}
		IIrrationalInteger coefficient2 {get;}
		IIrrationalInteger radicant1 {get;}
		IIrrationalInteger radicant2 {get;}
		IIrrationalInteger radPow1 {get;}
		IIrrationalInteger radPow2 {get;}
		IIrrationalInteger root1 {get;}
		IIrrationalInteger root2 {get;}
		IIrrationalInteger denominator {get;}
	}
}
