/*
 * Represents a boolean as an 8-bit integer holding 1 or 0, so it still works wherever the integer
 * base type is expected. Logic operators between two booleans are computed directly on the stored
 * bool, and any other operand goes to the base versions. Parsing accepts true/false words or a 0/1
 * numeric string.
 */
using System;
using System.Numerics;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalBool : IrrationalInt8, IIrrationalBool
	{
		bool _value;

		/// <summary>
		/// The base receives 1 for true and 0 for false, so integer behaviour inherited from the
		/// base sees the same value as _value.
		/// </summary>
		protected IrrationalBool(bool value) : base(value ? (sbyte)1 : (sbyte)0)
		{
			this._value = value;
		}

		public static Irrational Create(bool value)
		{
			return new IrrationalBool(value);
		}

		public bool Bool => _value;

		public override Irrational And(Irrational value)
		{
			// The result is a new boolean only when both operands are booleans; mixing with a
			// non-boolean uses the base implementation. The other logic operators below follow the
			// same split.
			if (value is IIrrationalBool a)
				return Create(_value && a.Bool);
			else
				return base.And(value);
		}

		public override bool IsZero(bool allowApproximate, bool allowPerfect, bool allowBased)
		{
			// Reports zero only when based values are allowed and the flag is false; the
			// approximate and perfect flags are not consulted.
			return allowBased ? !_value : false;
		}

		public override Irrational Nand(Irrational value)
		{
			if (value is IIrrationalBool a)
				return Create(!_value || !a.Bool);
			else
				return base.Nand(value);
		}

		public override Irrational Nor(Irrational value)
		{
			if (value is IIrrationalBool a)
				return Create(!_value && !a.Bool);
			else
				return base.Nor(value);
		}

		public override Irrational Not()
		{
			return Create(!_value);
		}

		public override Irrational Or(Irrational value)
		{
			if (value is IIrrationalBool a)
				return Create(_value || a.Bool);
			else
				return base.Or(value);
		}

		public static Irrational Parse(string value) 
		{
			if (value == "True" || value == "true" || value == bool.TrueString)
				return Create(true);
			else if (value == "False" || value == "false" || value == bool.FalseString)
				return Create(false);
            else
            {
				// A "0b" or "0x" prefix is skipped and the rest goes to sbyte.TryParse, so "0b1"
				// and "1" both give true. Any number other than 0 or 1, or unparsable text, falls
				// through to the exception.
				var starting_letter = 0;
				if (value.StartsWith("0b"))
					starting_letter = 2;
				if (value.StartsWith("0x"))
					starting_letter = 2;

				if (sbyte.TryParse(value.Substring(starting_letter), out sbyte num))
                {
					if (num == 0)
						return Create(false);
                    else if (num == 1)
						return Create(true);
                }
                throw new Exception("Cannot parse '" + value + "' as a Bool");
            }
		}

		public override string ToString()
		{
			return _value.ToString();
		}

		public override string ToString(int Base, bool prefix)
		{
			if (prefix)
				return ToString();
			else
				return _value ? "1" : "0";
		}

		/// <summary>
		/// Any exception from Parse, including the one a null string causes at StartsWith, yields
		/// NaN and false.
		/// </summary>
		public static bool TryParse(string value, out Irrational outVal)
		{
			try
			{
				outVal = Parse(value);
				return true;
			}
			catch
            {
				outVal = NaN;
				return false;
            }
		}

		public override Irrational Xnor(Irrational value)
		{
			if (value is IIrrationalBool a)
				return Create(_value == a.Bool);
			else
				return base.Xnor(value);
		}

		public override Irrational Xor(Irrational value)
		{
			if (value is IIrrationalBool a)
				return Create(_value != a.Bool);
			else
				return base.Xor(value);
		}
	}
}
