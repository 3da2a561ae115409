/*
 * Adds irrational values by gathering the terms of both operands into one list, sorting them so
 * like roots sit side by side, and merging neighbours. Create is the entry point. Complex and
 * approximate operands are handed off first, the private constructor builds and merges the term
 * list, and a result with two or more terms is normally passed to IrrationalTuple.Create through
 * Condense. Multiply expands products term by term with condensing off, then condenses once at the
 * end. Any exception while building a sum makes the result a double-based approximation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IrrationalNumber
{
    [Serializable()]
    public class IrrationalSum : Irrational, IIrrationalSum
    {
        #region variables
        /// <summary>
        /// Every constructed sum holds at least one term: zero terms are removed only while others
        /// remain, and an empty list throws at the final check in the constructor.
        /// </summary>
        private List<IrrationalTerm> _terms;
        #endregion variables

        #region construction and creation
        /// <summary>
        /// Comparison for List.Sort. Roots come before every other term, higher roots first, and
        /// among equal roots the larger radicantToPow comes first; two non-roots compare equal.
        /// This puts like roots next to each other, which the merge loop needs because it only
        /// compares neighbours.
        /// </summary>
        private static int termSort(Irrational a, Irrational b) // force ToString method to create pretty results
        {
            if (a is IIrrationalRoot value1 && b is IIrrationalRoot value2)
            {
                if (value1.root > value2.root)
                    return -1;
                else if (value1.root < value2.root)
                    return 1;
                else if ((Irrational)value1.radicantToPow > (Irrational)value2.radicantToPow)
                    return -1;
                else if ((Irrational)value1.radicantToPow < (Irrational)value2.radicantToPow)
                    return 1;
                else
                    return 0;
            }
            else if (a is IIrrationalRoot) return -1; // non IrrationalRoot on bottom.
            else if (b is IIrrationalRoot) return 1;
            else return 0;

        }
        /// <summary>Creates and orders terms</summary>
        private IrrationalSum(Irrational a, Irrational b)
        {
            // Both operands are read through IIrrationalSum and each entry is cast to
            // IrrationalTerm; an operand that is neither throws here, and Create turns that into
            // an approximation.
            _terms = new List<IrrationalTerm>();
            for (int i = 0; i < (a as IIrrationalSum).Count; i++)
            {
                _terms.Add((IrrationalTerm)(a as IIrrationalSum)[i]);
            }
            for (int i = 0; i < (b as IIrrationalSum).Count; i++)
            {
                _terms.Add((IrrationalTerm)(b as IIrrationalSum)[i]);
            }
            _terms.Sort(termSort);
            // Walks backwards so RemoveAt(i) never shifts an entry not yet visited. A merged entry
            // written to i-1 is compared with i-2 on the next pass, so a run such as √2, 3√2, 5√2
            // collapses into one term.
            for (int i = _terms.Count - 1; i > 0; i--)
            {
                if ((_terms[i - 1] as IIrrationalRoot is IIrrationalRoot t1) && (_terms[i] as IIrrationalRoot is IIrrationalRoot t2) && (t1.radicant.integer == t2.radicant.integer && t1.radPow.integer == t2.radPow.integer && t1.root == t2.root))
                {
                    _terms[i - 1] = (IrrationalTerm)((Irrational)t1 + (Irrational)t2);
                    _terms.RemoveAt(i);
                }
                else if ((_terms[i - 1] as IIrrationalPI is IIrrationalPI p1) && (_terms[i] as IIrrationalPI is IIrrationalPI p2))
                {
                    _terms[i - 1] = (IrrationalTerm)((Irrational)p1 + (Irrational)p2);
                    _terms.RemoveAt(i);
                }
                else if ((_terms[i] as IIrrationalInteger is IIrrationalInteger integer) && (integer.integer == 0) && (_terms.Count > 1))
                {
                    _terms.RemoveAt(i); // remove zero terms unless there are no other terms.
                }
            }
            // The loop only tests _terms[i] for i of 1 or more, so a zero left in the first slot
            // is removed here, again only if another term remains.
            if ((_terms[0] as IIrrationalInteger is IIrrationalInteger i1) && (i1.integer == 0) && (_terms.Count > 1))
            {
                _terms.RemoveAt(0);
            }
        }

        /// <summary>adds two Irrationals using default config</summary>
        public static Irrational Create(Irrational a, Irrational b)
        {
            return Create(a, b, true);
        }

        /// <summary>adds two Irrationals</summary>
        public static Irrational Create(Irrational a, Irrational b, bool condense)
        {
            // A complex side performs the addition itself, and a single approximate side makes the
            // whole result a double sum.
            if (a is IrrationalComplex)
            {
                return a + b;
            }
            else if (b is IrrationalComplex)
            {
                return b + a;
            }
            else if ((a is IrrationalApproximate) || (b is IrrationalApproximate))
            {
                return IrrationalApproximate.Create(a.approximate + b.approximate);
            }
            try
            {
                var sum = new IrrationalSum(a, b);
                // A lone remaining term is returned by itself. Otherwise condense decides whether
                // the sum goes to IrrationalTuple.Create, which turns exactly two root terms into
                // a tuple and any other count into an approximation.
                return (sum.Count > 1) ? (condense ? Condense(sum) : sum) : sum[0] as Irrational;
            }
            catch (Exception) { return IrrationalApproximate.Create(a.approximate + b.approximate); }
        }
        #endregion construction and creation

        #region properties
        /// <summary>Gets Terms as elements of a list</summary>
        public IIrrationalTerm this[int index]
        {
            get { return _terms[index]; }
        }
        /// <summary>Returns a double</summary>
        public override double approximate
        {
            get { return _terms.Sum(x => x.approximate); }
        }

        /// <summary>Gets count of terms</summary>
        public int Count
        {
            get { return _terms.Count; }
        }
        #endregion properties
        #region methods
        /// <summary>
        /// A two-root sum becomes a tuple, another sum becomes an approximation, and a non-sum
        /// value comes back unchanged.
        /// </summary>
        public static Irrational Condense(Irrational value)
        {
            return IrrationalTuple.Create(value);
        }
        public override Irrational Add(Irrational value)
        {
            return Condense(IrrationalSum.Create(this, value));
        }
        public override Irrational Divide(Irrational value)
        {
            return Condense(Multiply(value.Invert()));
        }
        /// <summary>
        /// Inversion routes through the tuple form, so only a two-root sum can stay exact.
        /// </summary>
        public override Irrational Invert()
        {
            return IrrationalTuple.Create(this).Invert();
        }

        public override Irrational Multiply(Irrational value)
        {
            if (value is IrrationalComplex)
            {
                return value * this;
            }
            Irrational result = Zero;
            var sum1 = this as IIrrationalSum;
            var sum2 = value as IIrrationalSum;
            // An operand that is not an IIrrationalSum gives a plain double product.
            if ((sum1 == null) || (sum2 == null)) return IrrationalApproximate.Create(approximate * value.approximate);
            for (int i = 0; i < sum1.Count; i++)
            {
                for (int j = 0; j < sum2.Count; j++)
                {
                    // condense is false so the running total stays a term list. Condensing each
                    // partial total of three or more terms would turn it into an approximation.
                    // Example: (√2+√3)(√2−√3) collects 2, −√6, √6 and −3, and the two √6 terms end
                    // up adjacent and merge.
                    result = IrrationalSum.Create((Irrational)sum1[i] * (Irrational)sum2[j], result, false);
                }
            }
            return Condense(result);
        }

        /// <summary>Find negation</summary>
        public override Irrational Negate()
        {
            // Negated terms are re-added with +, so they are merged and sorted again before
            // condensing.
            Irrational result = _terms[0].Negate(); // one term.
            for (int i = 1; i < _terms.Count; i++)
            {
                result += _terms[i].Negate();
            }
            return Condense(result);
        }

        /// <summary>Find difference of two Irrationals</summary>
        public override Irrational Subtract(Irrational value)
        {
            return this.Add(value.Negate());
        }

        /// <summary>The value is represented as a string of int terms</summary>
        public override string ToString()
        {
            string str = _terms.First().ToString();
            for (int i = 1; i < _terms.Count; i++)
            {
                // A term with a negative approximate value is printed after " - " in its negated
                // form rather than as "+ -".
                if (_terms[i].approximate < 0) str += " - " + _terms[i].Negate().ToString();
                else str += " + " + _terms[i].ToString();
            }
            return str;
        }
        #endregion methods

    }
}
