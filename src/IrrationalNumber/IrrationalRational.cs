/*
 * Holds an exact fraction of two longs, reduced and with a positive denominator, and is the base
 * case the other term types fall back to. Create maps a zero denominator to infinities or NaN and
 * hands whole numbers to IrrationalInteger, so an instance it returns has a denominator above 1.
 * Arithmetic with another rational uses cross-multiplication in checked context and turns to
 * doubles on overflow. Other operand types are handed the operation so their own rules apply.
 */
using System;
using System.Numerics;
using static IrrationalNumber.Irrational;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalRational : IrrationalTerm, IIrrationalRational
	{
		long _numerator, _denominator;

        #region Constructors

        private IrrationalRational(long numerator, long denominator)
		{
			long gcd_val = get_gcd(numerator, denominator);
			this._numerator = numerator / gcd_val;
			this._denominator = denominator / gcd_val;

			this._numerator = checked(this._numerator * Math.Sign(_denominator));
			this._denominator = checked(this._denominator * Math.Sign(_denominator));

		}

        #endregion

		#region Create

		public static Irrational Create(long numerator, long denominator)
        {
			// A zero denominator follows the numerator sign: 1/0 is +∞, -1/0 is −∞ and 0/0 is NaN.
			if(denominator == 0)
            {
				if (numerator > 0)
					return PositiveInfinity;
				else if (numerator < 0)
					return NegativeInfinity;
				else
					return NaN;
            }
			else if (numerator == 0)
				return Zero;
			try
			{
				var rational = new IrrationalRational(numerator, denominator);
				// A fraction that reduces to denominator 1, such as 6/3, is returned as an integer
				// of value 2.
				if (rational._denominator == 1)
					return IrrationalInteger.Create(rational._numerator);
				return rational;
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create((double)numerator / denominator);
			}
			catch (TimeoutException)
			{
				// A TimeoutException during construction is also answered with a double.
				return IrrationalApproximate.Create((double)numerator / denominator);
			}
		}

		#endregion

		public override double approximate => (double)_numerator / _denominator;

		public IIrrationalRational coefficient => this;

		public long denominator => _denominator;

		public long numerator => _numerator;

		/// <summary>
		/// These members present the fraction as a radical with radicant 1 and root 1, that is, the
		/// plain rational itself.
		/// </summary>
		public IIrrationalInteger radicant => (IIrrationalInteger)Irrational.One;

		public IIrrationalInteger radPow => (IIrrationalInteger)Irrational.One;

		public IIrrational radicantToPow => Irrational.One;

		public long root => 1;

        #region operators

        public override Irrational Add(Irrational value)
        {
			try
			{
				if(value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.denominator + rational.numerator * _denominator, _denominator * rational.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate + value.approximate);
			}
			// For a non-rational operand, addition is commutative, so the operand's own Add
			// decides; a π or e term, for example, turns this into an IrrationalSum.
			return value.Add(this);
        }

        public override Irrational Divide(Irrational value) => value.Invert() * this;
        
        public override Irrational Invert()
			=> Create(_denominator, _numerator);

		public override Irrational Multiply(Irrational value)
        {
			try
			{
				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.numerator, _denominator * rational.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate * value.approximate);
			}
			return value.Multiply(this);
        }

        public override Irrational Negate()
		{
			try
			{
				return Create(checked(-1 * _numerator), _denominator);
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(-(double)_numerator / _denominator);
			}
		}

        public override Irrational Pow(Irrational value)
        {
			// (a/b)^v = a^v / b^v. If either integer power only has an approximate result, the
			// base implementation is used instead.
			var numeratorPower = (IrrationalInteger.Create(_numerator).Pow(value));
			if (!(numeratorPower is IrrationalApproximate))
			{
				var denominatorPower = (IrrationalInteger.Create(_denominator).Pow(value));
				if (!(denominatorPower is IrrationalApproximate))
					return numeratorPower.Divide(denominatorPower);
			}
			return base.Pow(value);
        }
        
        public override Irrational Sign() => _numerator >= 0 ? One : NegativeOne;

        public override Irrational Subtract(Irrational value)
        {
			try
			{
				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.denominator - rational.numerator * _denominator, _denominator * rational.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate - value.approximate);
			}
			// For a non-rational operand, a − v is computed as (−v) + a by the operand's own
			// rules.
			return value.Negate().Add(this);
		}
        #endregion

        public override string ToString()
        {
			// Always prints both parts, for example "3/4" or "-1/2".
			return _numerator.ToString() + "/" + _denominator.ToString();
        }
	}
}
