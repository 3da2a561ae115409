/*
 * Represents (numerator/denominator)·√T for a square-root tuple T = (a√x + b√y)/d, with the sign
 * carried in the numerator. The constructor moves T's denominator outside the radical and pulls a
 * square factor of T's coefficient gcd out as well. Create adds the zero, negative-radicand and
 * denesting cases around it. Arithmetic stays exact while coefficients stay rational and radicant
 * products stay square-root tuples; otherwise it falls back to a double approximation.
 */
using System;

namespace IrrationalNumber
{
    [Serializable()]
    public class IrrationalTupleSqrt : IrrationalTerm, IIrrationalTupleSqrt
    {
        private long _numerator;
        private long _denominator;
        private IrrationalSqrtTuple _radicant;

        /// <summary> constructor</summary>
        protected IrrationalTupleSqrt(long numerator, long denominator, IrrationalSqrtTuple radicant)
            : base()
        {
            _radicant = radicant;
            _numerator = numerator;
            _denominator = denominator;
            // √(A/d) equals √(A·d)/d, so the outer denominator is multiplied by d and the radicant
            // by d². For example, √((√2+√3)/2) becomes √(2√2+2√3)/2. If the product is no longer
            // an IrrationalSqrtTuple, the cast throws and Create returns an approximation.
            if (_denominator < 0)
            {
                _numerator = checked(0 - _numerator);
                _denominator = checked(0 - _denominator);
            }
            _denominator = checked(_denominator * _radicant.denominator.integer);
            _radicant = (IrrationalSqrtTuple)(_radicant * IrrationalInteger.Create(checked(_radicant.denominator.integer * _radicant.denominator.integer)));
            var numerator1 = _radicant.coefficient1.integer;
            var numerator2 = _radicant.coefficient2.integer;
            // If √gcd of the two coefficients comes back as k√m with an integer k other than 1, k²
            // is divided out of the radicant and k moves into the numerator. For example, a gcd of
            // 8 returned as 2√2 turns 8√2 + 8√3 into 2√2 + 2√3 and doubles the numerator.
            var gcd = get_gcd(numerator1, numerator2);
            if ((IrrationalSqrt.Create(1, 1, gcd) is IIrrationalSqrt irrational) && (irrational.coefficient.numerator != 1) && (irrational.coefficient.denominator == 1))
            {
                _radicant = (IrrationalSqrtTuple)(_radicant / IrrationalInteger.Create(irrational.coefficient.numerator * irrational.coefficient.numerator));
                _numerator = checked(_numerator * irrational.coefficient.numerator);
            }
            gcd = get_gcd(_numerator, _denominator);
            _numerator /= gcd;
            _denominator /= gcd;
        }

        /// <summary>create a new instance</summary>
        public static Irrational Create(long numerator, long denominator, IrrationalSqrtTuple radicant)
        {
            // The zero denominator is tested before the zero numerator, so 0/0 gives NaN.
            if (denominator == 0) return NaN;
            if (numerator == 0) return Zero;
            // A negative radicant goes to the complex square root, and the result is scaled by
            // numerator/denominator.
            if (radicant.approximate < 0)
            {
                var complex = ComplexNumber.Complex.Sqrt(new ComplexNumber.Complex(radicant, Zero));
                return (IrrationalComplex.Create(complex.Real, complex.Imaginary) * IrrationalRational.Create(numerator, denominator));
            }
            try
            {
                var result = new IrrationalTupleSqrt(numerator, denominator, radicant);
                // Once the timer has run out, the reduced but undenested value is returned,
                // skipping the costlier steps below.
                if (TimeoutTimer.TimeExceeded()) return result; // because Mult/Div might take too long
                // Denesting applies when the radicant is a√b + c, that is, when its second
                // radicant is 1. If c² − a²b has a rational root r, then with p = (c + r)/2 and s
                // = (c − r)/2, √(a√b + c) = √p + sign(a)·√s. Example: √(2√2 + 3) gives 9 − 8 = 1,
                // so p = 2, s = 1 and the result is √2 + 1.
                var radicant2 = result.radicant as IrrationalSqrtTuple; if (radicant2.radicant2.radicant.integer == 1)
                {
                    // denest the nested square root
                    Irrational coefficient2, radicant2p, coefficient2p, two;
                    coefficient2 = (Irrational)radicant2.coefficient1;
                    radicant2p = (Irrational)radicant2.radicant1;
                    coefficient2p = (Irrational)radicant2.coefficient2;
                    two = IrrationalInteger.Create(2);

                    Irrational s;
                    s = (-((coefficient2p.Pow(two)) - (coefficient2.Pow(two) * radicant2p)).Sqrt() + coefficient2p) / two;
                    // If s or p is not rational, the nested form is kept.
                    if (!(s is IIrrationalRational)) return result;
                    if (TimeoutTimer.TimeExceeded()) return result;
                    var p = (((coefficient2p.Pow(two)) - (coefficient2.Pow(two) * radicant2p)).Sqrt() + coefficient2p) / two;
                    if (!(p is IIrrationalRational)) return result;
                    if (TimeoutTimer.TimeExceeded()) return result;
                    return result.coefficient.Multiply(coefficient2.Sign() * s.Sqrt() + p.Sqrt());
                }
                return result;
            }
            catch (System.OverflowException) { }
            catch (System.TimeoutException) { }
            catch (InvalidCastException) { }
            // Overflow, timeout or a failed cast ends here with numerator·√radicant/denominator as
            // a double.
            return IrrationalApproximate.Create(numerator * Math.Pow(radicant.approximate, 0.5) / denominator);
        }

        /// <summary>the coefficient of the radicant</summary>
        public IIrrationalRational coefficient
        {
            get
            {
                return IrrationalRational.Create(_numerator, _denominator) as IIrrationalRational;
            }
        }
        /// <summary>the radicant of the numerator</summary>
        public IIrrationalTuple radicant
        {
            get { return _radicant; }
        }
        /// <summary>get approximate</summary>
        public override double approximate
        {
            get
            {
                return _numerator * Math.Pow(_radicant.approximate, 0.5) / _denominator;
            }
        }
        /// <summary>addition</summary>
        public override Irrational Add(Irrational value)
        {
            // Exact only for another tuple square root with an equal radicant and a rational
            // coefficient sum, e.g. (1/2)√T + (1/3)√T = (5/6)√T; any other operand gives a double
            // sum.
            if (value is IrrationalComplex) return value.Add(this);
            if (value.IsZero()) return this;
            try
            {
                var sum = value as IrrationalTupleSqrt; if (sum != null && (Irrational)sum.radicant == _radicant)
                {
                    if ((Irrational)coefficient + (Irrational)sum.coefficient is IIrrationalRational c)
                    {
                        return Create(c.numerator, c.denominator, _radicant);
                    }
                }
            }
            catch (OverflowException) { }
            return IrrationalApproximate.Create(approximate + value.approximate);
        }
        /// <summary>arctangent</summary>
        public override Irrational Atan()
        {
            // Lets try some combinations for slightly better results
            var z = IrrationalPI.Create(4, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(3, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(2, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(1, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-1, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-2, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-3, 10);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-4, 10);
            if (z.Tan() == this) return z;

            return IrrationalApproximate.Create(Math.Atan(approximate));
        }
        /// <summary>division</summary>
        public override Irrational Divide(Irrational value)
        {
            return Multiply(value.Invert());
        }

        /// <summary>inversion</summary>
        public override Irrational Invert()
        {
            // Uses 1/v = v/v²: this·this removes the outer root and leaves a tuple-based value
            // that can be inverted, which is then multiplied back by this.
            return this * (this * this).Invert();
        }

        /// <summary>multiplication</summary>
        public override Irrational Multiply(Irrational value)
        {
            // Cases are tried in order: a rational scales the coefficient, a square root
            // multiplies into the radicant, a tuple with roots of at most 2 goes under the
            // radical, and another tuple square root multiplies radicants. Anything that does not
            // stay exact falls through to a double product.
            if (value == Zero) return Zero;
            if (value is IrrationalComplex) return value.Multiply(this);
            try
            {
                if (value is IIrrationalRational)
                {
                    if (((Irrational)coefficient * value) is IIrrationalRational product)
                    {
                        return Create(product.numerator, product.denominator, _radicant);
                    }
                }
                if (value is IIrrationalSqrt sqrt)
                {
                    if (((Irrational)coefficient * (Irrational)sqrt.coefficient) is IIrrationalRational coefficientProduct)
                    {
                        if ((_radicant * (Irrational)sqrt.radicant) is IrrationalSqrtTuple radicantProduct)
                        {
                            return Create(coefficientProduct.numerator, coefficientProduct.denominator, radicantProduct);
                        }
                    }
                }
                if (value is IIrrationalTuple t && t.root1.integer <= 2 && t.root2.integer <= 2)
                {
                    // c√R·T equals sign(T)·c√(R·T²), so T is squared into the radicant and its
                    // sign applied outside. When R·T² is exact but not a square-root tuple, its
                    // square root is taken and scaled instead.
                    var m = (_radicant * (Irrational)t * (Irrational)t);
                    if (m is IrrationalSqrtTuple m1)
                    {
                        return Create(_numerator, _denominator, m1) * t.Sign();
                    }
                    else if (!(m is IrrationalApproximate))
                    {
                        return m.Sqrt() * (Irrational)coefficient; // worse performance
                    }
                }
                if (value is IIrrationalTupleSqrt t2)
                {
                    if (((Irrational)coefficient * (Irrational)t2.coefficient) is IIrrationalRational coefficientProduct)
                    {
                        // Equal radicants give c·R directly because √R·√R = R; otherwise the
                        // radicants are multiplied and a new square root is taken.
                        return (_radicant == (Irrational)t2.radicant) ? (Irrational)coefficientProduct * _radicant : (_radicant * (Irrational)t2.radicant).Sqrt() * (Irrational)coefficientProduct;
                    }
                }
            }
            catch (OverflowException) { } // just means its time to go approximate
            return IrrationalApproximate.Create(approximate * value.approximate);
        }

        /// <summary>negation</summary>
        public override Irrational Negate()
        {
            try
            {
                return Create(checked(0 - _numerator), _denominator, _radicant);
            }
            catch (OverflowException) { }
            return IrrationalApproximate.Create(-approximate);
        }

        /// <summary>returns the sign of the value</summary>
        public override Irrational Sign()
        {
            // The denominator is kept positive and the root is non-negative, so the numerator
            // alone gives the sign.
            return (_numerator < 0) ? NegativeOne : One;
        }

        /// <summary>subtraction of two numbers</summary>
        public override Irrational Subtract(Irrational value)
        {
            return this.Add(value.Negate());
        }
        public override string ToString()
        {
            string str = "";
            // Example: coefficient −2/3 prints "-2*√(T)/3", while a numerator of 1 or −1 prints no
            // digit.
            if (coefficient.numerator == -1) str += "-";
            else if (coefficient.numerator == 1) str = str ?? "";
            else str = str + coefficient.numerator.ToString() + "*";
            str += "√(" + radicant.ToString() + ")";
            if (coefficient.denominator != 1) str = str + "/" + coefficient.denominator.ToString();
            return str;
        }
    }
}
