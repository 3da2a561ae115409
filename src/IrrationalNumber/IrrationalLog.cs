/*
 * Holds an exact value (numerator/denominator)·log_lbase(nExp/dExp) with an integer base. It is
 * normalised like the natural-log term: the argument is at least 1, the sign sits in the
 * coefficient, and powers of primes below 64 are pulled out of the argument. Create rejects base 1
 * and zero denominators and routes negative arguments or bases to a complex result. After
 * construction, it folds log_b(b) to its coefficient and log_b(n) for n below b to a reciprocal
 * integer when possible. Sums and quotients stay exact only between terms of the same base; other
 * cases become IrrationalSum or doubles.
 */
using System;
using System.Numerics;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalLog : IrrationalTerm, IIrrationalLog
	{
		long _numerator, _denominator, _nExp, _dExp, _lbase;
		private IrrationalLog(long numerator, long denominator, long nExp, long dExp, long lbase)
		{
			_lbase = lbase;
			long gcd_val = get_gcd(numerator, denominator);
			this._numerator = numerator / gcd_val;
			this._denominator = denominator / gcd_val;

			this._numerator = checked(this._numerator * Math.Sign(_denominator));
			this._denominator = checked(this._denominator * Math.Sign(_denominator));

            // Uses log_b(a/c) = -log_b(c/a): an argument below 1 is flipped by negating the
            // coefficient and swapping the parts below.
            if (dExp > nExp)
				this._numerator = checked(this._numerator * -1);

			gcd_val = get_gcd(nExp, dExp);
			this._nExp = Math.Max(nExp, dExp) / gcd_val;
			this._dExp = Math.Min(nExp, dExp) / gcd_val;

			this._nExp = checked(this._nExp * Math.Sign(_dExp));
			this._dExp = checked(this._dExp * Math.Sign(_dExp));

			// Each exact p-th root of both parts applies log_b(r^p) = p·log_b r, moving p into the
			// coefficient or cancelling it from the denominator. For example, log(8, 2) becomes
			// 3·log(2, 2), which Create then folds to 3.
			foreach (long prime in primes)
			{
				if (prime >= 64)
					return;


				long root, root2;
				while ((root = get_integer_root(_nExp, prime)) > 0 && (root2 = get_integer_root(_dExp, prime)) > 0)
				{
					if (_denominator % prime == 0)
					{
						_denominator /= prime;

						_nExp = root;
						_dExp = root2;
					}
					else
					{
						_numerator = checked(_numerator * prime);
						_nExp = root;
						_dExp = root2;
					}
				}
			}
		}

		public static Irrational Create(long numerator, long denominator, long nExp, long dExp, long lbase)
		{
            try
            {


				// Zero denominators, base 1 and a zero dExp have no logarithm; a zero argument
				// gives a signed infinity.
				if (denominator == 0)
					return NaN;
				else if (lbase == 1)
					return NaN;
				else if (dExp == 0)
					return NaN;
				else if (nExp == 0)
					return IrrationalApproximate.Create(numerator * double.NegativeInfinity / denominator);
				else if (numerator == 0)
					return Zero;
				if (nExp == dExp)
					return Zero;

				// For a negative argument or negative base, the complex logarithm in that base is
				// scaled by the coefficient and returned as a complex value.
				if (Math.Sign(nExp) != Math.Sign(dExp) || lbase < 0)
				{
					var val = ComplexNumber.Complex.Log(new ComplexNumber.Complex(IrrationalRational.Create(nExp, dExp), Zero), IrrationalInteger.Create(lbase));
					val *= (ComplexNumber.Complex)IrrationalRational.Create(numerator, denominator);
					return IrrationalComplex.Create(val.Real, val.Imaginary);
				}


				IrrationalLog log = new IrrationalLog(numerator, denominator, nExp, dExp, lbase);


				// log_b(b) = 1, leaving only the coefficient.
				if (log._nExp == log._lbase && log._dExp == 1)
					return (Irrational)log.coefficient;
				else if (log._nExp < log._lbase && log._dExp == 1)
				{
					// Uses log_b(n) = 1/log_n(b). If log_n(b) reduces to an integer k, the result
					// is coefficient/k; for example, log(2, 8) with k = 3 gives 1/3.
					if (Create(1, 1, log._lbase, 1, log._nExp) is IrrationalInteger root)
						return log.coefficient.Divide(root); 
				}
				return log;
			} catch (OverflowException)
            {
				return IrrationalApproximate.Create(numerator * Math.Log((double)nExp / dExp, lbase) / denominator);
            }
		}

		public override double approximate => _numerator * Math.Log((double)_nExp / _dExp, _lbase) / _denominator;

		public IIrrationalRational coefficient => (IIrrationalRational)IrrationalRational.Create(_numerator, _denominator);

		public IIrrationalRational exponent => (IIrrationalRational)IrrationalRational.Create(_nExp, _dExp);

        #region operators

        public override Irrational Add(Irrational value)
        {
			// Only logs with the same base combine. Equal arguments add coefficients, and c1·log
			// x1 + c2·log x2 = log(x1^c1·x2^c2) when that product is rational.
			if (value is IIrrationalLog log && log.lbase.integer == _lbase)
			{
				#region same exponent
				if (_nExp == log.exponent.numerator && _dExp == log.exponent.denominator)
				{
					if ((Irrational)coefficient + (Irrational)log.coefficient is IIrrationalRational rational)
						return Create(rational.numerator, rational.denominator, _nExp, _dExp, lbase.integer);
				}
				#endregion
				#region exponent = coefficient
				if (exponent.Pow((Irrational)coefficient) * log.exponent.Pow((Irrational)log.coefficient) is IIrrationalRational rat)
					return Create(1, 1, rat.numerator, rat.denominator, lbase.integer);
				#endregion
			}

			return IrrationalSum.Create(value, this);
		}

        public override Irrational Divide(Irrational value)
        {
			if (value is IIrrationalLog log)
			{
                #region same exponent
                if (log.exponent.numerator == exponent.numerator && log.exponent.denominator == exponent.denominator && log.lbase.integer == _lbase)
					return (Irrational)coefficient / (Irrational)log.coefficient;
				#endregion
				#region log base exponent
				try
				{
					// log_b x / log_b n with integer n is log_n x, so log(3, 2) / log(5, 2)
					// becomes log(3, 5). Any exception here is swallowed, and the general path
					// below is used.
					if (_lbase == log.lbase.integer &&  log.exponent.denominator == 1)
						return checked(Create(coefficient.numerator * log.coefficient.denominator, coefficient.denominator * log.coefficient.numerator, exponent.numerator, exponent.denominator, log.exponent.numerator));

				}
				catch
				{

				}
				#endregion
			}
			return this * value.Invert();
		}

        public override Irrational Invert()
		{
			// For an integer argument above 1, 1/log_b n = log_n b with the coefficient inverted,
			// so the inverse of log(3, 2) is log(2, 3). Otherwise the result is a double.
			if (_dExp == 1 && _nExp > 1)
				return Create(_denominator, _numerator, _lbase, 1, _nExp);
			return IrrationalApproximate.Create(1 / approximate);
		}

		public IIrrationalInteger lbase => (IIrrationalInteger)IrrationalInteger.Create(_lbase);

		public override Irrational Multiply(Irrational value)
        {
			if (value is IrrationalComplex)
				return value.Multiply(this);

			try
			{
				if (value is IIrrationalRational rational)
					return checked(Create(_numerator * rational.numerator, _denominator * rational.denominator, _nExp, _dExp, _lbase));
			}
			catch (OverflowException) { }

			return IrrationalApproximate.Create(approximate * value.approximate);
		}

        public override Irrational Negate()
        {
            try
            {
				return Create(checked(-_numerator), _denominator, _nExp, _dExp, _lbase);
			}
			catch { }


			return IrrationalApproximate.Create(-approximate);
		}
        public override Irrational Sign() => _numerator >= 0 ? One : NegativeOne;

        public override Irrational Subtract(Irrational value)
        {
			// Subtracting another log adds its negation, so the same-base check in Add still
			// applies.
			if (value is IIrrationalLog log)
				return Add(value.Negate());

			return IrrationalSum.Create(value.Negate(), this);
		}

        #endregion
        public override string ToString()
        {
			// Output looks like "2log(3, 5)", with the argument first and the base after the
			// comma.
			string str = "";
			if (_numerator == -1)
				str += "-";
			else if (_numerator != 1)
				str += _numerator.ToString();
			else
				str ??= "";

			str += "log(";
			str += _nExp.ToString();
			if (_dExp != 1)
				str += "/" + _dExp.ToString();

			str += ", "+_lbase.ToString();

			str += ")";

			if (_denominator != 1)
				str += "/" + _denominator.ToString();

			return str;
		}

    }
}
