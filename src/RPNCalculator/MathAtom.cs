/*
 * A leaf of an equation that holds an Irrational value and its display text. It evaluates to that
 * constant whatever the variables are, and paints its text with a highlight. It takes part in
 * macro editing through selection and CloneReplace. Static helpers build atoms from the console
 * text or from a results box. Serialize writes one typed attribute for the value and falls back to
 * the generic irrational serializer, and DeserializeBlock reads an atom back and pushes it with a
 * fresh result.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// A number leaf of an equation (the editable atoms of a macro).
    /// </summary>
    public class MathAtom : MathValue
    {
        public override MathValue Clone(DrawProps draw)
        {
            // Passes ToString() as the display, so the clone keeps this atom's text, including a
            // sign changed by BetterNegate.
            return new MathAtom(Value, ToString(), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // When this atom is one being replaced, it becomes newValue if its value equals the
            // first old value, and otherwise the negation of newValue. E.g. with old values 3 and
            // −3 and new value 5, they become 5 and −5. The negated case is a plain atom rather
            // than a clone of newValue's structure.
            if (oldValues.Contains(this))
            {
                var v = oldValues[0].Value == Value ? newValue.Clone(draw) : new MathAtom(-newValue.Value, draw);
                if (Selected)
                    v.Selected = true;

                return v;
            }
            else
                return Clone(draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The input array is ignored, so the atom is a constant for any variable values.
            return input => Value;
        }

        public override int Priority
        {
            get { return PriorityConstant; }
        }

        public MathAtom(Irrational value, DrawProps draw)
            : base(value, draw)
        {
        }

        public MathAtom(Irrational value, string display, DrawProps draw)
            : base(value, display, draw)
        {
        }

        public MathAtom(long value, DrawProps draw)
            : base(IrrationalInteger.Create(value), draw)
        {
        }

        public MathAtom(long value, string display, DrawProps draw)
            : base(IrrationalInteger.Create(value), display, draw)
        {
        }

        public MathAtom(double value, DrawProps draw)
            : base(IrrationalApproximate.Create(value), draw)
        {
        }

        public MathAtom(double value, string display, DrawProps draw)
            : base(IrrationalApproximate.Create(value), display, draw)
        {
        }

        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintString(g);
        }

        public override void PaintMacroHighlight(MacroBox m, BoxGraphics g)
        {
            PushMatrix(g);
            m.PaintMacroHighlight(this, g);
            PopMatrix(g);
        }

        public override bool MacroMouseClick(PointF pt)
        {
            if (!Selected)
            {
                Selected = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the console in scientific mode: an integer, else a floating point number.
        /// </summary>
        public static MathValue ConsoleValue(StackBox s, out bool keepLooking)
        {
            keepLooking = true;

            // Outside scientific mode keepLooking stays true, so the caller is told to keep
            // looking; in scientific mode this is the last word, even when it returns null.
            if (!s.IsScientific)
                return null;

            keepLooking = false;

            long l;
            double d;
            // Text containing the current culture's decimal separator skips the integer path; with
            // "." as separator, "12" becomes an exact integer and "12.0" an approximate double.
            if (!s.Console.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) && long.TryParse(s.Console.Text, out l))
                return new MathAtom(l, StackBox.EquationDrawProps);
            if (double.TryParse(s.Console.Text, out d))
                return new MathAtom(d, StackBox.EquationDrawProps);
            return null;
        }

        /// <summary>
        /// Turns a results box back into an editable equation, based integers in the given base.
        /// </summary>
        public static MathValue EquationFromResult(MathValue results, int modeBase)
        {
            // Fixed-width integer values are rebuilt in the given base through
            // IrrationalToEquation; any other value becomes a plain atom.
            if (results.Value is IIrrationalInt64)
                return MathResult.IrrationalToEquation(results.Value, StackBox.EquationDrawProps, false, MathResult.StackNumberFormat, modeBase);
            return new MathAtom(results.Value, StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Converts this value to its opposite sign if possible.
        /// </summary>
        public override MathValue BetterNegate()
        {
            string display = ToString();
            // Adds or removes a leading minus on the display text along with Value.Negate(), e.g.
            // "2.5" and "-2.5"; it never returns null.
            return new MathAtom(Value.Negate(), display.StartsWith("-") ? display.Substring(1) : "-" + display, StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Converts this value to a positive if possible.
        /// </summary>
        public override MathValue BetterUnNegate()
        {
            // Only a negative approximation is flipped; zero, positive and NaN values (complex
            // values approximate to NaN) return null.
            if (Value.approximate < 0)
                return BetterNegate();
            return null;
        }

        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(typeof(MathAtom).FullName);
            // The display attribute is written only when the text differs from the value's own.
            if (ToString() != Value.ToString())
                x.WriteAttributeString("display", ToString());
            // Exactly one value attribute is written: the first matching type in this order, with
            // IrrationalInteger checked before the fixed-width types. The "R" round-trip format
            // with the invariant culture lets the double read back exactly.
            if (Value is IrrationalInteger)
                x.WriteAttributeString("integer", (Value as IrrationalInteger).integer.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalApproximate)
                x.WriteAttributeString("approximate", Value.approximate.ToString("R", CultureInfo.InvariantCulture));
            else if (Value is IrrationalBool)
                x.WriteAttributeString("Bool", (Value as IrrationalBool).Bool.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt8)
                x.WriteAttributeString("Int8", (Value as IrrationalInt8).Int8.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt16)
                x.WriteAttributeString("Int16", (Value as IrrationalInt16).Int16.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt32)
                x.WriteAttributeString("Int32", (Value as IrrationalInt32).Int32.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt64)
                x.WriteAttributeString("Int64", (Value as IrrationalInt64).Int64.ToString(CultureInfo.InvariantCulture));
            else
                SerializeIrrational(Value, x, false);
            x.WriteEndElement();
        }

        public static void DeserializeBlock(StackBox s, XmlNode x)
        {
            MathValue v = (MathValue)XmlHelpers.DeserializeMathBox(x, StackBox.EquationDrawProps, false);
            // The result box is built from the deserialized value with this stack.
            s.Push(new StackItem(v, new MathResult(v.Value, s, StackBox.ResultsDrawProps)));
        }
    }
}
