/*
 * Holds an exact value of the form (numerator/denominator)·e^(nExp/dExp), with both fractions
 * reduced and denominators positive. Create filters degenerate inputs and turns a zero exponent
 * into a plain rational. Arithmetic stays exact when the operand shares the exponent, is rational,
 * or is another such term whose exponent sum is rational; otherwise it produces an IrrationalSum
 * or a double approximation. Checked long arithmetic raises OverflowException, which each
 * operation catches and answers with a floating value.
 */
using System;
using System.Numerics;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalExp : IrrationalTerm, IIrrationalExp
	{
		long _numerator, _denominator, _nExp, _dExp;

		/// <summary>
		/// Each fraction is divided by its gcd and then multiplied by the sign of its denominator,
		/// so (2, -4) becomes -1/2. The checked multiplies can throw OverflowException, which
		/// Create catches.
		/// </summary>
		private IrrationalExp(long numerator, long denominator, long nExp, long dExp)
		{
			long gcd_val = get_gcd(numerator, denominator);
			this._numerator = numerator / gcd_val;
			this._denominator = denominator / gcd_val;

			this._numerator = checked(this._numerator * Math.Sign(_denominator));
			this._denominator = checked(this._denominator * Math.Sign(_denominator));


			gcd_val = get_gcd(nExp, dExp);
			this._nExp = nExp / gcd_val;
			this._dExp = dExp / gcd_val;

			this._nExp = checked(this._nExp * Math.Sign(_dExp));
			this._dExp = checked(this._dExp * Math.Sign(_dExp));
		}

		public static Irrational Create(long numerator, long denominator, long nExp, long dExp)
		{
			try
			{
				if (denominator == 0)
					return NaN;
				else if (dExp == 0)
					return NaN;
				else if (numerator == 0)
					return Zero;
				// e^0 is 1, so only the rational coefficient remains.
				if (nExp == 0)
					return IrrationalRational.Create(numerator, denominator);
				else
					return new IrrationalExp(numerator, denominator, nExp, dExp);
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(numerator * Math.Exp((double)nExp / dExp) / denominator);
			}
		}

        public override double approximate => _numerator*Math.Exp((double)_nExp/_dExp) / _denominator;

		public IIrrationalRational coefficient => (IIrrationalRational)IrrationalRational.Create(_numerator, _denominator);

		public IIrrationalRational exponent => (IIrrationalRational)IrrationalRational.Create(_nExp, _dExp);

        #region operators

        public override Irrational Add(Irrational value)
        {
			if(value is IIrrationalExp exp)
            {
                #region exponent is the same
				// c1·e^k + c2·e^k = (c1+c2)·e^k. If the coefficient sum came back as an
				// approximation, the pattern fails and the later check or IrrationalSum applies.
				if (_nExp == exp.exponent.numerator && _dExp == exp.exponent.denominator)
				{
					if ((Irrational)coefficient + (Irrational)exp.coefficient is IIrrationalRational rational)
						return Create(rational.numerator, rational.denominator, _nExp, _dExp);
				}
                #endregion
                if (exponent.numerator == exp.exponent.numerator && exponent.denominator == exp.exponent.denominator)
				{
					var newCoefficient = coefficient.Add((Irrational)exp.coefficient);

					if (newCoefficient is IIrrationalRational rational)
						return Create(rational.coefficient.numerator, rational.coefficient.denominator, _nExp, _dExp);
				}
            }
			
			return IrrationalSum.Create(value, this);
		}

        public override Irrational Divide(Irrational value)
        {
			return this * value.Invert();
        }

        /// <summary>
        /// 1/(c·e^k) = (1/c)·e^(-k), so 2e^3 becomes e^-3/2.
        /// </summary>
        public override Irrational Invert()
			=> Create(_denominator, _numerator, -_nExp, _dExp);

		public override Irrational Log()
        {
			// ln(e^k) is k and ln(-e^k) is k + iπ; any other coefficient is left to the base
			// implementation.
			if (_numerator == 1 && _denominator == 1)
				return IrrationalRational.Create(_nExp, _dExp);
			if (_numerator == -1 && _denominator == 1)
				return IrrationalComplex.Create(IrrationalRational.Create(_nExp, _dExp), IrrationalPI.Create(1, 1));

			return base.Log();
		}

		public override Irrational Multiply(Irrational value)
        {
			if (value is IrrationalComplex)
				return value.Multiply(this);

			try
			{
				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.numerator, _denominator * rational.denominator, _nExp, _dExp));
				if (value is IIrrationalExp exp)
				{
					// e^a·e^b = e^(a+b): the coefficients multiply and the exponents add, so
					// 2e^(1/2)·3e^(1/3) gives 6e^(5/6).
					if (exponent.Add((Irrational)exp.exponent) is IIrrationalRational sumExponent)
						return checked(Create(_numerator * exp.coefficient.numerator, _denominator * exp.coefficient.denominator, sumExponent.numerator, sumExponent.denominator));
				}
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(approximate * value.approximate);
			}

			// Operands of other types, or exponents whose sum is not rational, are multiplied as
			// doubles.
			return IrrationalApproximate.Create(approximate * value.approximate);
		}

        public override Irrational Negate()
        {
			try
			{
				return Create(checked(-1*_numerator), _denominator, _nExp, _dExp);
			}
			catch (OverflowException) { }

			return IrrationalApproximate.Create(-approximate);
		}

        public override Irrational Pow(Irrational value)
        {
			try
			{
				if (value is IIrrationalRational rational)
				{
					// (c·e^k)^r = c^r·e^(k·r), kept exact only when c^r is rational; for example,
					// if 4^(1/2) comes back as 2, then (4e^2)^(1/2) gives 2e.
					if (coefficient.Pow(value) is IIrrationalRational newC)
						return checked(Create(newC.numerator, newC.denominator, _nExp * rational.numerator, _dExp * rational.denominator));
				}
			}
			catch (OverflowException) { }
			return base.Pow(value);
        }

        public override Irrational Sign() => _numerator >= 0 ? One : NegativeOne;

        public override Irrational Subtract(Irrational value)
        {
			// Same-exponent subtraction mirrors Add; otherwise the negated operand joins this term
			// in an IrrationalSum.
			if (value is IIrrationalExp other && exponent.numerator == other.exponent.numerator && exponent.denominator == other.exponent.denominator)
			{
				if(coefficient.Subtract((Irrational)other.coefficient) is IIrrationalRational newCoefficient)
					return Create(newCoefficient.coefficient.numerator, newCoefficient.coefficient.denominator, _nExp, _dExp);
			}
			return IrrationalSum.Create(value.Negate(), this);

		}

        #endregion
        public override string ToString()
        {
			// Builds text such as "-e^(1/2)/3" or "2e^3". A coefficient numerator of 1 prints
			// nothing, -1 prints only the sign, and an exponent of 1 prints no power.
			string str = "";
			if (_numerator == -1)
				str += "-";
			else if (_numerator != 1)
				str += _numerator.ToString();
			else
				str ??= "";

			str += "e";

			if (_dExp == 1)
			{
				if (_nExp != 1)
					str += "^" + _nExp.ToString();
			}
			else
				str += "^(" + _nExp.ToString() + "/" + _dExp.ToString() + ")";

			if(_denominator !=1)
				str += "/" + _denominator.ToString();
			
				return str;
        }
	}
}
