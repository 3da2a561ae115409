/*
 * Factors a positive 64-bit integer into prime bases and exponents, kept in two parallel lists
 * that Base, Exponent and Factors expose by index. Create rejects values below 2 and turns an
 * OverflowException into NaN; otherwise the constructor does all the work. It first divides out
 * entries of the primes table, then, for a remainder above primemax2, repeatedly calls big_factor.
 * big_factor tries 6k±1 trial divisors while a Miller-Rabin test of the same value runs on a
 * background task that can end the search early. On a timeout a square or cube root is tried, and
 * failing that Complete becomes false and the remainder is kept as one factor.
 */
using System;
using System.Collections.Generic;

namespace IrrationalNumber
{
    [Serializable()]
    public class IrrationalPrimeFactorization : IrrationalInteger, IIrrationalPrimeFactorization
    {
        /// <summary>
        /// Parallel to exponents: bases[k] raised to exponents[k] is the k-th factor, in the order
        /// found.
        /// </summary>
        private List<long> bases = new List<long>();
        private List<long> exponents = new List<long>();

        /// <summary>
        /// Divides value down as factors are found, so later stages only see the unfactored
        /// remainder. Example: if the table starts 2, 3, 5, then 360 gives bases 2, 3, 5 with
        /// exponents 3, 2, 1.
        /// </summary>
        private IrrationalPrimeFactorization(long value) :
            base(value)
        {
            this.Complete = true;
            // A base is added only when the prime divides value, and its exponent starts at 0 so
            // the inner loop counts every division.
            for (int i = 0; i < primes.GetLength(0); i++)
            {
                if (value % primes[i] == 0)
                {
                    bases.Add(primes[i]);
                    exponents.Add(0);
                    while (value % primes[i] == 0)
                    {
                        value /= primes[i];
                        exponents[exponents.Count - 1]++;
                    }
                }
                // Once the remainder is smaller than the current prime, the scan stops instead of
                // testing the rest of the table.
                if (value < primes[i])
                {
                    break;
                }
            }

            // A remainder between primemax and primemax2 is taken as prime without testing; one
            // that is neither above primemax nor 1 throws a plain Exception.
            if (value > primemax)
            {
                if (value > primemax2)
                {
                    try
                    {
                        // Each big_factor call resumes the search from the last factor found, on
                        // the already reduced value; it returns value itself when it finds no
                        // smaller divisor, which ends the loop.
                        for (long b = big_factor(value); b < value; b = big_factor(value, b))
                        {
                            bases.Add(b);
                            exponents.Add(0);
                            while (value % b == 0)
                            {
                                value /= b;
                                exponents[exponents.Count - 1]++;
                            }

                        }
                    }
                    catch (TimeoutException)
                    {
                        // After a timeout, a remainder that is an exact square or cube is recorded
                        // as one root with exponent 2 or 3, without factoring the root further; a
                        // result above 0 is used as the root.
                        long b;
                        if ((b = get_integer_root(value, 2)) > 0)
                        {
                            bases.Add(b);
                            exponents.Add(2);
                            value = 1;
                        }
                        else if ((b = get_integer_root(value, 3)) > 0)
                        {
                            bases.Add(b);
                            exponents.Add(3);
                            value = 1;
                        }
                        else
                        {
                            // The remainder is still added below with exponent 1, but it was not
                            // fully searched for divisors.
                            Complete = false;
                        }
                    }

                    if (value > 1)
                    {
                        bases.Add(value);
                        exponents.Add(1);
                    }
                }
                else
                {
                    bases.Add(value);
                    exponents.Add(1);
                }
            }
            else if (value != 1)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// value - 1 is written as d * 2^s with d odd, and each witness a must give a^d = 1 or
        /// a^(d*2^i) = value - 1 for some i below s. A cancelled token makes a witness fail, so
        /// cancellation yields false, not a proof of compositeness.
        /// </summary>
        protected static bool get_miller_rabin_primality(long value, System.Threading.CancellationToken ct)
        {
            // Computes a*b mod mod by doubling and adding, so no 128-bit product is needed; with a
            // and mod below 2^63, both result + a and a << 1 stay under 2^64.
            Func<UInt64, UInt64, UInt64, UInt64> russianPeasant = ((UInt64 a, UInt64 b, UInt64 mod) =>
            {
                UInt64 result = 0;
                while (b != 0)
                {
                    // If b is odd, add 'a' to result
                    if ((b & 1) != 0)
                        result = checked(result + a) % mod;
                    // Multiply 'a' by 2
                    a = (a << 1) % mod;
                    // Divide b by 2
                    b >>= 1;
                }
                return result;
            });
            // Square-and-multiply built on russianPeasant; e.g. 3^5 mod 7 multiplies 3 by 3^4 = 81
            // ≡ 4, giving 12 ≡ 5.
            Func<UInt64, UInt64, UInt64, UInt64> powerMod = ((UInt64 bas, UInt64 exp, UInt64 mod) =>
            {
                if (mod == 1)
                    return 0;
                UInt64 ret = 1;
                bas = bas % mod;
                while (exp > 0)
                {
                    if ((exp & 1) == 1)
                        ret = russianPeasant(ret, bas, mod);
                    exp = exp >> 1;
                    bas = russianPeasant(bas, bas, mod);
                }
                return ret;
            });
            UInt64 uvalue = (UInt64)value;
            UInt64 d = uvalue - 1;
            int s = 0;
            // Example: value 13 gives 12 = 3 * 2^2, so d = 3 and s = 2.
            while ((d & 1) == 0)
            {
                d >>= 1;
                s++;
            }
            Func<UInt64, bool> check_prime = ((UInt64 a) =>
            {
                if (powerMod(a, d, uvalue) == 1)
                {
                    return true;
                }
                for (int i = 0; i < s; i++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return false;
                    }
                    // Each step recomputes a^(d*2^i) from scratch rather than squaring the
                    // previous power; i = 0 repeats the first power.
                    if (powerMod(a, d << i, uvalue) + 1 == uvalue)
                    {
                        return true;
                    }
                }
                return false;
            });
            // Smaller values are tested with fewer witnesses; each branch uses the set tied to its
            // bound, and values at or above the last bound use the first twelve primes.
            if (value < 2047)
            {
                return check_prime(2);
            }
            if (value < 1373653)
            {
                return check_prime(2) &&
                    check_prime(3);
            }
            if (value < 9080191)
            {
                return check_prime(31) &&
                    check_prime(73);
            }
            if (value < 25326001)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5);
            }
            if (value < 3215031751)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5) &&
                    check_prime(7);
            }
            if (value < 4759123141)
            {
                return check_prime(2) &&
                    check_prime(7) &&
                    check_prime(61);
            }
            if (value < 1122004669633)
            {
                return check_prime(2) &&
                    check_prime(13) &&
                    check_prime(23) &&
                    check_prime(1662803);
            }
            if (value < 2152302898747)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5) &&
                    check_prime(7) &&
                    check_prime(11);
            }
            if (value < 3474749660383)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5) &&
                    check_prime(7) &&
                    check_prime(11) &&
                    check_prime(13);
            }
            if (value < 341550071728321)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5) &&
                    check_prime(7) &&
                    check_prime(11) &&
                    check_prime(13) &&
                    check_prime(17);
            }
            if (value < 3825123056546413051)
            {
                return check_prime(2) &&
                    check_prime(3) &&
                    check_prime(5) &&
                    check_prime(7) &&
                    check_prime(11) &&
                    check_prime(13) &&
                    check_prime(17) &&
                    check_prime(19) &&
                    check_prime(23);
            }
            return check_prime(2) &&
                check_prime(3) &&
                check_prime(5) &&
                check_prime(7) &&
                check_prime(11) &&
                check_prime(13) &&
                check_prime(17) &&
                check_prime(19) &&
                check_prime(23) &&
                check_prime(29) &&
                check_prime(31) &&
                check_prime(37);
        }

        private long big_factor(long value)
        {
            return big_factor(value, primemax);
        }
        /// <summary>
        /// Returns the first divisor found at or after start, or value when the candidate passes
        /// its square root, the background test reports value prime, or the loop bound is reached.
        /// </summary>
        private long big_factor(long value, long start)
        {
            // The finally block cancels this source on every exit, including the timeout, so the
            // background Miller-Rabin task stops checking witnesses.
            System.Threading.CancellationTokenSource source = new System.Threading.CancellationTokenSource();
            System.Threading.Tasks.Task<bool> primality =
                System.Threading.Tasks.Task<bool>.Factory.StartNew(() =>
                {
                    return get_miller_rabin_primality(value, source.Token);
                });
            try
            {
                // Rounds start down to the nearest number that is 5 mod 6, so i and i + 2 walk the
                // 6k-1 and 6k+1 candidates. Example: start 12 gives 13 % 6 = 1, so start 11,
                // testing 11 and 13, then 17 and 19.
                start = start - (start + 1) % 6;
                for (long i = start; i < Int32.MaxValue; i += 6)
                {
                    if (value % i == 0)
                    {
                        return i;
                    }
                    if (value % (i + 2) == 0)
                    {
                        return i + 2;
                    }
                    if (i * i > value)
                    {
                        return value;
                    }
                    // The background result is read only once the task has finished, so the search
                    // never blocks waiting on it.
                    if (primality.IsCompleted && primality.Result)
                    {
                        return value;
                    }
                    // The exception reaches the constructor's catch after the finally block has
                    // cancelled the primality test.
                    if (TimeoutTimer.TimeExceeded(25))
                    {
                        throw new System.TimeoutException();
                    }
                }
                return value;
            }
            finally
            {
                source.Cancel();
            }
        }

        /// <summary>
        /// Values below 2 have no prime factorization and give NaN.
        /// </summary>
        public static new Irrational Create(IIrrationalInteger value)
        {
            if (value.numerator < 2)
            {
                return NaN;
            }
            try
            {
                return new IrrationalPrimeFactorization(value.numerator);
            }
            catch (OverflowException)
            {
                return Irrational.NaN;
            }
        }

        /// <summary>
        /// index runs from 0 to Factors - 1; Base(k) and Exponent(k) together describe one factor.
        /// </summary>
        public IIrrationalInteger Base(int index)
        {
            return (IIrrationalInteger)IrrationalInteger.Create(this.bases[index]);
        }

        public IIrrationalInteger Exponent(int index)
        {
            return (IIrrationalInteger)IrrationalInteger.Create(this.exponents[index]);
        }

        public int Factors
        {
            get { return this.bases.Count; }
        }

        /// <summary>
        /// False only when big_factor timed out and the remainder was neither a square nor a cube.
        /// </summary>
        public bool Complete
        {
            get;
            private set;
        }
    }
}
