/*
 * Represents real values in degrees-minutes-seconds form and converts between that text and
 * Irrational values. parse splits typed text on the °, ' and " marks. get_dmsString turns a value
 * back into text from truncated degrees, whole minutes and rounded seconds, carrying any 60 into
 * the next unit. With an empty console, the MathDMS Action converts the top stack value to a DMS
 * node; otherwise it normalizes the typed text and enters it once seconds are present. MathToDMS
 * wraps an expression so that its result is shown as a MathDMS while the equation keeps the
 * operand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Leaf node whose display string is the DMS text of its value; it has no operands, so
    /// CloneReplace just clones and MultiVarFunction ignores its input.
    /// </summary>
    public sealed class MathDMS : MathValue
    {
        public override MathValue Clone(DrawProps draw) { return new MathDMS(Value, draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return Clone(draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input) { return Value; };
        }

        /// <summary>
        /// Only the real part of the given value is kept, both as Value and as the source of the
        /// display string.
        /// </summary>
        public MathDMS(Irrational value, DrawProps draw) : base(value.real, get_dmsString(value.real), draw) { }

        public Irrational Degrees
        {
            get
            {
                return get_degrees(Value);
            }
        }
        public Irrational Minutes
        {
            get
            {
                return get_minutes(Value);
            }
        }
        public Irrational Seconds
        {
            get
            {
                return get_seconds(Value);
            }
        }

        /// <summary>
        /// Truncation moves toward zero, so 12.75 gives 12 and −12.75 gives −12, and the sign stays
        /// on the degrees.
        /// </summary>
        public static Irrational get_degrees(Irrational value)
        {
            return value.Truncate();
        }
        /// <summary>
        /// Works on the absolute fractional part, so minutes are never negative: 12.5125 gives
        /// 0.5125 × 60 = 30.75, which truncates to 30.
        /// </summary>
        public static Irrational get_minutes(Irrational value)
        {
            return ((value - get_degrees(value)).Abs() * IrrationalInteger.Create(60)).Truncate().Abs();
        }
        /// <summary>
        /// Seconds are the remainder of the minutes step times 60: for 12.5125 this is (30.75 − 30)
        /// × 60 = 45. Results that are not IrrationalInteger are rounded to two decimals through
        /// their double approximation, which can yield 60.00 for get_dmsString to carry.
        /// </summary>
        public static Irrational get_seconds(Irrational value)
        {
            var seconds = ((value - get_degrees(value)).Abs() * IrrationalInteger.Create(60) - get_minutes(value)) * IrrationalInteger.Create(60).Abs();
            if (seconds is IrrationalInteger) { return seconds; }
            return IrrationalApproximate.Create(Math.Round(seconds.approximate * 100) / 100);
        }

        public static string get_dmsString(Irrational value)
        {
            return get_dmsString(value, true);
        }
        /// <summary>
        /// With strip true, zero units are left out and 0° is returned when every unit is zero.
        /// With strip false, degrees are always written, and minutes are written whenever seconds
        /// follow, so entry text keeps its positions. Seconds are tested against both an exact and
        /// an approximate zero because get_seconds can return either kind.
        /// </summary>
        public static string get_dmsString(Irrational value, bool strip)
        {
            var d = get_degrees(value);
            var m = get_minutes(value);
            var s = get_seconds(value);

            var ri0 = Irrational.Zero;
            var ri0d = IrrationalApproximate.Create(0);
            var ri1 = Irrational.One;
            var ri60 = IrrationalInteger.Create(60);

            // Carries after rounding: seconds of 60 become one more minute, and 60 minutes become
            // one more degree. For example, 59 minutes with seconds rounded to 60.00 end as one
            // more degree, 0 minutes and approximate zero seconds.
            if (s >= ri60)
            {
                m += ri1;
                s -= ri60;
            }
            if (m >= ri60)
            {
                d += ri1;
                m -= ri60;
            }

            if (strip)
            {
                var ds = (d != ri0 ? d.ToString() + "°" : "") + (m != ri0 ? m.ToString() + "'" : "") + (s != ri0 && s != ri0d ? s.ToString() + "\"" : "");
                if (ds.Length == 0)
                {
                    ds = "0°";
                }
                // Minutes and seconds are unsigned, and degrees are zero for values between −1 and
                // 0, so the sign is restored here: −0.5 gives 30' and then −30'.
                if (value.approximate < 0 && !ds.StartsWith("-"))
                {
                    ds = "-" + ds;
                }
                return ds;
            }
            else {
                // A value of 12 degrees plus 5 seconds reads 12°0'5" here but 12°5" in strip mode.
                var ds = d.ToString() + "°";
                if (m != ri0 || s != ri0 && s != ri0d)
                {
                    ds += m.ToString() + "'";
                }
                if (s != ri0 && s != ri0d)
                {
                    ds += s.ToString() + "\"";
                }
                if (value.approximate < 0 && !ds.StartsWith("-"))
                {
                    ds = "-" + ds;
                }
                return ds;
            }
        }

        public override void PrePaint(BoxGraphics g) { PrePaintString(g); }
        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintString(g);
        }
        public override int Priority { get { return PriorityConstant; } }

        /// <summary>
        /// Splits on all three marks, so 12°30'45" gives the parts 12, 30 and 45 plus a trailing
        /// empty part. Each part is read first as an int and then as a double; a part that parses
        /// as neither, such as the empty one, adds nothing.
        /// </summary>
        public static Irrational parse(string s)
        {
            var parts = s.Split('°', '\'', '"');

            int wholeNumber = 0;
            double decimalNumber = 0;
            var value = Irrational.Zero;
            if (parts.GetLength(0) > 0)
            {
                var degreesText = parts[0];
                if (int.TryParse(degreesText, out wholeNumber))
                {
                    value += IrrationalInteger.Create(wholeNumber);
                }
                else if (double.TryParse(degreesText, out decimalNumber))
                {
                    value += IrrationalApproximate.Create(decimalNumber);
                }
            }
            if (parts.GetLength(0) > 1)
            {
                var minutesText = parts[1];
                if (int.TryParse(minutesText, out wholeNumber))
                {
                    // Minutes follow the sign of the degrees so that −12°30' means −12.5 rather
                    // than −11.5; whole minutes are added as the exact rational n/60.
                    if (value.approximate >= 0) value += IrrationalRational.Create(wholeNumber, 60); else value -= IrrationalRational.Create(wholeNumber, 60);
                }
                else if (double.TryParse(minutesText, out decimalNumber))
                {
                    if (value.approximate >= 0) value += IrrationalApproximate.Create(decimalNumber / 60d); else value -= IrrationalApproximate.Create(decimalNumber / 60d);
                }
            }
            if (parts.GetLength(0) > 2)
            {
                var secondsText = parts[2];
                if (int.TryParse(secondsText, out wholeNumber))
                {
                    // Seconds use n/3600, so 12°30'45 adds 45/3600 = 0.0125 for a total of
                    // 12.5125.
                    if (value.approximate >= 0) value += IrrationalRational.Create(wholeNumber, 3600); else value -= IrrationalRational.Create(wholeNumber, 3600);
                }
                else if (double.TryParse(secondsText, out decimalNumber))
                {
                    if (value.approximate >= 0) value += IrrationalApproximate.Create(decimalNumber / 3600d); else value -= IrrationalApproximate.Create(decimalNumber / 3600d);
                }
            }
            // Degrees of −0 parse as 0, so the minutes were added as positive; the leading minus
            // restores the sign, turning −0°30' into −0.5.
            if (s.StartsWith("-") && value.approximate > 0)
            {
                value = value.Negate();
            }
            return value;
        }

        /// <summary>
        /// Console parser hook that works only in scientific mode. keepLooking stays true on both
        /// null returns so that other parsers can try the text, and it is false only when text
        /// containing a DMS mark has been consumed here.
        /// </summary>
        public static MathValue ConsoleValue(StackBox s, out bool keepLooking)
        {
            keepLooking = true;
            if (!s.IsScientific) { return null; }

            if (s.Console.Text.Contains("°") || s.Console.Text.Contains("'") || s.Console.Text.Contains("\""))
            {
                Irrational value = parse(s.Console.Text);
                keepLooking = false;
                return new MathDMS(value, StackBox.EquationDrawProps);
            }
            return null;
        }

        /// <summary>
        /// Negation yields a new DMS node over the negated value, always drawn with the equation
        /// draw properties.
        /// </summary>
        public override MathValue BetterNegate() { return new MathDMS(Value.Negate(), StackBox.EquationDrawProps); }
        /// <summary>
        /// Only a negative value is unnegated here; non-negative values defer to the base
        /// behaviour.
        /// </summary>
        public override MathValue BetterUnNegate()
        {
            if (Value.approximate < 0) { return BetterNegate(); }
            return base.BetterUnNegate();
        }

        /// <summary>
        /// Writes one element named after the full type name, with the attributes that match the
        /// kind of value: integer, approximate, or numerator plus denominator, all in invariant
        /// culture. A value of any other kind gets no attributes, and Deserialize answers that with
        /// NotImplementedException.
        /// </summary>
        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(this.GetType().FullName);
            if (Value is IrrationalInteger)
            {
                x.WriteAttributeString("integer", (Value as IrrationalInteger)?.integer.ToString(CultureInfo.InvariantCulture));
            }
            if (Value is IrrationalApproximate)
            {
                x.WriteAttributeString("approximate", (Value as IrrationalApproximate)?.approximate.ToString(CultureInfo.InvariantCulture));
            }
            if (Value is IrrationalRational)
            {
                x.WriteAttributeString("numerator", (Value as IrrationalRational)?.numerator.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("denominator", (Value as IrrationalRational)?.denominator.ToString(CultureInfo.InvariantCulture));
            }
            x.WriteEndElement();
        }
        /// <summary>
        /// Checks the attributes in the order integer, approximate, then numerator with
        /// denominator, and pushes a new stack item holding the DMS node and its result. The third
        /// branch needs both rational attributes.
        /// </summary>
        public static void Deserialize(StackBox s, XmlNode x)
        {
            string sinteger = x.Attributes?.GetNamedItem("integer")?.Value;
            string sapproximate = x.Attributes?.GetNamedItem("approximate")?.Value;
            string snumerator = x.Attributes?.GetNamedItem("numerator")?.Value;
            string sdenominator = x.Attributes?.GetNamedItem("denominator")?.Value;

            if (sinteger != null)
            {
                MathValue newEquation = new MathDMS(IrrationalInteger.Create(long.Parse(sinteger, CultureInfo.InvariantCulture)), StackBox.EquationDrawProps);
                MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(newEquation, newResults));
            }
            else if (sapproximate != null)
            {
                MathValue newEquation = new MathDMS(IrrationalApproximate.Create(double.Parse(sapproximate, CultureInfo.InvariantCulture)), StackBox.EquationDrawProps);
                MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(newEquation, newResults));
            }
            else if (snumerator != null && sdenominator != null)
            {
                MathValue newEquation = new MathDMS(IrrationalRational.Create(long.Parse(snumerator, CultureInfo.InvariantCulture), long.Parse(sdenominator, CultureInfo.InvariantCulture)), StackBox.EquationDrawProps);
                MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(newEquation, newResults));
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// DMS key: outside scientific mode it only beeps. With an empty console it converts the
        /// top stack value; otherwise it treats the key press as the next unit mark for the text
        /// being typed.
        /// </summary>
        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.IsScientific) { StackBox.Beep(); return; }

            if (s.Console.Text == "")
            {
                // The top item must be an atom whose value lies in int range and is not an
                // IIrrationalInt64. The results value is then checked the same way, with a beep if
                // it fails.
                if (s.EnsureParameters(x => x is MathAtom && x.Value.approximate <= int.MaxValue && x.Value.approximate >= int.MinValue && !(x.Value is IIrrationalInt64)))
                {
                    if (s.Peek.Results.Value.approximate > int.MaxValue || s.Peek.Results.Value.approximate < int.MinValue || s.Peek.Results.Value is IIrrationalInt64) { StackBox.Beep(); return; }

                    // Only the stripped equation's value is kept, so the stack receives a DMS leaf
                    // rather than the expression that produced the value.
                    MathValue currentEquation = new MathDMS(s.Pop().Equation.StripDisplay().Value, StackBox.EquationDrawProps);
                    MathValue newResults = new MathResult(currentEquation.Value, StackBox.ResultsDrawProps);
                    s.Push(new StackItem(currentEquation, newResults));
                }
            }
            else
            {
                // These flags record which units the user has already typed, judged by the marks
                // and by digits after the last mark: 12°30 counts as having minutes, and 12°30'45
                // counts as having seconds.
                bool isNeg = s.Console.Text.StartsWith("-");
                bool hasDegrees = s.Console.Text.Contains("°");
                bool hasMinutes = s.Console.Text.Contains("'") || (hasDegrees && !s.Console.Text.EndsWith("°"));
                bool hasSeconds = s.Console.Text.Contains("\"") || (hasMinutes && s.Console.Text.Contains("'") && !s.Console.Text.EndsWith("'"));

                Irrational value = parse(s.Console.Text);
                // Values outside int range are entered as plain decimal text instead, with a beep.
                if (value.approximate > int.MaxValue || value.approximate < int.MinValue)
                {
                    s.Console.Text = value.approximate.ToString();
                    StackBox.Enter(s);
                    StackBox.Beep();
                    return;
                }
                // The text is rebuilt in unstripped form, and the zero units appended below keep a
                // typed zero unit visible: 12°0 parses to 12, renders as 12°, and then becomes
                // 12°0'.
                s.Console.Text = get_dmsString(value, false);
                if (hasMinutes && !s.Console.Text.Contains("'"))
                {
                    s.Console.Text += "0'";
                }
                if (hasSeconds && !s.Console.Text.Contains("\""))
                {
                    s.Console.Text += "0\"";
                }
                if (isNeg && !s.Console.Text.StartsWith("-"))
                {
                    s.Console.Text = "-" + s.Console.Text;
                }
                // Entry is complete once a seconds mark exists. Trace: 12 becomes 12°, then 12°30
                // becomes 12°30', then 12°30'45 becomes 12°30'45" and is entered.
                if (s.Console.Text.Contains("\""))
                {
                    StackBox.Enter(s);
                }
            }
        };
    }

    /// <summary>
    /// Display wrapper that shows the operand followed by a ➝ dms label, passes the operand's value
    /// through unchanged and evaluates through the operand's own function.
    /// </summary>
    public sealed class MathToDMS : MathDouble
    {
        public override MathValue Clone(DrawProps draw) { return LHS.Clone(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathToDMS(LHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input) { return LHS.MultiVarFunction(variableId)(input); };
        }

        public MathToDMS(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("➝ dms", draw), lhs.Value, draw) { }
        public override int Priority { get { return PriorityFunction; } }

        /// <summary>
        /// Hands back what _lhs.InternalExplode() gives rather than this wrapper, so actions that
        /// call StripDisplay on a popped item work on the operand.
        /// </summary>
        public override MathValue StripDisplay()
        {
            return (MathValue)_lhs.InternalExplode();
        }

        /// <summary>
        /// Rejects complex values, IIrrationalInt64 values and anything outside int range. The
        /// equation keeps the labelled expression, and the result wraps a MathDMS so that it is
        /// shown in DMS form.
        /// </summary>
        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(x => !(x.Value is IrrationalComplex) && !(x.Value is IIrrationalInt64) && x.Value.approximate <= int.MaxValue && x.Value.approximate >= int.MinValue)) { return; }

            MathValue currentEquation = new MathToDMS(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(new MathDMS(currentEquation.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            s.Push(new StackItem(currentEquation, newResults));
        };
    }
}
