/*
 * Stores a percentage as its fraction of a whole. Create(value) divides by 100, and Create(value,
 * total) stores value/total, so 30 of 120 is kept as 1/4. ToString multiplies by 100 again and
 * shows "25%". Arithmetic, inversion, negation and UnBase all act on the stored fraction.
 */
using System;

namespace IrrationalNumber {
	///<summary>A value marked as a percentage; it computes as its actual value (50 % is 1/2).</summary>
	[Serializable] public class IrrationalPercent: IrrationalTerm, IIrrationalPercent {
		private Irrational _value;
		private IrrationalPercent(Irrational value) { _value = value; }
		public static Irrational Create(Irrational value) {
			return new IrrationalPercent(value / IrrationalInteger.Create(100));
		}
		public static Irrational Create(Irrational value, Irrational total) {
			return new IrrationalPercent(value / total);
		}
		public override double approximate { get { return _value.approximate; } }
		public Irrational actualValue { get { return _value; } }
		public override Irrational Add(Irrational value) {
			// The underlying value's result is returned as is, so the percent marking does not
			// survive any arithmetic.
			return _value.Add(value);
		}
		public override Irrational Invert() {
			return _value.Invert();
		}
		public override Irrational Multiply(Irrational value) {
			return _value.Multiply(value);
		}
		public override Irrational Negate() {
			return _value.Negate();
		}
		public override string ToString() {
			return (_value * IrrationalInteger.Create(100)).ToString() + "%";
		}
		public override Irrational UnBase() {
			return _value;
		}
	}
}
