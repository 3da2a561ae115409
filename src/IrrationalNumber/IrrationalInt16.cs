/*
 * Holds a 16-bit signed integer and also passes it to the IrrationalInt32 and IrrationalInt64
 * constructors, so the wider views see the same number. Each binary operation acts here only when
 * the operand is IIrrationalInt16, which IrrationalInt8 instances are through inheritance. It
 * computes in int and casts back to Int16, so results wrap at 16 bits. Any other operand falls to
 * the IrrationalInt32 override and then to wider types, so mixing widths yields the wider type.
 */
using System;

namespace IrrationalNumber {
	[Serializable] public class IrrationalInt16: IrrationalInt32, IIrrationalInt16 {
		private Int16 _value;
		protected IrrationalInt16(Int16 value) : base(value) { _value = value; }
		public static Irrational Create(Int16 value) {
			return new IrrationalInt16(value);
		}
		public Int16 Int16 { get { return _value; } }
		public override Irrational Add(Irrational value) {
			// 32767 + 1 is computed as the int 32768, and the cast gives -32768 in the default
			// unchecked context.
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value + ((IIrrationalInt16) value).Int16));
			return base.Add(value);
		}
		public override Irrational And(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value & ((IIrrationalInt16) value).Int16));
			return base.And(value);
		}
		public override Irrational Divide(Irrational value) {
			// When IsZero() reports the divisor as zero, the call passes to the wider types
			// instead. Integer division truncates toward zero, so -7 / 2 gives -3.
			if ((value is IIrrationalInt16) && !value.IsZero()) return IrrationalInt16.Create((Int16) (_value / ((IIrrationalInt16) value).Int16));
			return base.Divide(value);
		}
		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased) {
			return allowBased && _value == 0;
		}
		public override Irrational LShift(Irrational value) {
			// Any integer-width type can be the shift count, narrowed to Int32. The cast keeps
			// only the low 16 bits of the result, so 1 << 16 gives 0.
			if (value is IIrrationalInt64) return IrrationalInt16.Create((Int16) (_value << (Int32) ((IIrrationalInt64) value).Int64));
			return base.LShift(value);
		}
		public override Irrational Multiply(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value * ((IIrrationalInt16) value).Int16));
			return base.Multiply(value);
		}
		public override Irrational Nand(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) ~(_value & ((IIrrationalInt16) value).Int16));
			return base.Nand(value);
		}
		public override Irrational Negate() {
			// Negating -32768 gives 32768 as an int, which casts back to -32768.
			return IrrationalInt16.Create((Int16) (-_value));
		}
		public override Irrational Nor(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) ~(_value | ((IIrrationalInt16) value).Int16));
			return base.Nor(value);
		}
		public override Irrational Not() {
			return IrrationalInt16.Create((Int16) ~_value);
		}
		public override Irrational Or(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value | ((IIrrationalInt16) value).Int16));
			return base.Or(value);
		}
		public static new Irrational Parse(String value) {
			// A "0b" or "0x" prefix selects base 2 or 16, read as 16-bit two's complement, so
			// "0xFFFF" gives -1. Other text is parsed as decimal, and malformed or out-of-range
			// input throws.
			if (value.StartsWith("0b")) return IrrationalInt16.Create(Convert.ToInt16(value.Substring(2), 2));
			if (value.StartsWith("0x")) return IrrationalInt16.Create(Convert.ToInt16(value.Substring(2), 16));
			return IrrationalInt16.Create(Convert.ToInt16(value, 10));
		}
		public override Irrational RShift(Irrational value) {
			if (value is IIrrationalInt64) return IrrationalInt16.Create((Int16) (_value >> (Int32) ((IIrrationalInt64) value).Int64));
			return base.RShift(value);
		}
		public override Irrational Subtract(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value - ((IIrrationalInt16) value).Int16));
			return base.Subtract(value);
		}
		public override String ToString() {
			return _value.ToString();
		}
		public override String ToString(Int32 Base, Boolean prefix) {
			if (Base == 2) {
				// Bases 2 and 16 format the unsigned reinterpretation, so -1 prints as 0xFFFF.
				// Base 10 keeps the sign, and any other base throws.
				return (prefix ? "0b" : "") + Convert.ToString((UInt16) _value, 2);
			}
			if (Base == 10) {
				return Convert.ToString(_value, 10);
			}
			if (Base == 16) {
				return (prefix ? "0x" : "") + Convert.ToString((UInt16) _value, 16).ToUpper();
			}
			throw new Exception();
		}
		public static new Boolean TryParse(String value, out Irrational outVal) {
			try {
				outVal = IrrationalInt16.Parse(value);
				return true;
			} catch {
				outVal = Irrational.NaN;
				return false;
			}
		}
		public override Irrational Xnor(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) ~(_value ^ ((IIrrationalInt16) value).Int16));
			return base.Xnor(value);
		}
		public override Irrational Xor(Irrational value) {
			if (value is IIrrationalInt16) return IrrationalInt16.Create((Int16) (_value ^ ((IIrrationalInt16) value).Int16));
			return base.Xor(value);
		}
	}
}
