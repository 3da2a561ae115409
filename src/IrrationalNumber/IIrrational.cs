/*
 * Declares the arithmetic, bitwise, trigonometric, rounding, logarithmic and combinatorial
 * operations that the number kinds in this namespace share. Every member except the three
 * predicates returns an Irrational, so the result of one call can feed straight into the next.
 * Binary operations take their second operand as an Irrational.
 */
namespace IrrationalNumber
{
	public interface IIrrational
	{
		Irrational And(Irrational value);
		Irrational Abs ();
		Irrational Acos ();
		/// <summary>
		/// Each trigonometric operation here and below has a paired form with the _d suffix, and
		/// both forms return Irrational.
		/// </summary>
		Irrational Acos_d ();
		Irrational Add(Irrational value);
		Irrational Asin ();
		Irrational Asin_d ();
		Irrational Atan ();
		Irrational Atan_d ();
		Irrational Atan2 (Irrational value);
		Irrational Atan2_d (Irrational value);
		Irrational Ceiling ();
		Irrational Conjugate ();
		Irrational Cos ();
		Irrational Cos_d ();
		Irrational Cosh ();
		Irrational Divide(Irrational value);
		Irrational Exp ();
		Irrational Factorial ();
		Irrational Floor ();
		Irrational GCD(Irrational value);
		Irrational Gamma();
		Irrational Invert();
		bool IsInfinity();
		bool IsNaN();
		bool IsZero();
		Irrational LCM(Irrational value);
		Irrational Log ();
		/// <summary>
		/// This overload takes the logarithm base as an Irrational operand; the parameterless Log
		/// and Log10 take no base argument.
		/// </summary>
		Irrational Log (Irrational Base);
		Irrational Log10 ();
		Irrational LShift(Irrational value);
		Irrational Magnitude ();
		Irrational Max(Irrational value);
		Irrational Min(Irrational value);
		Irrational Multiply(Irrational value);
		Irrational Nand(Irrational value);
		Irrational NCR(Irrational value);
		Irrational Negate();
		Irrational Nor(Irrational value);
		Irrational Not();
		Irrational NPR(Irrational value);
		Irrational Phase();
		Irrational Or(Irrational value);
		Irrational Pow(Irrational value);
		Irrational Round();
		Irrational Sign();
		Irrational Sin ();
		Irrational Sin_d ();
		Irrational Sinh ();
		Irrational Sqrt ();
		Irrational RShift(Irrational value);
		Irrational Subtract(Irrational value);
		Irrational Tan();
		Irrational Tan_d();
		Irrational Tanh ();
		Irrational ToApproximate();
		Irrational Truncate();
		Irrational Xnor(Irrational value);
		Irrational Xor(Irrational value);
	}
}
