/*
 * Wraps a computed value for the stack display as a box with a top line built from the exact value
 * by IrrationalToEquation and an optional smaller bottom line holding the short approximation from
 * Alternate. Each constructor fixes Format, from the static StackNumberFormat unless one is
 * passed, and most then call Initialize to build the child boxes. For a 64-bit integer tied to a
 * StackBox, binary, decimal and hex top lines are all built up front, and the stack's BaseChange
 * event swaps which one is current. PrePaint redoes layout only while Dirty and decides whether
 * the bottom is drawn; Paint follows that decision.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathResult : MathValue
    {
        /// <summary>
        /// Flags value whose low four bits hold a precision from 0 to 15, while the higher bits
        /// pick the style, e.g. Fixed | 4 gives the format "0.0000".
        /// </summary>
        [Flags]
        public enum NumberFormat
        {
            PrecisionMask = 0x0F, // maximum digits to the right of the decimal
            /// <summary>
            /// Fixed pads the fraction with '0' placeholders so trailing zeros show; without it '#'
            /// placeholders drop them.
            /// </summary>
            Fixed = 0x0100,
            Scientific  = 0x0200,
            Engineering = 0x0400,
            Perfect = 0x0800, // use perfect form if possible
            /// <summary>
            /// Precision 15 with optional digits, plus the Perfect flag, so exact forms are kept
            /// where possible.
            /// </summary>
            Default = NumberFormat.PrecisionMask | NumberFormat.Perfect,
        }
        /// <summary>
        /// Set once by each constructor and read by Initialize only on the general, non-stack path.
        /// </summary>
        public NumberFormat Format { get; private set; }

        /// <summary>
        /// With a stack attached, rebuilds from the decimal top's value so the clone also follows
        /// base changes; otherwise rebuilds from the top value, taking the current
        /// StackNumberFormat instead of this instance's Format and recomputing the alternate text.
        /// </summary>
        public override MathValue Clone(DrawProps draw)
        {
            if (_stack != null)
                return new MathResult((IIrrationalInt64)_topDec.Value, _stack, draw);
            return new MathResult(_top.Value, draw);
        }
        /// <summary>
        /// A result holds no variables, so the replacement arguments are ignored and a plain clone
        /// is returned.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return Clone(draw);
        }
        /// <summary>
        /// The delegate ignores its input array and returns this result's value, so the result acts
        /// as a constant in multi-variable evaluation.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate(Irrational[] input) { return this.Value; };
        }

        /// <summary>
        /// PriorityNone tells callers building expressions how this box ranks against operators.
        /// </summary>
        public override int Priority { get { return PriorityNone; } }

        /// <summary>
        /// Static and shared by every instance; constructors copy it when they run, so a later
        /// change affects only new results and the IrrationalToEquation overloads that fall back on
        /// it.
        /// </summary>
        public static MathResult.NumberFormat StackNumberFormat { get; set; }

        public MathResult(Irrational value, DrawProps draw)
            : base(value, draw)
        {
            Format = StackNumberFormat;
            Initialize(value, null, null, draw);
        }
        /// <summary>
        /// A non-null alternate replaces the one Alternate would compute; on the general path an
        /// empty string leaves out the bottom line.
        /// </summary>
        public MathResult(Irrational value, string alternate, DrawProps draw)
            : base(value, draw)
        {
            Format = StackNumberFormat;
            Initialize(value, null, alternate, draw);
        }
        /// <summary>
        /// The given format replaces StackNumberFormat for this instance only.
        /// </summary>
        public MathResult(Irrational value, DrawProps draw, NumberFormat format)
            : base(value, draw)
        {
            Format = format;
            Initialize(value, null, null, draw);
        }
        /// <summary>
        /// Shows the given expression itself, wrapped in an equals box, instead of converting its
        /// value; the bottom always exists here because Alternate is called with neverEmpty set.
        /// </summary>
        public MathResult(MathValue value, DrawProps draw)
            : base(value.Value, draw)
        {
            Format = StackNumberFormat;
            _top = new MathUnaryEquals(value.Clone(draw), draw);
            Child.Add(_top);
            // Passing true means even an integer gets a bottom text, e.g. 2 gives "(2.0)".
            string alternate = Alternate(_top.Value, true);
            // A complex value is approximated part by part, so the bottom atom stays complex.
            if (value.Value is IrrationalComplex)
                _bottom = new MathAtom(IrrationalComplex.Create(IrrationalApproximate.Create(value.Value.real.approximate),
                                                                IrrationalApproximate.Create(value.Value.imaginary.approximate)),
                                       alternate, draw);            
            else
                _bottom = new MathAtom(value.Value.approximate, alternate, draw);
            Child.Add(_bottom);
        }

        /// <summary>
        /// The Int64 interface value is cast to Irrational for the base class; the stack decides
        /// which base is shown.
        /// </summary>
        public MathResult(IIrrationalInt64 value, StackBox stack, DrawProps draw)
            : base((Irrational)value, draw)
        {
            Format = StackNumberFormat;
            Initialize(value as Irrational, stack, null, draw);
        }

        public MathResult(Irrational value, StackBox stack, DrawProps draw)
            : base(value, draw)
        {
            Format = StackNumberFormat;
            Initialize(value, stack, null, draw);
        }
        /// <summary>
        /// Chooses between two paths: the stack path builds all three base renderings and returns
        /// early, and the general path renders once in base 10 with this instance's Format.
        /// </summary>
        private void Initialize(Irrational value, StackBox stack, string alternate, DrawProps draw)
        {
            // Both an Int64-style value and a stack are needed; either one missing falls through
            // to the general path.
            if (value is IIrrationalInt64 && stack != null)
            {
                _topBin = new MathUnaryEquals(new MathBinaryAtom(value as IIrrationalInt64, draw), draw);
                _topDec = new MathUnaryEquals(new MathDecimalAtom(value as IIrrationalInt64, draw), draw);
                _topHex = new MathUnaryEquals(new MathHexAtom(value as IIrrationalInt64, draw), draw);

                // The base used to make the conversion above doesn't matter since value is Int64.  Below determines
                // the correct number to add to the tree.
                Child.Add(_topBin);
                Child.Add(_topDec);
                Child.Add(_topHex);

                // Kept so the BaseChange handler and Clone can tell this result follows the
                // stack's base.
                _stack = stack;
                // Only bases 2, 10 and 16 are valid; any other ModeBase throws.
                if (_stack.ModeBase == 2)
                    _top = _topBin;
                else if (_stack.ModeBase == 10)
                    _top = _topDec;
                else if (_stack.ModeBase == 16)
                    _top = _topHex;
                else
                    throw new Exception();

                // A caller-supplied alternate wins over the computed one.
                alternate = alternate ?? Alternate(value);
                // Booleans never get a bottom line, even when an alternate was passed in.
                if (value is IrrationalBool)
                    alternate = "";
                if (alternate != "")
                {
                    // Set here ahead of the first paint; PrePaint recomputes it from HasAlternate.
                    _drawBottom = true;
                    _bottom = new MathAtom(value, alternate, draw);
                    Child.Add(_bottom);
                }

                // The handler re-picks _top later, and the return skips the general path below.
                _stack.BaseChange += _stack_BaseChange;
                return;
            }

            // Digit-group separators are on and the base is fixed at 10 here.
            _top = new MathUnaryEquals(MathResult.IrrationalToEquation(value, draw, true, Format, 10), draw);
            Child.Add(_top);

            // Computed from the value carried by the rendered top equation; an empty result leaves
            // _bottom null, and with it HasAlternate false.
            alternate = alternate ?? Alternate(_top.Value);
            if (alternate != "")
            {
                if (value is IrrationalComplex)
                    _bottom = new MathAtom(IrrationalComplex.Create(
                            IrrationalApproximate.Create(value.real.approximate), IrrationalApproximate.Create(value.imaginary.approximate)),
                        alternate, draw);
                else
                    _bottom = new MathAtom(value.approximate, alternate, draw);
                Child.Add(_bottom);
            }
        }

        /// <summary>
        /// Exposes whichever of the base renderings is current, or the single top line on the
        /// general path.
        /// </summary>
        public MathBox TopChild { get { return _top; } }
        /// <summary>
        /// Returns null when HasAlternate is false, even if a bottom box exists.
        /// </summary>
        public MathBox AltChild { get { if (!HasAlternate) return null; return _bottom; } }

        /// <summary>
        /// Runs when the stack's base changes and swaps the visible top line while keeping
        /// selection state.
        /// </summary>
        private void _stack_BaseChange(object sender, EventArgs e)
        {
            // Child[1] is the rendered value inside the equals box; its selection is carried to
            // the new top line.
            bool topSelected = _top.Child[1].Selected;
            bool bottomSelected = _bottom != null && _bottom.Selected;

            // Same base choice as in Initialize; an unsupported base throws.
            if (_stack.ModeBase == 2)
                _top = _topBin;
            else if (_stack.ModeBase == 10)
                _top = _topDec;
            else if (_stack.ModeBase == 16)
                _top = _topHex;
            else
                throw new Exception();

            // In decimal mode the bottom may be hidden, e.g. "(500)" for 500, so a selection on it
            // moves to the top line so it is not left on an undrawn box.
            if (bottomSelected && !HasAlternate)
                _top.Child[1].Selected = true;
            else
                _top.Child[1].Selected = topSelected;

            // Marks layout stale so the next PrePaint measures the new top line.
            Dirty = true;
            // Divides out the current horizontal scale factor, Transform.Elements[0], on both axes
            // before relayout.
            TransformScale(1f / Transform.Elements[0], 1f / Transform.Elements[0]);
            // The sender is cast to Box, so the event source has to be one.
            Invalidate((Box)sender);
        }

        // backwards compatability
        public static MathValue IrrationalToEquation(Irrational value, DrawProps draw)
        {
            // Digit-group separators are on by default.
            return IrrationalToEquation(value, draw, true);
        }
        public static MathValue IrrationalToEquation(Irrational value, DrawProps draw, bool separator)
        {
            // Uses the shared StackNumberFormat and base 10.
            return IrrationalToEquation(value, draw, separator, StackNumberFormat, 10);
        }
        /// <summary>
        /// Converts a value to a display expression by testing its runtime type in a fixed order,
        /// first match wins. Complex, percent, Int64 and prime-factor values come before the
        /// Perfect check, so they ignore it; integer, rational and the closed forms below it are
        /// only reached when Perfect is set and the value is not approximate. Any unhandled type
        /// throws NotImplementedException.
        /// </summary>
        public static MathValue IrrationalToEquation(Irrational value, DrawProps draw, bool separator, NumberFormat format, int intBase)
        {
            if (value is IrrationalComplex)
            {
                var complex = value as IrrationalComplex;
                var real = complex.real;
                var imag = complex.imaginary;

                // A purely imaginary value becomes i, -i, or k times i, with k parenthesized when
                // its Priority ranks below PriorityMultiplyDivide.
                if (real.approximate == 0)
                {
                    if (imag.approximate == 1)
                        return new MathI(draw);

                    if (imag.approximate == -1)
                        return new MathNegation(new MathI(draw), draw);

                    var imagMath = IrrationalToEquation(imag, draw, true, format, intBase);
                    if (imagMath.Priority < PriorityMultiplyDivide)
                        imagMath = new MathParen(imagMath, draw);
                    return new MathMultiply(imagMath, new MathI(draw), draw);
                }

                // An imaginary part of exactly 1 or -1 drops its coefficient, e.g. 3 + i and 3 -
                // i.
                if (imag.approximate == 1)
                    return new MathAdd(IrrationalToEquation(real, draw, false, format, intBase), new MathI(draw), draw);

                if (imag.approximate == -1)
                    return new MathSubtract(IrrationalToEquation(real, draw, false, format, intBase), new MathI(draw), draw);

                // A negative imaginary part is made positive and subtracted so no "+ -" shows,
                // e.g. real 3 and imaginary -2 render as 3 - 2·i.
                if (imag.approximate >= 0)
                {
                    var imagMath = IrrationalToEquation(imag, draw, false, format, intBase);
                    if (imagMath.Priority < PriorityMultiplyDivide)
                        imagMath = new MathParen(imagMath, draw);
                    return new MathAdd(IrrationalToEquation(real, draw, false, format, intBase),
                        new MathMultiply(imagMath, new MathI(draw), draw), draw);
                }
                else
                {
                    var imagMath = IrrationalToEquation(imag.Abs(), draw, false, format, intBase);
                    if (imagMath.Priority < PriorityMultiplyDivide)
                        imagMath = new MathParen(imagMath, draw);
                    return new MathSubtract(IrrationalToEquation(real, draw, false, format, intBase),
                    new MathMultiply(imagMath, new MathI(draw), draw), draw);
                }
            }

            if (value is IrrationalPercent)
            {
                // The stored fraction is scaled by 100, e.g. 0.25 becomes 25 and shows as 25%;
                // this inner call uses StackNumberFormat and base 10, not the passed format or
                // base.
                MathValue percent = IrrationalToEquation(((IIrrationalPercent)value).actualValue * IrrationalInteger.Create(100), draw, separator);
                // Multiplications are parenthesized as well as lower priorities so the percent
                // sign cannot read as binding to only the last factor.
                if (percent.Priority < PriorityMultiplyDivide || percent is MathMultiply)
                    percent = new MathParen(percent, draw);

                return new MathPercent(percent, draw);
            }

            if (value is IrrationalInt64)
            {
                var asInt64 = value as IrrationalInt64;
                // A base of 2 or 16 selects binary or hex; any other base falls to decimal.
                if (intBase == 2)
                    return new MathBinaryAtom(asInt64, draw);                
                if (intBase == 16)
                    return new MathHexAtom(asInt64, draw);
                return new MathDecimalAtom(asInt64, draw);
            }

            // Builds a left-nested product of the factors, with a power wherever an exponent
            // exceeds 1, e.g. 360 gives ((2^3 · 3^2) · 5); with zero factors null is returned.
            if (value is IrrationalPrimeFactorization)
            {
                IrrationalPrimeFactorization asPFact = value as IrrationalPrimeFactorization;
                MathValue mathValue = null;
                for (int ct = 0; ct < asPFact.Factors; ct++)
                {
                    if (mathValue == null)
                    {
                        if (asPFact.Exponent(ct).integer > 1)
                            mathValue = new MathPower(new MathAtom(asPFact.Base(ct).integer, draw), 
                                    new MathAtom(asPFact.Exponent(ct).integer, draw), draw);
                        else if (!asPFact.Complete && ct + 1 == asPFact.Factors)
                            mathValue = new MathAtom(asPFact.Base(ct).integer, asPFact.Base(ct).integer.ToString() + "*", draw);
                        else
                            mathValue = new MathAtom(asPFact.Base(ct).integer, draw);
                    }
                    else
                    {
                        if (asPFact.Exponent(ct).integer > 1)
                            mathValue = new MathMultiply(mathValue, new MathPower(new MathAtom(asPFact.Base(ct).integer, draw), 
                                new MathAtom(asPFact.Exponent(ct).integer, draw), draw), draw);
                        else if (!asPFact.Complete && ct + 1 == asPFact.Factors)
                            mathValue = new MathMultiply(mathValue, 
                                new MathAtom(asPFact.Base(ct).integer, asPFact.Base(ct).integer.ToString() + "*", draw), draw);
                        else
                            mathValue = new MathMultiply(mathValue, new MathAtom(asPFact.Base(ct).integer, draw), draw);
                    }
                }
                
                return mathValue;
            }

            // Decimal text is used for approximate values and whenever Perfect is cleared, even
            // for exact values.
            if (value is IrrationalApproximate || (format & NumberFormat.Perfect) == 0)
            {
                // Infinities use the infinity symbol, with the culture's negative sign in front
                // when negative; NaN uses the culture's own NaN text.
                if (!value.IsFinite())
                {
                    var numberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                    numberFormat.PositiveInfinitySymbol = "\u221E";
                    numberFormat.NegativeInfinitySymbol = numberFormat.NegativeSign + "\u221E";
                    string s = value.approximate.ToString(numberFormat);
                    // A decimal separator is appended when absent so the text reads like the other
                    // decimal results.
                    if (!s.Contains(numberFormat.NumberDecimalSeparator))
                        s += numberFormat.NumberDecimalSeparator;
                    return new MathAtom(value.approximate, s, draw);
                }

                // Builds "0." plus one placeholder per precision digit, e.g. Fixed | 3 gives
                // "0.000" and Default gives "0." followed by fifteen '#'.
                string formatString = "0.";
                if (format.HasFlag(NumberFormat.Fixed))
                    formatString += "".PadRight((int)format & (int)NumberFormat.PrecisionMask, '0');
                else
                    formatString += "".PadRight((int)format & (int)NumberFormat.PrecisionMask, '#');
                // Prefixing "#," turns on digit grouping, e.g. 1234.5 becomes "1,234.5" in a
                // culture that groups with commas.
                if (separator)
                    formatString = "#," + formatString;

                if (format.HasFlag(NumberFormat.Engineering))
                    return new MathEngAtom(value.approximate, formatString, draw);

                // The invariant "g" form tells when a value is large or small enough for exponent
                // notation, e.g. 1e20 gives "1E+20", which then goes to scientific display even
                // without the Scientific flag.
                string general = value.approximate.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
                if (format.HasFlag(NumberFormat.Scientific) || general.ToUpperInvariant().Contains("E"))
                    return new MathSciAtom(value.approximate, formatString, draw);

                System.Globalization.NumberFormatInfo formatInfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                formatInfo.PositiveInfinitySymbol = "\u221E";
                formatInfo.NegativeInfinitySymbol = formatInfo.NegativeSign + "\u221E";
                // The culture's format is used here, unlike the invariant test above, so
                // separators match the user's locale.
                string formatted = value.approximate.ToString(formatString, formatInfo);
                // Whole results keep a trailing separator, e.g. 12 with '#' placeholders becomes
                // "12.".
                if (!formatted.Contains(formatInfo.NumberDecimalSeparator))
                    formatted += formatInfo.NumberDecimalSeparator;
                return new MathAtom(value.approximate, formatted, draw);
            }

            if (value is IrrationalInteger)
            {
                var integer = value as IrrationalInteger;
                // Exact integers show no decimal separator, e.g. 1234567 gives "1,234,567" with
                // grouping on in a comma culture.
                string formatted = integer.integer.ToString(separator ? "#,0" : "0");
                return new MathAtom(value, formatted, draw);
            }

            if (value is IrrationalRational)
            {
                var rational = value as IrrationalRational;
                // The fraction is built from the absolute numerator and any minus sign is put
                // outside, e.g. -3/4 becomes −(3/4).
                MathValue rationalMath = new MathDivide(
                    new MathAtom(IrrationalInteger.Create(Math.Abs(rational.numerator)), draw),
                    new MathAtom(IrrationalInteger.Create(rational.denominator), draw), draw);
                if (rational.numerator < 0)
                    rationalMath = new MathNegation(rationalMath, draw);
                return rationalMath;
            }

            if (value is IrrationalPI)
            {
                var pi = value as IrrationalPI;
                
                // The coefficient a/b wraps π: with b above 1 it gives |a|·π/b, leaving out a
                // factor of 1, then negates, e.g. -3/4 gives −(3π/4).
                MathValue piMath = new MathPI(draw);
                if (pi.coefficient.denominator > 1)
                {
                    if (Math.Abs(pi.coefficient.numerator) > 1)
                        piMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(Math.Abs(pi.coefficient.numerator)), draw), piMath, draw);
                    piMath = new MathDivide(piMath, new MathAtom(IrrationalInteger.Create(pi.coefficient.denominator), draw), draw);
                    if (pi.coefficient.numerator < 0)
                        piMath = new MathNegation(piMath, draw);
                }
                else
                {
                    // With a whole coefficient, 1 gives π, -1 gives −π, and any other value
                    // multiplies with its sign kept in the atom, e.g. -2 gives -2·π.
                    if (pi.coefficient.numerator == 1)
                    { }
                    else if (pi.coefficient.numerator == -1)
                        piMath = new MathNegation(piMath, draw);
                    else
                        piMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(pi.coefficient.numerator), draw), piMath, draw);
                }
                return piMath;
            }

            if (value is IrrationalExp)
            {
                var exp = value as IrrationalExp;
                MathValue expMath = new MathE(draw);
                // The exponent is rendered recursively without separators and left out when it
                // equals One, giving plain e.
                MathValue power = MathResult.IrrationalToEquation((Irrational)exp.exponent, draw, false);                
                if (power.Value != Irrational.One)
                        expMath = new MathPower(expMath, power, draw);

                // The absolute numerator multiplies and the denominator divides, and the sign is
                // applied last, e.g. a coefficient of -2/3 gives −(2·e^x/3).
                if (exp.coefficient.numerator > 1)
                    expMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(exp.coefficient.numerator), draw), expMath, draw);
                else if (exp.coefficient.numerator < -1)
                    expMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(exp.coefficient.numerator).Abs(), draw), expMath, draw);
                if (exp.coefficient.denominator > 1)
                    expMath = new MathDivide(expMath, new MathAtom(IrrationalInteger.Create(exp.coefficient.denominator), draw), draw);
                if (exp.coefficient.numerator < 0)
                    expMath = MathNegation.Make(expMath).Clone(draw);
                return expMath;
            }
            
            if (value is IrrationalLn)
            {
                var ln = value as IrrationalLn;
                // The ln argument is the exponent fraction, shown in parentheses.
                MathValue lnMath = new MathAtom(ln.exponent.numerator, draw);
                // With a whole argument the coefficient is split as (|a|·ln(n))/b; with a
                // fractional argument it becomes a leading fraction instead, e.g. a -1/2
                // coefficient on ln of 3/2 gives −((1/2)·ln(3/2)).
                if (ln.exponent.denominator == 1)
                {
                    lnMath = new MathLn(new MathParen(lnMath, draw), draw);
                    if (ln.coefficient.numerator > 1)
                        lnMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(ln.coefficient.numerator), draw), lnMath, draw);
                    else if (ln.coefficient.numerator < -1)
                        lnMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(ln.coefficient.numerator).Abs(), draw), lnMath, draw);
                    if (ln.coefficient.denominator > 1)
                        lnMath = new MathDivide(lnMath, new MathAtom(IrrationalInteger.Create(ln.coefficient.denominator), draw), draw);
                }
                else
                {
                    lnMath = new MathDivide(lnMath, new MathAtom(ln.exponent.denominator, draw), draw);
                    lnMath = new MathLn(new MathParen(lnMath, draw), draw);
                    // When the coefficient has a denominator the fraction |a|/b goes in front even
                    // if |a| is 1.
                    if (ln.coefficient.denominator > 1)
                        lnMath = new MathMultiply(new MathDivide(new MathAtom(IrrationalInteger.Create(ln.coefficient.numerator).Abs(), draw),
                                new MathAtom(IrrationalInteger.Create(ln.coefficient.denominator), draw), draw), lnMath, draw);
                    else if (ln.coefficient.numerator > 1 || ln.coefficient.numerator < -1)
                        lnMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(ln.coefficient.numerator).Abs(), draw), lnMath, draw);
                }
                // The sign is applied once, after the magnitude is built, on both branches.
                if (ln.coefficient.numerator < 0)
                    lnMath = MathNegation.Make(lnMath).Clone(draw);
                return lnMath;
            }
            
            if (value is IrrationalLog)
            {
                var log = value as IrrationalLog;
                // Same layout as the ln case, with the base picking the function: 10 gives log, 2
                // gives log2, and any other base gives a log with its base shown.
                MathValue logMath = new MathAtom(log.exponent.numerator, draw);
                if (log.exponent.denominator == 1)
                {
                    if (log.lbase.integer == 10)
                    {
                        logMath = new MathLog(new MathParen(logMath, draw), draw);
                    }
                    else if (log.lbase.integer == 2)
                    {
                        logMath = new MathLog2(new MathParen(logMath, draw), draw);
                    }
                    else
                    {
                        logMath = new MathLogn(new MathParen(logMath, draw), new MathAtom(log.lbase.integer, draw), draw);
                    }
                    if (log.coefficient.numerator > 1)
                        logMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(log.coefficient.numerator), draw), logMath, draw);
                    else if (log.coefficient.numerator < -1)
                        logMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(log.coefficient.numerator).Abs(), draw), logMath, draw);
                    if (log.coefficient.denominator > 1)
                        logMath = new MathDivide(logMath, new MathAtom(IrrationalInteger.Create(log.coefficient.denominator), draw), draw);
                }
                else
                {
                    logMath = new MathDivide(logMath, new MathAtom(log.exponent.denominator, draw), draw);
                    if (log.lbase.integer == 10)
                    {
                        logMath = new MathLog(new MathParen(logMath, draw), draw);
                    }
                    else if (log.lbase.integer == 2)
                    {
                        logMath = new MathLog2(new MathParen(logMath, draw), draw);
                    }
                    else
                    {
                        logMath = new MathLogn(new MathParen(logMath, draw), new MathAtom(log.lbase.integer, draw), draw);
                    }
                    if (log.coefficient.denominator > 1)
                        logMath = new MathMultiply(new MathDivide(new MathAtom(IrrationalInteger.Create(log.coefficient.numerator).Abs(), draw),
                                new MathAtom(IrrationalInteger.Create(log.coefficient.denominator), draw), draw), logMath, draw);
                    else if (log.coefficient.numerator > 1 || log.coefficient.numerator < -1)
                        logMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(log.coefficient.numerator).Abs(), draw), logMath, draw);
                }
                // The sign is applied once, after the magnitude is built, on both branches.
                if (log.coefficient.numerator < 0)
                    logMath = MathNegation.Make(logMath).Clone(draw);
                return logMath;
            }

            if (value is IrrationalSqrt)
            {
                var sqrt = value as IrrationalSqrt;
                // The coefficient a/b is applied around √n as in the π case, but with the
                // numerator inside the division, e.g. 3/2·√5 gives (3·√5)/2 and -1/2·√5 gives
                // −(√5/2).
                MathValue sqrtMath = new MathSqrt(new MathAtom(sqrt.radicant.integer, draw), draw);
                if (sqrt.coefficient.denominator > 1)
                {
                    if (sqrt.coefficient.numerator == 1)
                        sqrtMath = new MathDivide(sqrtMath, new MathAtom(IrrationalInteger.Create(sqrt.coefficient.denominator), draw), draw);
                    else if (sqrt.coefficient.numerator == -1)
                        sqrtMath = new MathNegation(new MathDivide(sqrtMath, new MathAtom(IrrationalInteger.Create(sqrt.coefficient.denominator), draw), draw), draw);
                    else if (sqrt.coefficient.numerator > 1)
                        sqrtMath = new MathDivide(new MathMultiply(new MathAtom(IrrationalInteger.Create(sqrt.coefficient.numerator), draw), sqrtMath, draw),
                            new MathAtom(IrrationalInteger.Create(sqrt.coefficient.denominator), draw), draw);
                    else if (sqrt.coefficient.numerator < -1)
                        sqrtMath = new MathNegation(new MathDivide(new MathMultiply(new MathAtom(IrrationalInteger.Create(-sqrt.coefficient.numerator), draw), sqrtMath, draw),
                            new MathAtom(IrrationalInteger.Create(sqrt.coefficient.denominator), draw), draw), draw);
                }
                else
                {
                    if (sqrt.coefficient.numerator == 1)
                    { }
                    else if (sqrt.coefficient.numerator == -1)
                        sqrtMath = new MathNegation(sqrtMath, draw);
                    else
                        sqrtMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(sqrt.coefficient.numerator), draw), sqrtMath, draw);
                }
                return sqrtMath;
            }
            
            if (value is IrrationalNRoot)
            {
                var nroot = value as IrrationalNRoot;
                MathValue nrootMath = new MathAtom(nroot.radicant.integer, draw);
                // A power other than 1 on the radicand switches to fractional-exponent form, e.g.
                // radicand 2, power 3, root 5 gives 2^(3/5); otherwise a root sign with its index
                // is used.
                if (nroot.radPow.integer != 1)
                    nrootMath = new MathPower(nrootMath, new MathDivide(new MathAtom(nroot.radPow.integer, draw), new MathAtom(nroot.root, draw), draw), draw);
                else
                    nrootMath = new MathNRoot(new MathAtom(nroot.root, draw), nrootMath, draw);
                // The coefficient is handled exactly as in the square-root case.
                if (nroot.coefficient.denominator > 1)
                {
                    if (nroot.coefficient.numerator == 1)
                        nrootMath = new MathDivide(nrootMath, new MathAtom(IrrationalInteger.Create(nroot.coefficient.denominator), draw), draw);
                    else if (nroot.coefficient.numerator == -1)
                        nrootMath = new MathNegation(new MathDivide(nrootMath, new MathAtom(IrrationalInteger.Create(nroot.coefficient.denominator), draw), draw), draw);
                    else if (nroot.coefficient.numerator > 1)
                        nrootMath = new MathDivide(new MathMultiply(new MathAtom(IrrationalInteger.Create(nroot.coefficient.numerator), draw), nrootMath, draw),
                            new MathAtom(IrrationalInteger.Create(nroot.coefficient.denominator), draw), draw);
                    else if (nroot.coefficient.numerator < -1)
                        nrootMath = new MathNegation(new MathDivide(new MathMultiply(new MathAtom(IrrationalInteger.Create(-nroot.coefficient.numerator), draw), nrootMath, draw),
                            new MathAtom(IrrationalInteger.Create(nroot.coefficient.denominator), draw), draw), draw);
                }
                else
                {
                    if (nroot.coefficient.numerator == 1)
                    { }
                    else if (nroot.coefficient.numerator == -1)
                        nrootMath = new MathNegation(nrootMath, draw);
                    else
                        nrootMath = new MathMultiply(new MathAtom(IrrationalInteger.Create(nroot.coefficient.numerator), draw), nrootMath, draw);
                }
                return nrootMath;
            }
            
            if (value is IrrationalTuple)
            {
                var tuple = value as IrrationalTuple;
                // Multiplying by the shared denominator gives a sum of two root terms that can
                // each be rendered alone, and the denominator is divided back at the end.
                var tupleValue = (value * IrrationalInteger.Create(tuple.denominator.integer)) as IIrrationalSum;

                var irrational1 = tupleValue[0] as IIrrationalRoot;
                var irrational2 = tupleValue[1] as IIrrationalRoot;
                
                MathValue tupleMath;
                // When only the first term is negative the terms are swapped so the text starts
                // positive, e.g. −√2 + √3 shows as √3 − √2; the sub-terms use StackNumberFormat.
                if (irrational1.coefficient.numerator < 0 && irrational2.coefficient.numerator > 0)
                    tupleMath = new MathSubtract(IrrationalToEquation((Irrational)irrational2, draw, false), IrrationalToEquation(((Irrational)irrational1).Negate(), draw, false), draw);
                else if (irrational2.coefficient.numerator > 0)
                    tupleMath = new MathAdd(IrrationalToEquation((Irrational)irrational1, draw, false), IrrationalToEquation((Irrational)irrational2, draw, false), draw);
                else
                    tupleMath = new MathSubtract(IrrationalToEquation((Irrational)irrational1, draw, false), IrrationalToEquation(((Irrational)irrational2).Negate(), draw, false), draw);    
                    
                // A denominator of 1 adds no division.
                if (tuple.denominator.integer > 1)
                    tupleMath = new MathDivide(tupleMath, new MathAtom(tuple.denominator.integer, draw), draw);
                return tupleMath;
            }

            if (value is IrrationalTupleSqrt)
            {
                var tuple = value as IrrationalTupleSqrt;
                // The radicand is itself a compound value and is rendered recursively inside the
                // root.
                MathValue tupleMath = new MathSqrt(IrrationalToEquation((Irrational)tuple.radicant, draw, false), draw);
                // The absolute numerator multiplies, the denominator divides, and any minus sign
                // wraps the whole.
                if (Math.Abs(tuple.coefficient.numerator) > 1)
                    tupleMath = new MathMultiply(new MathAtom(Math.Abs(tuple.coefficient.numerator), draw), tupleMath, draw);
                if (tuple.coefficient.denominator > 1)
                    tupleMath = new MathDivide(tupleMath, new MathAtom(tuple.coefficient.denominator, draw), draw);
                if (tuple.coefficient.numerator < 0)
                    tupleMath = new MathNegation(tupleMath, draw);
                return tupleMath;
            }

            // Reached by any value type not matched above.
            throw new NotImplementedException();
        }

        public static string Alternate(Irrational value)
        {
            // Allows an empty result when the alternate would repeat the top line.
            return Alternate(value, false);
        }

        /// <summary>
        /// Builds the short parenthesized approximation for the bottom line. Magnitudes are scaled
        /// to three significant digits with a suffix from StackBox, and band edges sit at ...5 so
        /// rounding stays in the band, e.g. 1234 gives "(1.23" + ThousandSuffix + ")", 9995 gives
        /// "(10.0" + ThousandSuffix + ")", and -1234 takes the second format section, giving
        /// "(-1.23" + ThousandSuffix + ")".
        /// </summary>
        public static string Alternate(Irrational value, bool neverEmpty)
        {
            if (value is IrrationalComplex)
            {
                // Both parts are forced non-empty, then the inner parentheses are trimmed so the
                // result reads "(real, imag)".
                var realAlt = Alternate(value.real, true);
                var imagAlt = Alternate(value.imaginary, true);
                return realAlt.TrimEnd(')') + ", " + imagAlt.TrimStart('(');
            }

            var number = value.approximate;
            string displayString = "";

            if (Math.Abs(number) >= 999.5 && Math.Abs(number) < 9995.0)
                displayString = (number / 1000.0).ToString("(#.00" + StackBox.ThousandSuffix + ");(-#.00" + StackBox.ThousandSuffix + ")");
            if (Math.Abs(number) >= 9995.0 && Math.Abs(number) < 99950.0)
                displayString = (number / 1000.0).ToString("(##.0" + StackBox.ThousandSuffix + ");(-##.0" + StackBox.ThousandSuffix + ")");
            if (Math.Abs(number) >= 99950.0 && Math.Abs(number) < 999500.0)
                displayString = (number / 1000.0).ToString("(###." + StackBox.ThousandSuffix + ");(-###." + StackBox.ThousandSuffix + ")");
            if (Math.Abs(number) >= 999500.0 && Math.Abs(number) < 9995000.0)
                displayString = (number / 1000000.0).ToString("(#.00" + StackBox.MillionSuffix + ");(-#.00" + StackBox.MillionSuffix + ")");
            if (Math.Abs(number) >= 9995000.0 && Math.Abs(number) < 99950000.0)
                displayString = (number / 1000000.0).ToString("(##.0" + StackBox.MillionSuffix + ");(-##.0" + StackBox.MillionSuffix + ")");
            if (Math.Abs(number) >= 99950000.0 && Math.Abs(number) < 999500000.0)
                displayString = (number / 1000000.0).ToString("(###." + StackBox.MillionSuffix + ");(-###." + StackBox.MillionSuffix + ")");
            if (Math.Abs(number) >= 999500000.0 && Math.Abs(number) < 9995000000.0)
                displayString = (number / 1000000000.0).ToString("(#.00" + StackBox.BillionSuffix + ");(-#.00" + StackBox.BillionSuffix + ")");
            if (Math.Abs(number) >= 9995000000.0 && Math.Abs(number) < 99950000000.0)
                displayString = (number / 1000000000.0).ToString("(##.0" + StackBox.BillionSuffix + ");(-##.0" + StackBox.BillionSuffix + ")");
            if (Math.Abs(number) >= 99950000000.0 && Math.Abs(number) < 999500000000.0)
                displayString = (number / 1000000000.0).ToString("(###." + StackBox.BillionSuffix + ");(-###." + StackBox.BillionSuffix + ")");
            if (Math.Abs(number) >= 999500000000.0 && Math.Abs(number) < 9995000000000.0)
                displayString = (number / 1000000000000.0).ToString("(#.00" + StackBox.TrillionSuffix + ");(-#.00" + StackBox.TrillionSuffix + ")");
            if (Math.Abs(number) >= 9995000000000.0 && Math.Abs(number) < 99950000000000.0)
                displayString = (number / 1000000000000.0).ToString("(##.0" + StackBox.TrillionSuffix + ");(-##.0" + StackBox.TrillionSuffix + ")");
            if (Math.Abs(number) >= 99950000000000.0 && Math.Abs(number) < 999500000000000.0)
                displayString = (number / 1000000000000.0).ToString("(###." + StackBox.TrillionSuffix + ");(-###." + StackBox.TrillionSuffix + ")");

            // Quadrillion and quintillion bands apply only to values that are not approximate; an
            // approximate value reaches only the sliver just under 1e15 and gets no band above
            // that.
            if ((displayString == "") && !(value is IrrationalApproximate))
            {
                if (Math.Abs(number) >= 999500000000000.0 && Math.Abs(number) < 9995000000000000.0)
                    displayString = (number / 1000000000000000.0).ToString("(#.00" + StackBox.QuadrillionSuffix + ");(-#.00" + StackBox.QuadrillionSuffix + ")");
                if (Math.Abs(number) >= 9995000000000000.0 && Math.Abs(number) < 99950000000000000.0)
                    displayString = (number / 1000000000000000.0).ToString("(##.0" + StackBox.QuadrillionSuffix + ");(-##.0" + StackBox.QuadrillionSuffix + ")");
                if (Math.Abs(number) >= 99950000000000000.0 && Math.Abs(number) < 999500000000000000.0)
                    displayString = (number / 1000000000000000.0).ToString("(###." + StackBox.QuadrillionSuffix + ");(-###." + StackBox.QuadrillionSuffix + ")");
                if (Math.Abs(number) >= 999500000000000000.0 && Math.Abs(number) < 9995000000000000000.0)
                    displayString = (number / 1000000000000000000.0).ToString("(#.00" + StackBox.QuintillionSuffix + ");(-#.00" + StackBox.QuintillionSuffix + ")");
                if (Math.Abs(number) >= 9995000000000000000.0 && Math.Abs(number) < 99950000000000000000.0)
                    displayString = (number / 1000000000000000000.0).ToString("(##.0" + StackBox.QuintillionSuffix + ");(-##.0" + StackBox.QuintillionSuffix + ")");
                if (Math.Abs(number) >= 99950000000000000000.0 && Math.Abs(number) < 999500000000000000000.0)
                    displayString = (number / 1000000000000000000.0).ToString("(###." + StackBox.QuintillionSuffix + ");(-###." + StackBox.QuintillionSuffix + ")");
            }
            else
            {
                if (Math.Abs(number) >= 999500000000000.0 && Math.Abs(number) < 1000000000000000.0)
                    displayString = (number / 1000000000000000.0).ToString("(#.00" + StackBox.QuadrillionSuffix + ");(-#.00" + StackBox.QuadrillionSuffix + ")");
            }

            // When no band matched, fixed-width integers show their raw value, e.g. an Int32 of
            // 500 gives "(500)"; at 999.5 and above they take the suffixed band form.
            if ((displayString == "") && (value is IrrationalInt8))
                displayString = "(" + ((value as IrrationalInt8).Int8).ToString() + ")";
            if ((displayString == "") && ((value is IrrationalInt16)))
                displayString = "(" + ((value as IrrationalInt16).Int16).ToString() + ")";
            if ((displayString == "") && (value is IrrationalInt32))
                displayString = "(" + ((value as IrrationalInt32).Int32).ToString() + ")";
            if ((displayString == "") && (value is IrrationalInt64))
                displayString = "(" + ((value as IrrationalInt64).Int64).ToString() + ")";

            // don't show alternate when it is entirely redudant
            if (displayString == "")
                if (neverEmpty || (!(value is IrrationalInteger) && !(value is IrrationalApproximate)))
                {
                    var numberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                    numberFormat.PositiveInfinitySymbol = "\u221E";
                    numberFormat.NegativeInfinitySymbol = numberFormat.NegativeSign + "\u221E";
                    // g6 keeps six significant digits and uses the culture's symbols, including
                    // the infinity symbol set just above.
                    string ds = "(" + number.ToString("g6", numberFormat) + ")";
                    if (Double.IsNaN(number))
                        return ds;
                    if (Double.IsInfinity(number))
                        return ds;
                    // A separator is inserted when missing so whole values still look decimal,
                    // e.g. "(2)" becomes "(2.0)" and "(1E+20)" becomes "(1.0E+20)".
                    if (ds.Contains(numberFormat.NumberDecimalSeparator))
                        return ds;
                    if (ds.Contains("E"))
                        return ds.Insert(ds.IndexOf('E'), numberFormat.NumberDecimalSeparator + "0");
                    else
                        return ds.Insert(ds.IndexOf(')'), numberFormat.NumberDecimalSeparator + "0");
                }

            return displayString;
        }

        /// <summary>
        /// Decides whether the bottom line is drawn. Binary and hex tops always show an existing
        /// bottom, and so does the general path, where _topDec is null. In decimal Int64 mode the
        /// bottom shows only if its text holds a decimal separator or a space, so a repeat such as
        /// "(500)" stays hidden.
        /// </summary>
        public bool HasAlternate
        {
            get
            {
                System.Globalization.NumberFormatInfo numberFormat = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                return (_bottom != null) &&
                    ((_top == _topBin) || (_top == _topHex) || (_topDec == null) ||
                    _bottom.ToString().Contains(numberFormat.NumberDecimalSeparator) || _bottom.ToString().Contains(" "));
            }
        }
        /// <summary>
        /// Lays out the box only while Dirty and fixes whether Paint draws the bottom.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            if (HasAlternate)
            {
                // Dividing out the bottom's current scale returns it to unit scale before
                // measuring, and the 0.66 scale is applied again afterwards.
                _bottom.TransformScale(1 / _bottom.Transform.Elements[0], 1 / _bottom.Transform.Elements[0]);
                _top.PrePaint(g);
                _bottom.PrePaint(g);
                _bottom.TransformScale(_bottomScale, _bottomScale);

                LocalUpperLeft = new PointF(0f, 0f);
                // The box is as wide as the wider line and as tall as both lines plus padding.
                LocalLowerRight = new PointF(Math.Max(_top.Width, _bottom.Width), _top.Height + _bottom.Height + LocalPadding);

                // Both lines are right-aligned, the top to the upper-right corner and the bottom
                // to the lower-right, so digits line up on the right.
                _top.Translate(_top.UpperRight, LocalUpperRight);
                _bottom.Translate(_bottom.LowerRight, LocalLowerRight);
                _drawBottom = true;
            }
            else
            {
                _top.PrePaint(g);
                LocalUpperLeft = new PointF(0f, 0f);
                LocalLowerRight = new PointF(_top.Width, _top.Height);

                _top.Translate(_top.UpperRight, LocalUpperRight);
                _drawBottom = false;
            }

            Dirty = false;
 
        }
        /// <summary>
        /// Draws within this box's transform, with the bottom included only as PrePaint last
        /// decided.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            _top.Paint(g);
            if (_drawBottom)
                _bottom.Paint(g);
            PopMatrix(g);
        }

        public override PointF LocalCentroid
        {
            // Taken from the top line, so anything aligning on this box follows the main value and
            // not the bottom.
            get { return _top.Centroid; }
        }
        public override bool MouseClick(PointF pt, float tolerance)
        {
            // Each line is tested first against its bounds widened by tolerance, then given the
            // point converted into its own coordinates through its inverse transform.
            if (pt.X - tolerance <= _top.Right && pt.X + tolerance >= _top.Left &&
                pt.Y - tolerance <= _top.Bottom && pt.Y + tolerance >= _top.Top &&
                _top.MouseClick(_top.Transform.InvertTransformPoint(pt), tolerance))
                return true;

            if (_bottom != null && pt.X - tolerance <= _bottom.Right && pt.X + tolerance >= _bottom.Left &&
                pt.Y - tolerance <= _bottom.Bottom && pt.Y + tolerance >= _bottom.Top &&
                _bottom.MouseClick(_bottom.Transform.InvertTransformPoint(pt), tolerance))
                return true;

            return false;
        }
        /// <summary>
        /// Reading uses the base state, but setting selects the top line instead of the whole box.
        /// </summary>
        public override bool Selected
        {
            get { return base.Selected; }
            set { _top.Selected = value; }
        }
        /// <summary>
        /// Up from the bottom goes to the top, and Down from the top goes to the bottom when one
        /// exists. Any other move asks the parent; when it lands on another result, arriving with
        /// Up picks that result's bottom line if present, and arriving with Down picks its top
        /// line.
        /// </summary>
        public override Box OnKeyDirection(KeyDirection dir, Box src)
        {
            Box ret = null;
            if (src == _bottom && dir == KeyDirection.Up)
                ret = _top;
            else if (src == _top && dir == KeyDirection.Down && _bottom != null)
                ret = _bottom;
            else
            {
                ret = Parent.OnKeyDirection(dir, this);
                if (ret is MathResult && (ret as MathResult)._bottom != null && dir == KeyDirection.Up)
                    ret = (ret as MathResult)._bottom;
                if (ret is MathResult && dir == KeyDirection.Down)
                    ret = (ret as MathResult)._top;
            }
            // A null src marks navigation entering from outside, so the target is selected here.
            if (src == null && ret != null)
                ret.Selected = true;
            return ret;
        }

        /// <summary>
        /// _top is the line shown now; the three base variants are set only on the Int64 stack path
        /// and stay null otherwise.
        /// </summary>
        private MathValue _top, _topBin, _topDec, _topHex;
        /// <summary>
        /// Null when no alternate text was made.
        /// </summary>
        private MathStringAtom _bottom;
        /// <summary>
        /// Scale for the bottom line, relative to the top line.
        /// </summary>
        private const float _bottomScale = 0.66f;
        /// <summary>
        /// Null on the general path; Clone tests it to choose which constructor to call.
        /// </summary>
        private StackBox _stack;

        /// <summary>
        /// Written by Initialize and PrePaint, read by Paint.
        /// </summary>
        private bool _drawBottom;
    }
}
