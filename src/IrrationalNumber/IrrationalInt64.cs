/*
 * Root of the fixed-width integer family: it holds a long that narrower subclasses fill through
 * their constructors, and exposes it as a double approximation. Operations between two
 * IIrrationalInt64 operands stay in Int64 with wrapping arithmetic. Arithmetic with any other kind
 * of number converts this value to an IrrationalApproximate and lets that type finish. Unmatched
 * bitwise and shift operations go to IrrationalTerm. Rounding operations give an exact
 * IrrationalInteger, while Abs, Invert, real and UnBase give approximate values.
 */
using System;

namespace IrrationalNumber {
	[Serializable] public class IrrationalInt64: IrrationalTerm, IIrrationalInt64 {
		private Int64 _value;
		protected IrrationalInt64(Int64 value) { _value = value; }
		public static Irrational Create(Int64 value) {
			return new IrrationalInt64(value);
		}
		public override double approximate { get { return _value; } }
		/// <summary>
		/// The real part is an approximate value, not an exact integer.
		/// </summary>
		public override Irrational real { get { return IrrationalApproximate.Create(this.approximate); } }
		public Int64 Int64 { get { return _value; } }
		public override Irrational Abs() {
			// Even for an integer the result is approximate: -5 gives 5.0.
			return IrrationalApproximate.Create(Math.Abs(approximate));
		}
		public override Irrational Add(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value + ((IIrrationalInt64) value).Int64);
			// 7 + 0.5 becomes 7.0 + 0.5, handled by IrrationalApproximate.
			return IrrationalApproximate.Create(this.approximate) + value;
		}
		public override Irrational And(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value & ((IIrrationalInt64) value).Int64);
			return base.And(value);
		}
		public override Irrational Divide(Irrational value) {
			// A divisor that IsZero() reports as zero also goes to double division, so 5 / 0 gives
			// positive infinity instead of throwing.
			if ((value is IIrrationalInt64) && !value.IsZero()) return IrrationalInt64.Create(_value / ((IIrrationalInt64) value).Int64);
			return IrrationalApproximate.Create(this.approximate) / value;

		}
		public override Irrational Ceiling() {
			// The value is already whole, so Ceiling, Floor, Round and Truncate all return it
			// unchanged as an exact IrrationalInteger.
			return IrrationalInteger.Create(_value);
		}
		public override Irrational Floor() {
			return IrrationalInteger.Create(_value);
		}
		public override Irrational Invert() {
			// Double division means 0 inverts to positive infinity.
			return IrrationalApproximate.Create(1 / approximate);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			return allowBased && _value == 0;
		}
		public override Irrational LShift(Irrational value) {
			// C# masks a long shift count to six bits, so shifting by 64 leaves the value
			// unchanged.
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value << (Int32) ((IIrrationalInt64) value).Int64);
			return base.LShift(value);
		}
		public override Irrational Multiply(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value * ((IIrrationalInt64) value).Int64);
			return IrrationalApproximate.Create(this.approximate) * value;
		}
		public override Irrational Nand(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(~(_value & ((IIrrationalInt64) value).Int64));
			return base.Nand(value);
		}
		public override Irrational Negate() {
			// long.MinValue negates to itself.
			return IrrationalInt64.Create(-_value);
		}
		public override Irrational Nor(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(~(_value | ((IIrrationalInt64) value).Int64));
			return base.Nor(value);
		}
		public override Irrational Not() {
			return IrrationalInt64.Create(~_value);
		}
		public override Irrational Or(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value | ((IIrrationalInt64) value).Int64);
			return base.Or(value);
		}
		public static Irrational Parse(String value) {
			// "0x" and "0b" text is read as 64-bit two's complement. Bad text throws, which
			// TryParse turns into false.
			if (value.StartsWith("0b")) return IrrationalInt64.Create(Convert.ToInt64(value.Substring(2), 2));
			if (value.StartsWith("0x")) return IrrationalInt64.Create(Convert.ToInt64(value.Substring(2), 16));
			return IrrationalInt64.Create(Convert.ToInt64(value, 10));
		}
		public override Irrational Round() {
			return IrrationalInteger.Create(_value);
		}
		public override Irrational RShift(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value >> (Int32) ((IIrrationalInt64) value).Int64);
			return base.RShift(value);
		}
		public override Irrational Subtract(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value - ((IIrrationalInt64) value).Int64);
			return IrrationalApproximate.Create(this.approximate) - value;
		}
		public override String ToString() {
			return _value.ToString();
		}
		public String ToString(Int32 Base) {
			// Defaults to including the 0b or 0x prefix.
			return ToString(Base, true);
		}
		public virtual String ToString(Int32 Base, Boolean prefix) {
			if (Base == 2) {
				// Convert.ToString in base 2 or 16 already prints negative longs in two's
				// complement, so no unsigned cast is needed. Subclasses override this to use their
				// own width.
				return (prefix ? "0b" : "") + Convert.ToString(_value, 2);
			}
			if (Base == 10) {
				return Convert.ToString(_value, 10);
			}
			if (Base == 16) {
				return (prefix ? "0x" : "") + Convert.ToString(_value, 16).ToUpper();
			}
			// Only bases 2, 10 and 16 are accepted.
			throw new Exception();
		}
		public override Irrational Truncate() {
			return IrrationalInteger.Create(_value);
		}
		public override Irrational UnBase() {
			return IrrationalApproximate.Create(this.approximate);
		}
		public static Boolean TryParse(String value, out Irrational outVal) {
			try {
				outVal = IrrationalInt64.Parse(value);
				return true;
			} catch {
				// Any parse failure yields NaN and false.
				outVal = Irrational.NaN;
				return false;
			}
		}
		public override Irrational Xnor(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(~(_value ^ ((IIrrationalInt64) value).Int64));
			return base.Xnor(value);
		}
		public override Irrational Xor(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt64.Create(_value ^ ((IIrrationalInt64) value).Int64);
			return base.Xor(value);
		}
	}
}
