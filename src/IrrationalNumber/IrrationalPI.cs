/*
 * Holds an exact rational multiple of π as a reduced fraction with a positive denominator. Adding,
 * subtracting or dividing by another π multiple, and scaling by a rational, stay exact through
 * cross-multiplied long arithmetic in checked context. An OverflowException, or an unsupported
 * operand, turns the result into a double approximation, except that unmatched sums and
 * differences become an IrrationalSum.
 */
using System;
using System.Numerics;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalPI : IrrationalTerm, IIrrationalPI
	{
		long _numerator, _denominator;

        #region Constructors

        private IrrationalPI(long numerator, long denominator)
		{
			long gcd_val = get_gcd(numerator, denominator);
			this._numerator = numerator / gcd_val;
			this._denominator = denominator / gcd_val;

			//normalize representation
			this._numerator = checked(this._numerator * Math.Sign(_denominator));
			this._denominator = checked(this._denominator * Math.Sign(_denominator));

		}

        #endregion
        #region Create

        public static Irrational Create(long numerator, long denominator)
        {
			try
			{
				// A zero denominator gives NaN, and a zero numerator collapses to Zero rather than
				// 0·π.
				if (denominator == 0)
					return Irrational.NaN;
				else if (numerator == 0)
					return Zero;
				else
					return new IrrationalPI(numerator, denominator);
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(numerator * Math.PI / denominator);
			}
		}

		#endregion

		public override double approximate => _numerator * Math.PI / _denominator;

		public IIrrationalRational coefficient => (IIrrationalRational)IrrationalRational.Create(_numerator, _denominator);
		#region operators

		public override Irrational Add(Irrational value)
        {
			try
			{
				// a/b·π + c/d·π = (ad + cb)/(bd)·π, so π/2 + π/3 = 5π/6; Create then reduces the
				// fraction.
				if(value is IIrrationalPI pi)
					return checked(Create(_numerator * pi.coefficient.denominator + pi.coefficient.numerator * _denominator, _denominator * pi.coefficient.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate + value.approximate);
			}
			return IrrationalSum.Create(value, this);
        }

        public override Irrational Divide(Irrational value)
        {
			try
			{
				// π cancels, so the quotient of two π multiples is plain rational, for example
				// (3π/4)/(π/2) = 3/2.
				if(value is IIrrationalPI PI)
					return checked(IrrationalRational.Create(_numerator * PI.coefficient.denominator, _denominator * PI.coefficient.numerator));

				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.denominator, _denominator * rational.numerator));

				// A complex divisor is inverted, and the complex type does the multiplication.
				if (value is IrrationalComplex complex)
				{
					return value.Invert() * this;
				}
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate / value.approximate);
			}
			return IrrationalApproximate.Create(approximate / value.approximate);
		}
        
        /// <summary>
        /// 1/π has no exact form here, so the result is a double.
        /// </summary>
        public override Irrational Invert()
			=> IrrationalApproximate.Create(1 / approximate);
		
		public override Irrational Multiply(Irrational value)
        {
			if (value is IrrationalComplex)
				return value.Multiply(this);

			try
			{
				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.numerator, _denominator * rational.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate * value.approximate);
			}
			return IrrationalApproximate.Create(approximate * value.approximate);
		}

        public override Irrational Negate() => Create(-_numerator, _denominator);
        
        /// <summary>
        /// Sign comes from the numerator alone because the denominator is kept positive; Create
        /// returns Zero before an instance with numerator 0 could exist.
        /// </summary>
        public override Irrational Sign() => _numerator >= 0 ? One : NegativeOne;

        public override Irrational Subtract(Irrational value)
		{
			try
			{
				if (value is IIrrationalPI pi)
					return checked(Create(_numerator * pi.coefficient.denominator - pi.coefficient.numerator * _denominator, _denominator * pi.coefficient.denominator));
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate - value.approximate);
			}
			return IrrationalSum.Create(value.Negate(), this);
		}

        #endregion
        public override string ToString()
        {
			string str = "";
			// Produces text such as "-π", "3π/4" or "π/2".
			if (_numerator == -1)
				str += "-";
			else if (_numerator != 1)
				str += _numerator.ToString();
			else
				str ??= "";

			str += "π";

			if(_denominator !=1)
				str += "/" + _denominator.ToString();

			return str;
		}
    }
}
