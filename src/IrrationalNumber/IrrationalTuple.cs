/*
 * Holds a value of the form (n1·r1^(p1/k1) + n2·r2^(p2/k2))/d as nine long fields, so two-term
 * root arithmetic can run on integers. The constructor normalises signs, pulls root-th power
 * factors out of each radicant by trial division, and reduces by the common gcd. An overflow stops
 * that reduction early, while a timeout escapes to the caller. Create turns a two-root
 * IrrationalSum into a tuple, choosing IrrationalSqrtTuple when the first root is 2, and gives an
 * approximation for any other shape, overflow or timeout. Add, Subtract and most Multiply and
 * Divide calls Explode back into an IrrationalSum; IrrationalSqrtTuple adds exact inversion and
 * half-integer powers.
 */
using System;

namespace IrrationalNumber
{
    [Serializable()]
    public class IrrationalTuple : Irrational, IIrrationalTuple
    {
        /*
         * IrrationalTuple represents a numerator of (a½+b½)/c whereas fundamental
         * irrational math calculation speed is accomplished with only integers.
         * IrrationalTuple is an explosion of two IrrationalNRoots and a special
         * kind of IrrationalSum.
         */

        #region variables
        private long _numerator1;
        /// <summary>
        /// Term k is worth numeratorK·radicantK^(radPowK/rootK)/denominator, as approximate
        /// computes, so each radicant stays paired with its radPow and root.
        /// </summary>
        private long _radicant1;
        private long _radPow1;
        private long _root1;
        private long _numerator2;
        private long _radicant2;
        private long _radPow2;
        private long _root2;
        /// <summary>
        /// Kept positive by the constructor, so the sign of the value lives in the numerators.
        /// </summary>
        private long _denominator;
        #endregion variables

        #region construction and creation
        /// <summary>constructor2</summary>
        /// <param name="numerator1">first numerator</param>
        /// <param name="radicant1">first radicant - the thing below the radical</param>
        /// <param name="radPow1">first radicant exponent - the power of the thing below the radical</param>
        /// <param name="root1">first root - the root of the radical</param>
        /// <param name="numerator2">second numerator</param>
        /// <param name="radicant2">second radicant</param>
        /// <param name="radPow2">second radicant exponent</param>
        /// <param name="root2">second root</param>
        /// <param name="denominator">denominator</param>
        protected IrrationalTuple(long numerator1, long radicant1, long radPow1, long root1, long numerator2, long radicant2, long radPow2, long root2, long denominator)
        {
            _numerator1 = numerator1;
            _numerator2 = numerator2;
            _radicant1 = radicant1;
            _radicant2 = radicant2;
            _radPow1 = radPow1;
            _radPow2 = radPow2;
            _root1 = root1;
            _root2 = root2;
            _denominator = denominator;

            // A radicant of 1 makes the second term rational, so its root and power are set to 1
            // to give that case one fixed form; the first term is left as given.
            if (_radicant2 == 1)
            {
                _root2 = 1;
                _radPow2 = 1;
            }

            // Example: numerators 3 and 2 over −6 become −3 and −2 over 6. The checked negation
            // makes long.MinValue throw OverflowException out of the constructor.
            if (_denominator < 0)
            {
                _numerator1 = checked(-1 * _numerator1);
                _numerator2 = checked(-1 * _numerator2);
                _denominator = checked(-1 * _denominator);
            }

            try
            {
                // Optimized for speed.
                foreach (var prime in primes)
                {
                    // While primeToPow, from npow(prime, _root1), divides the radicant, the prime
                    // moves into the numerator and primeToPow leaves the radicant. For example,
                    // with root 2 and a primeToPow of 4 for prime 2, radicant 12 and numerator 1
                    // become 3 and 2. The scan stops at the first primeToPow above the current
                    // radicant.
                    var primeToPow = npow(prime, _root1);
                    if (primeToPow > _radicant1) break;
                    while (_radicant1 % primeToPow == 0)
                    {
                        _numerator1 = checked(_numerator1 * prime); _radicant1 /= primeToPow;
                    }
                }

                // Continues beyond the primes list on a 6k±1 wheel. wheelStart is the largest
                // value at or below primemax that leaves remainder 5 mod 6, and the step
                // alternates +2 and +4. Example: for primemax 30, 31 % 6 is 1, so candidates run
                // 29, 31, 35, 37.
                long wheelStart = primemax - (primemax + 1) % 6;
                long i = wheelStart;
                // test is a shrinking copy of the radicant taken from remove16BitFactors. It is
                // divided by every factor i it contains, so the loop ends once iToPow exceeds what
                // remains instead of running up to the full radicant.
                var test = remove16BitFactors(_radicant1);

                var iToPow = npow(i, _root1);
                while (iToPow <= test)
                {
                    while (_radicant1 % iToPow == 0)
                    {
                        _numerator1 = checked(_numerator1 * i); _radicant1 /= iToPow; test /= iToPow;
                    }
                    while (test % i == 0) { test /= i; }
                    // The timeout is not caught in the constructor; it reaches the handlers in
                    // Create, which return an approximation.
                    if (TimeoutTimer.TimeExceeded(25)) throw new TimeoutException();
                    i += (i % 6 == 5) ? 2 : 4;
                    iToPow = npow(i, _root1);
                }
            }
            catch (OverflowException) {}

            // An overflow in the checked multiplications above ends only the first term's
            // reduction and keeps its fields as reduced so far. The same reduction then runs for
            // the second term with _root2.
            try
            {
                // Optimized for speed.
                foreach (var prime in primes)
                {
                    var primeToPow = npow(prime, _root2);
                    if (primeToPow > _radicant2) break;
                    while (_radicant2 % primeToPow == 0)
                    {
                        _numerator2 = checked(_numerator2 * prime); _radicant2 /= primeToPow;
                    }
                }

                long wheelStart = primemax - (primemax + 1) % 6;
                long i = wheelStart;
                var test = remove16BitFactors(_radicant2);

                var iToPow = npow(i, _root2);
                while (iToPow <= test)
                {
                    while (_radicant2 % iToPow == 0)
                    {
                        _numerator2 = checked(_numerator2 * i); _radicant2 /= iToPow; test /= iToPow;
                    }
                    while (test % i == 0) { test /= i; }
                    if (TimeoutTimer.TimeExceeded(25)) throw new TimeoutException();
                    i += (i % 6 == 5) ? 2 : 4;
                    iToPow = npow(i, _root2);
                }
            }
            catch (OverflowException) {}
            // Example: numerators 4 and 6 over 10 share gcd 2 and become 2 and 3 over 5; the
            // radicants are not touched.
            var gcd = get_gcd(get_gcd(_numerator1, _numerator2), _denominator); // Use gcd for reduction
            _numerator1 /= gcd;
            _numerator2 /= gcd;
            _denominator /= gcd;
        }

        /// <summary>creates a new IrrationalTuple</summary>
        public new static Irrational Create(Irrational value) // Use to get proper sub-type.
        {
            try
            {
                var sum = value as IrrationalSum; if (sum != null)
                {
                    if (sum.Count == 2)
                    {
                        var t1 = sum[0] as IIrrationalRoot;
                        var t2 = sum[1] as IIrrationalRoot; if (t1 != null && t2 != null)
                        {
                            if (t1.root == 2)
                            {
                                // Cross-multiplies the coefficients onto a common denominator:
                                // (a/b)√x + (c/d)√y becomes (a·d√x + c·b√y)/(b·d). For example,
                                // (1/2)√2 + (1/3)√3 gives (3√2 + 2√3)/6. The square-root subtype
                                // is chosen by t1.root alone.
                                return checked(IrrationalSqrtTuple.Create(t1.coefficient.numerator * t2.coefficient.denominator, t1.radicant.integer, t2.coefficient.numerator * t1.coefficient.denominator, t2.radicant.integer, t1.coefficient.denominator * t2.coefficient.denominator));
                            }
                            return checked(new IrrationalTuple(
                                t1.coefficient.numerator * t2.coefficient.denominator,
                                t1.radicant.integer,
                                t1.radPow.integer,
                                t1.root,
                                t2.coefficient.numerator * t1.coefficient.denominator,
                                t2.radicant.integer,
                                t2.radPow.integer,
                                t2.root,
                                t1.coefficient.denominator * t2.coefficient.denominator
                            ));
                        }
                    }
                    else return IrrationalApproximate.Create(value.approximate);
                }
                else return value;
            }
            catch (OverflowException) { }
            catch (TimeoutException) { }
            // Reached for a two-term sum whose terms are not both roots, and after an overflow or
            // timeout.
            return IrrationalApproximate.Create(value.approximate);
        }
        #endregion construction and creation

        #region properties
        /// <summary>Returns val as a Term, ATA to Explode</summary>
        public IIrrationalTerm this[int index]
        {
            get
            {
                // Each term is rebuilt as an IrrationalNRoot over the shared denominator; only
                // indices 0 and 1 exist.
                if (index == 0) return (IIrrationalTerm)IrrationalNRoot.Create(_numerator1, _denominator, _root1, _radicant1, _radPow1);
                else if (index == 1) return (IIrrationalTerm)IrrationalNRoot.Create(_numerator2, _denominator, _root2, _radicant2, _radPow2);
                else throw new IndexOutOfRangeException();
            }
        }
        /// <summary>get approximate</summary>
        public override double approximate
        {
            get { return (_numerator1 * Math.Pow(_radicant1, (double)_radPow1 / _root1) / _denominator) + (_numerator2 * Math.Pow(_radicant2, (double)_radPow2 / _root2) / _denominator); }
        }
        /// <summary>gets the first numerator</summary>
        public IIrrationalInteger coefficient1 { get { return (IIrrationalInteger)IrrationalInteger.Create(_numerator1); } }
        /// <summary>gets the second numerator</summary>
        public IIrrationalInteger coefficient2 { get { return (IIrrationalInteger)IrrationalInteger.Create(_numerator2); } }
        /// <summary>count of numerators to operate on</summary>
        public int Count { get { return 2; } }
        /// <summary>gets denominator</summary>
        public IIrrationalInteger denominator { get { return (IIrrationalInteger)IrrationalInteger.Create(_denominator); } }
        /// <summary>gets radicant1</summary>
        public IIrrationalInteger radicant1 { get { return (IIrrationalInteger)IrrationalInteger.Create(_radicant1); } }
        /// <summary>gets radicant2</summary>
        public IIrrationalInteger radicant2 { get { return (IIrrationalInteger)IrrationalInteger.Create(_radicant2); } }
        /// <summary>gets radPow1</summary>
        public IIrrationalInteger radPow1 { get { return (IIrrationalInteger)IrrationalInteger.Create(_radPow1); } }
        /// <summary>gets radPow2</summary>
        public IIrrationalInteger radPow2 { get { return (IIrrationalInteger)IrrationalInteger.Create(_radPow2); } }
        /// <summary>gets root1</summary>
        public IIrrationalInteger root1 { get { return (IIrrationalInteger)IrrationalInteger.Create(_root1); } }
        /// <summary>gets root2</summary>
        public IIrrationalInteger root2 { get { return (IIrrationalInteger)IrrationalInteger.Create(_root2); } }
        #endregion properties

        #region methods

        /// <summary>converts to an IrrationalSum</summary>
        public Irrational Explode()
        {
            // condense is false because condensing would pass the two terms straight back to
            // IrrationalTuple.Create and rebuild a tuple. The caller's Add, Divide, Multiply or
            // Subtract then works on the plain sum and condenses its own result.
            return IrrationalSum.Create((Irrational)this[0], (Irrational)this[1], false);
        }
        /// <summary>adds an IrrationalTuple to an Irrational</summary>
        public override Irrational Add(Irrational value)
        {
            return this.Explode().Add(value);
        }
        public override Irrational Divide(Irrational value)
        {
            // A tuple square root can absorb this tuple under its radical, so the operation is
            // handed to it to stay exact.
            if (value is IIrrationalTupleSqrt) return value.Invert().Multiply(this);
            return this.Explode().Divide(value);
        }
        public override Irrational Invert()
        {
            // The general tuple gives only a double inverse; IrrationalSqrtTuple overrides this
            // with an exact form.
            return IrrationalApproximate.Create(1 / this.approximate);
        }
        /// <summary>multiplies IrrationalTuple and Irrational</summary>
        public override Irrational Multiply(Irrational value)
        {
            if (value is IIrrationalTupleSqrt) return value.Multiply(this);
            return this.Explode().Multiply(value);
        }
        /// <summary>returns the negation of IrrationalTuple</summary>
        public override Irrational Negate()
        {
            try
            {
                // The constructor reruns normalisation and reduction on the negated numerators.
                // Negating long.MinValue overflows and leads to the approximation below.
                return checked(new IrrationalTuple(
                    0 - _numerator1,
                    _radicant1,
                    _radPow1,
                    _root1,
                    0 - _numerator2,
                    _radicant2,
                    _radPow2,
                    _root2,
                    _denominator
                ));
            }
            catch (OverflowException) { }
            return IrrationalApproximate.Create(-approximate);
        }
        /// <summary> subtraction of IrrationalTuple </summary>
        public override Irrational Subtract(Irrational value)
        {
            return this.Explode().Subtract(value);
        }
        public override string ToString()
        {
            // Both terms are rebuilt without the denominator and added to get an IIrrationalSum.
            // The second term is printed after "-" in negated form when its coefficient is
            // negative, and a denominator above 1 wraps the pair as "(e)/d".
            var se = (IrrationalNRoot.Create(_numerator1, 1, _root1, _radicant1, _radPow1) + IrrationalNRoot.Create(_numerator2, 1, _root2, _radicant2, _radPow2)) as IIrrationalSum;
            var one = se[0] as IIrrationalRoot;
            var two = se[1] as IIrrationalRoot;
            var e = (two.coefficient.numerator > 0) ? one.ToString() + "+" + two.ToString() : one.ToString() + "-" + ((Irrational)two).Negate().ToString();
            if (this.denominator.integer > 1) e = "(" + e + ")/" + this.denominator.integer.ToString();
            return e;
        }
        #endregion methods
    }

    #region class IrrationalSqrtTuple

    /// <summary>represents x * sqrt(a) + y * sqrt(b)</summary>
    [Serializable()]
    public class IrrationalSqrtTuple : IrrationalTuple
    {
        /// <summary>
        /// Both roots are fixed at 2 and both powers at 1, so the value is (n1√r1 + n2√r2)/d.
        /// </summary>
        private IrrationalSqrtTuple(long numerator1, long radicant1, long numerator2, long radicant2, long denominator):
            base(numerator1, radicant1, 1, 2, numerator2, radicant2, 1, 2, denominator)
        {

        }
        internal static Irrational Create(long numerator1, long radicant1, long numerator2, long radicant2, long denominator)
        {
            // Any exception from the base constructor, such as a timeout or overflow, gives a
            // double computed from the raw arguments.
            try { return new IrrationalSqrtTuple(numerator1, radicant1, numerator2, radicant2, denominator); }
            catch (Exception) { return IrrationalApproximate.Create((numerator1 * Math.Sqrt(radicant1) + numerator2 * Math.Sqrt(radicant2)) / denominator); }
        }
        /// <summary>
        /// Returns the first of a fixed list of π multiples whose Tan compares equal to this value;
        /// otherwise it falls back to Math.Atan of the approximation.
        /// </summary>
        public override Irrational Atan()
        {
            // Lets try some combinations for slightly better results
            var z = IrrationalPI.Create(5, 12);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(1, 12);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-1, 12);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-5, 12);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(3, 8);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(1, 8);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-1, 8);
            if (z.Tan() == this) return z;
            z = IrrationalPI.Create(-3, 8);
            if (z.Tan() == this) return z;

            return IrrationalApproximate.Create(Math.Atan(approximate));
        }
        public override Irrational Invert()
        {
            try
            {
                // Rationalises 1/((a√x + b√y)/d) as d(a√x − b√y)/(a²x − b²y), built from two
                // IrrationalSqrt terms sharing the denominator a²x − b²y. Example: √2 + √3 over 1
                // gives 2 − 3 = −1, so the result is −√2 + √3.
                return checked(IrrationalSqrt.Create(denominator.integer * coefficient1.integer, coefficient1.integer * coefficient1.integer * radicant1.integer - coefficient2.integer * coefficient2.integer * radicant2.integer, radicant1.integer) + 
                    IrrationalSqrt.Create((0 - denominator.integer) * coefficient2.integer, coefficient1.integer * coefficient1.integer * radicant1.integer - coefficient2.integer * coefficient2.integer * radicant2.integer, radicant2.integer));
            }
            catch (OverflowException) { }
            return IrrationalApproximate.Create(1 / approximate);
        }
        public override Irrational Negate()
        {
            try
            {
                // Builds the negation directly as an IrrationalSqrtTuple so the subtype is kept.
                return checked(new IrrationalSqrtTuple(0 - coefficient1.integer, radicant1.integer, 0 - coefficient2.integer, radicant2.integer, denominator.integer));
            }
            catch (Exception) { return IrrationalApproximate.Create(-approximate); }
        }
        public override Irrational Pow(Irrational value)
        {
            // An exponent that is a rational with denominator 2 stays exact. An exponent of ½
            // wraps this tuple in an IrrationalTupleSqrt, and n/2 first raises to the integer n
            // and then takes the square root; for example, ^(3/2) becomes (this³)^(1/2).
            var p = value as IIrrationalRational;
            if (p as IIrrationalRational != null && p.denominator == 2)
            {
                if (p.numerator == 1) return IrrationalTupleSqrt.Create(1, 1, this);
                return Pow(IrrationalInteger.Create(p.numerator)).Pow(IrrationalRational.Create(1, 2));
            }
            return base.Pow(value);
        }
    }
    #endregion class IrrationalSqrtTuple
}
