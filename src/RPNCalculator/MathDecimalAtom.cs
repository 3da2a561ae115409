/*
 * Shows a fixed-width integer as a base-10 atom whose text comes from value.ToString(10).
 * ConsoleValue parses console input when the calculator is in non-scientific base-10 mode. Unlike
 * its binary and hex counterparts, it can flip sign through BetterNegate and BetterUnNegate.
 * Serialize records the integer's width and value, including the boolean case. DeserializeBlock
 * passes reading back to MathAtom.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Standard integer-formatted decimal boxes.
    /// </summary>
    public class MathDecimalAtom : MathAtom
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathDecimalAtom(((IIrrationalInt64)Value), draw);
        }

        /// <summary>
        /// Replaces this atom when it appears in oldValues. It uses newValue when the first old
        /// value equals this Value, and the negation of newValue otherwise; the negation is applied
        /// before the 'as' cast. Selected is preserved.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            if (oldValues.Contains(this))
            {
                if (oldValues[0].Value == Value)
                {
                    var v = new MathDecimalAtom(newValue.Value as IIrrationalInt64, draw);
                    if (Selected)
                        v.Selected = true;

                    return v;
                }
                else
                {
                    var v = new MathDecimalAtom(-newValue.Value as IIrrationalInt64, draw);
                    if (Selected)
                        v.Selected = true;

                    return v;
                }
            }
            else
                return Clone(draw);
        }

        
        /// <summary>
        /// The display string is computed once here, so a different value always needs a new atom.
        /// </summary>
        public MathDecimalAtom(IIrrationalInt64 value, DrawProps draw)
            : base((Irrational)value, display_string(value), draw)
        {
        }

        public static string display_string(IIrrationalInt64 value)
        {
            return value.ToString(10);
        }

        public static string display_string(IIrrationalInt64 value, bool prefix)
        {
            return value.ToString(10, prefix);
        }

        /// <summary>
        /// Leaves keepLooking true and returns null unless the mode is non-scientific base 10.
        /// After that point keepLooking is false whatever the parse result.
        /// </summary>
        public static MathValue ConsoleValue(StackBox s, out bool keepLooking)
        {
            keepLooking = true;

            if (s.IsScientific)
                return null;
            if (s.ModeBase != 10)
                return null;

            keepLooking = false;

            Irrational parsed = null;

            // Only the 1-bit case limits text length. The wider widths leave range checking to
            // each TryParse.
            if (s.ModeBits == 1 && s.Console.Text.Length <= 1)
                IrrationalBool.TryParse(s.Console.DrawnText, out parsed);
            if (s.ModeBits == 8)
                IrrationalInt8.TryParse(s.Console.DrawnText, out parsed);
            if (s.ModeBits == 16)
                IrrationalInt16.TryParse(s.Console.DrawnText, out parsed);
            if (s.ModeBits == 32)
                IrrationalInt32.TryParse(s.Console.DrawnText, out parsed);
            if (s.ModeBits == 64)
                IrrationalInt64.TryParse(s.Console.DrawnText, out parsed);

            // Returns null when no branch parsed, for example for an unmatched ModeBits value or
            // text that could not be read.
            if (!(parsed is IIrrationalInt64))
                return null;

            return new MathDecimalAtom(parsed as IIrrationalInt64, StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Converts this value to its opposite sign if possible.
        /// </summary>
        public override MathValue BetterNegate()
        {
            // Builds a new atom from the negated value with the shared equation drawing
            // properties, not this atom's own ones.
            return new MathDecimalAtom((IIrrationalInt64)Value.Negate(), StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Converts this value to a positive if possible.
        /// </summary>
        public override MathValue BetterUnNegate()
        {
            // Negative values are negated and anything else gives null: -5 becomes 5, while 0 and
            // 7 return null.
            if (Value.approximate < 0)
                return BetterNegate();
            return null;
        }

        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(GetType().FullName);
            // Tests Bool first, then widths from 8 to 64 bits. Only the first matching type writes
            // its attribute.
            if (Value is IrrationalBool)
                x.WriteAttributeString("Bool", (Value as IrrationalBool)?.Bool.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt8)
                x.WriteAttributeString("Int8", (Value as IrrationalInt8)?.Int8.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt16)
                x.WriteAttributeString("Int16", (Value as IrrationalInt16)?.Int16.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt32)
                x.WriteAttributeString("Int32", (Value as IrrationalInt32)?.Int32.ToString(CultureInfo.InvariantCulture));
            else if (Value is IrrationalInt64)
                x.WriteAttributeString("Int64", (Value as IrrationalInt64)?.Int64.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
        }

        public static new void DeserializeBlock(StackBox s, XmlNode x)
        {
            MathAtom.DeserializeBlock(s, x);
        }
    }
}
