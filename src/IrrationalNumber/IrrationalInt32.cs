/*
 * Holds a 32-bit signed integer, also stored as a long through the IrrationalInt64 constructor.
 * Binary operations act here only when the operand is IIrrationalInt32, which IrrationalInt16 and
 * IrrationalInt8 instances are through inheritance, and they compute in Int32. Other operands go
 * to the IrrationalInt64 override. Narrower types pass their mismatched operations up here, so an
 * Int16 plus an Int32 yields an IrrationalInt32.
 */
using System;

namespace IrrationalNumber {
	[Serializable] public class IrrationalInt32: IrrationalInt64, IIrrationalInt32 {
		private Int32 _value;
		protected IrrationalInt32(Int32 value) : base(value) { _value = value; }
		public static Irrational Create(Int32 value) {
			return new IrrationalInt32(value);
		}
		public Int32 Int32 { get { return _value; } }
		public override Irrational Add(Irrational value) {
			// Int32 arithmetic wraps in the default unchecked context: Int32.MaxValue + 1 gives
			// Int32.MinValue.
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value + ((IIrrationalInt32) value).Int32);
			return base.Add(value);
		}
		public override Irrational And(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value & ((IIrrationalInt32) value).Int32);
			return base.And(value);
		}
		public override Irrational Divide(Irrational value) {
			// When IsZero() reports the divisor as zero, the call goes on to IrrationalInt64.
			// Otherwise the quotient truncates toward zero.
			if ((value is IIrrationalInt32) && !value.IsZero()) return IrrationalInt32.Create(_value / ((IIrrationalInt32) value).Int32);
			return base.Divide(value);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			return allowBased && _value == 0;
		}
		public override Irrational LShift(Irrational value) {
			// The long count is cast to int, and C# masks an int shift count to its low five bits,
			// so shifting 1 by 32 gives 1.
			if (value is IIrrationalInt64) return IrrationalInt32.Create(_value << (Int32) ((IIrrationalInt64) value).Int64);
			return base.LShift(value);
		}
		public override Irrational Multiply(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value * ((IIrrationalInt32) value).Int32);
			return base.Multiply(value);
		}
		public override Irrational Nand(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(~(_value & ((IIrrationalInt32) value).Int32));
			return base.Nand(value);
		}
		public override Irrational Negate() {
			// Negating Int32.MinValue wraps back to itself.
			return IrrationalInt32.Create(-_value);
		}
		public override Irrational Nor(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(~(_value | ((IIrrationalInt32) value).Int32));
			return base.Nor(value);
		}
		public override Irrational Not() {
			return IrrationalInt32.Create(~_value);
		}
		public override Irrational Or(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value | ((IIrrationalInt32) value).Int32);
			return base.Or(value);
		}
		public static new Irrational Parse(String value) {
			// Hex and binary text are read as 32-bit two's complement, so "0xFFFFFFFF" gives -1.
			// Out-of-range text throws.
			if (value.StartsWith("0b")) return IrrationalInt32.Create(Convert.ToInt32(value.Substring(2), 2));
			if (value.StartsWith("0x")) return IrrationalInt32.Create(Convert.ToInt32(value.Substring(2), 16));
			return IrrationalInt32.Create(Convert.ToInt32(value, 10));
		}
		public override Irrational RShift(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt32.Create(_value >> (Int32) ((IIrrationalInt64) value).Int64);
			return base.RShift(value);
		}
		public override Irrational Subtract(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value - ((IIrrationalInt32) value).Int32);
			return base.Subtract(value);
		}
		public override String ToString() {
			return _value.ToString();
		}
		public override String ToString(Int32 Base, Boolean prefix) {
			if (Base == 2) {
				// The unsigned cast prints negatives in two's complement, so -1 becomes FFFFFFFF.
				return (prefix ? "0b" : "") + Convert.ToString((UInt32) _value, 2);
			}
			if (Base == 10) {
				return Convert.ToString(_value, 10);
			}
			if (Base == 16) {
				return (prefix ? "0x" : "") + Convert.ToString((UInt32) _value, 16).ToUpper();
			}
			throw new Exception();
		}
		public static new Boolean TryParse(String value, out Irrational outVal) {
			try {
				outVal = IrrationalInt32.Parse(value);
				return true;
			} catch {
				// A failed parse reports NaN alongside false.
				outVal = Irrational.NaN;
				return false;
			}
		}
		public override Irrational Xnor(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(~(_value ^ ((IIrrationalInt32) value).Int32));
			return base.Xnor(value);
		}
		public override Irrational Xor(Irrational value) {
			if (value is IIrrationalInt32) return IrrationalInt32.Create(_value ^ ((IIrrationalInt32) value).Int32);
			return base.Xor(value);
		}
	}
}
