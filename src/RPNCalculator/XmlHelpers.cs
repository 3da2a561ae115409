/*
 * Reads typed values out of XML attributes and builds calculator expression objects from XML
 * elements. The attribute readers come in layers: the plain string reader throws when the
 * attribute is missing, the overloads with a default return that default instead, and the float,
 * int and bool readers parse the string with the invariant culture and can add inclusive range
 * checks. DeserializeMathBox maps each element name to a type in the RPNCalculator namespace and
 * turns child elements into constructor arguments by recursion. It hands atom types to
 * DeserializeMathAtom, which takes a value from one of several mutually exclusive attributes or
 * from a single child. Failures are raised as plain exceptions whose messages name the attribute
 * or element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace RPNCalculator
{
    public abstract class XmlHelpers
    {
        /// <summary>
        /// The attribute is looked up by exact name, and a missing attribute is an error here,
        /// unlike in the defaulting overloads below.
        /// </summary>
        public static string AttributeToString(XmlNode node, string attribute)
        {
            XmlNode attr = node.Attributes[attribute];
            if (attr == null) throw new System.Exception("Attribute '" + attribute + "' not found");
            return attr.Value;
        }

        /// <summary>
        /// Matching uses string equality, so it is case-sensitive: with the values 'left' and
        /// 'right', 'Left' throws. A missing attribute throws from the plain overload before the
        /// list is checked.
        /// </summary>
        public static string AttributeToString(XmlNode node, string attribute, string[] acceptableValues)
        {
            string value = XmlHelpers.AttributeToString(node, attribute);
            if (Array.Exists(acceptableValues, v => value == v))
                return value;
            throw new System.Exception("Attribute '" + attribute + "' expects {'" + String.Join("' | '", acceptableValues) + "'}.  Received '" + value + "'.");
        }

        /// <summary>
        /// Only absence yields defaultValue; any value that is present is returned unchanged,
        /// whatever its content.
        /// </summary>
        public static string AttributeToString(XmlNode node, string attribute, string defaultValue)
        {
            XmlAttribute attr = node.Attributes[attribute];
            if (attr == null) return defaultValue;
            return attr.Value;
        }

        public static string AttributeToString(XmlNode node, string attribute, string[] acceptableValues, string defaultValue)
        {
            // The (string)null cast selects the defaulting overload, because a bare null would be
            // ambiguous with the string[] overload. A missing attribute returns defaultValue,
            // while a present value outside the list still throws.
            string value = XmlHelpers.AttributeToString(node, attribute, (string)null);
            if (value == null) return defaultValue;
            if (Array.Exists(acceptableValues, v => value == v))
                return value;
            throw new System.Exception("Attribute '" + attribute + "' expects {'" + String.Join("' | '", acceptableValues) + "'}.  Received '" + value + "'.");
        }

        /// <summary>
        /// NumberStyles.Float with the invariant culture accepts a sign, a '.' decimal point and an
        /// exponent, but no group separators, on any machine locale: '2.5e1' gives 25 and '1,5'
        /// throws.
        /// </summary>
        public static float AttributeToFloat(XmlNode node, string attribute)
        {
            float result;
            string s = XmlHelpers.AttributeToString(node, attribute);
            if (Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            throw new System.Exception("Attribute '" + attribute + "' expects a numeric value.  Received '" + s + "'.");
        }

        public static float AttributeToFloat(XmlNode node, string attribute, float acceptableMin, float acceptableMax)
        {
            float value = XmlHelpers.AttributeToFloat(node, attribute);
            // Both bounds are inclusive, so min 0 and max 1 accept 0 and 1 themselves.
            if (value >= acceptableMin && value <= acceptableMax)
                return value;
            throw new System.Exception("Attribute '" + attribute + "' expects a value between " + acceptableMin.ToString() + " and " + acceptableMax.ToString() + ".  Received '" + value + "'.");
        }

        /// <summary>
        /// Parsing is the same as in the required overload. Only absence falls back to
        /// defaultValue, and present text that is not a number still throws.
        /// </summary>
        public static float AttributeToFloat(XmlNode node, string attribute, float defaultValue)
        {
            string s = XmlHelpers.AttributeToString(node, attribute, (string)null);
            if (s == null) return defaultValue;

            float result;
            if (Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            throw new System.Exception("Attribute '" + attribute + "' expects a numeric value.  Received '" + s + "'.");
        }

        public static float AttributeToFloat(XmlNode node, string attribute, float acceptableMin, float acceptableMax, float defaultValue)
        {
            // Presence is tested first, so a missing attribute returns defaultValue without a
            // range check. A present value is read again and must parse and lie in range,
            // otherwise this throws instead of returning the default.
            if (XmlHelpers.AttributeToString(node, attribute, (string)null) == null) return defaultValue;
            return XmlHelpers.AttributeToFloat(node, attribute, acceptableMin, acceptableMax);
        }

        public static int AttributeToInt(XmlNode node, string attribute)
        {
            int result;
            var attr = XmlHelpers.AttributeToString(node, attribute);
            // NumberStyles.Integer allows only surrounding whitespace and a leading sign. '1.0'
            // fails, and '3000000000' exceeds Int32, so TryParse fails and this throws.
            if (Int32.TryParse(attr, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            throw new System.Exception("Attribute '" + attribute + "' expects an integer value.  Received '" + attr + "'.");
        }

        public static int AttributeToInt(XmlNode node, string attribute, int acceptableMin, int acceptableMax)
        {
            int value = XmlHelpers.AttributeToInt(node, attribute);
            if (value >= acceptableMin && value <= acceptableMax)
                return value;
            throw new System.Exception("Attribute '" + attribute + "' expects a value between " + acceptableMin.ToString() + " and " + acceptableMax.ToString() + ".  Received '" + value + "'.");
        }

        /// <summary>
        /// This mirrors the float overload: absence returns defaultValue and malformed text throws.
        /// </summary>
        public static int AttributeToInt(XmlNode node, string attribute, int defaultValue)
        {
            string s = XmlHelpers.AttributeToString(node, attribute, (string)null);
            if (s == null) return defaultValue;

            int result;
            if (Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            throw new System.Exception("Attribute '" + attribute + "' expects an integer value.  Received '" + s + "'.");
        }

        public static int AttributeToInt(XmlNode node, string attribute, int acceptableMin, int acceptableMax, int defaultValue)
        {
            // As with floats, a missing attribute bypasses the range check, and a present value
            // must parse and fit the inclusive range.
            if (XmlHelpers.AttributeToString(node, attribute, (string)null) == null) return defaultValue;
            return XmlHelpers.AttributeToInt(node, attribute, acceptableMin, acceptableMax);
        }

        public static bool? AttributeToNullableBool(XmlNode node, string attribute)
        {
            // Only the lowercase words are accepted, so 'True' or '1' throws, and a missing
            // attribute maps to null rather than false.
            string s = XmlHelpers.AttributeToString(node, attribute, new string[] { "true", "false" }, null);
            if (s == null) return null;
            return s == "true";
        }

        /// <summary>
        /// Resolves text of the form 'Type.Field' to the value of a field: 'X.Y' looks up type
        /// RPNCalculator.X and reads its field Y. Text without exactly one dot, an unknown type or
        /// field, a null field value, or a value that is neither a StackBox.StackAction nor a
        /// MacroBox.MacroAction all throw. Type.GetType without an assembly name searches only the
        /// calling assembly and the core library.
        /// </summary>
        private object AttributeToAction(XmlNode node, string attribute)
        {
            string act = XmlHelpers.AttributeToString(node, attribute);
            var split = act.Split('.');
            if (split.Count() != 2) 
                throw new System.Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + act + "'.");
            Type type = Type.GetType("RPNCalculator." + split[0]);
            if (type == null) 
                throw new System.Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + act + "'.");
            // GetValue(null) reads the field without an instance, which is how a static field is
            // read.
            var field = type.GetField(split[1])?.GetValue(null);
            if (field == null) 
                throw new System.Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + act + "'.");
            if (field is StackBox.StackAction) 
                return field;
            if (field is MacroBox.MacroAction) 
                return field;
            throw new System.Exception("Attribute '" + attribute + "' expects a valid event.  Received '" + act + "'.");
        }

        public static MathBox DeserializeMathBox(XmlNode mathBox, DrawProps draw, bool treatUnknownNamesAsAtoms)
        {
            try
            {
                // The element name is the type name, with the namespace added when it is absent,
                // so <MathAtom> and <RPNCalculator.MathAtom> resolve to the same type.
                string typeName = mathBox.Name;
                if (!typeName.StartsWith("RPNCalculator."))
                    typeName = "RPNCalculator." + typeName;
                Type type = Type.GetType(typeName);
                // The recursive calls in this class pass false, so an unknown name below the
                // outermost element always throws.
                if (type == null && treatUnknownNamesAsAtoms)
                    type = typeof(MathAtom);
                if (type == null)
                    throw new System.Exception("Unexpected type " + mathBox.Name);
                if (!typeof(MathBox).IsAssignableFrom(type))
                    throw new System.Exception("Unexpected type " + mathBox.Name);
                // MathAtom and its subclasses are built from attributes by DeserializeMathAtom
                // instead of by constructor lookup.
                if (typeof(MathAtom).IsAssignableFrom(type))
                    return DeserializeMathAtom(type, mathBox, draw);

                List<object> parameters = new List<object>();
                List<Type> paramTypes = new List<Type>();

                // Each child element becomes one constructor argument in document order, and its
                // runtime type goes into the signature. For example, an element with two children
                // looks for a constructor taking (type of first, type of second, DrawProps).
                foreach (XmlNode child in mathBox.ChildNodes)
                {
                    parameters.Add(DeserializeMathBox(child, draw, false));
                    paramTypes.Add(parameters.Last().GetType());
                }

                if (type == typeof(MathStringAtom))
                {
                    // MathStringAtom also needs the required 'display' text, which is placed after
                    // the child arguments.
                    string display = AttributeToString(mathBox, "display");
                    parameters.Add(display);
                    paramTypes.Add(typeof(string));
                }

                // DrawProps is always the last constructor parameter.
                parameters.Add(draw);
                paramTypes.Add(typeof(DrawProps));

                // A null here means no public constructor matches the signature built above, i.e.
                // the element has the wrong number or kind of children.
                ConstructorInfo constructor = type.GetConstructor(paramTypes.ToArray());
                if (constructor == null)
                    throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");
                MathBox result = constructor.Invoke(parameters.ToArray()) as MathBox;
                if (result == null)
                    throw new System.Exception("Unable to create '" + mathBox.Name + "'");
                return result;
            }
            catch (System.Exception e)
            {
                // Each nesting level appends its own element name and ID, so a failure two levels
                // down reads 'message', then '\tfrom Inner(id)', then '\tfrom Outer(id)' on
                // separate lines.
                throw new System.Exception(e.Message + "\n\tfrom " + (mathBox?.Name ?? "MathBox") + "(" + (mathBox?.Attributes?.GetNamedItem("ID")?.Value) + ")");
            }
        }

        /// <summary>
        /// Builds an atom from exactly one source: one of the attributes integer, approximate,
        /// Bool, Int8, Int16, Int32 or Int64, or a single child element. When present, the optional
        /// 'display' attribute makes the result a plain MathAtom that carries that text.
        /// </summary>
        public static MathValue DeserializeMathAtom(Type t, XmlNode mathBox, DrawProps draw)
        {
            if (!typeof(MathAtom).IsAssignableFrom(t))
                throw new System.Exception("Unexpected type " + mathBox.Name);

            // Get the value attributes
            string attrInteger = XmlHelpers.AttributeToString(mathBox, "integer", (string)null);
            string attrApprox = XmlHelpers.AttributeToString(mathBox, "approximate", (string)null);
            string attrBool = XmlHelpers.AttributeToString(mathBox, "Bool", (string)null);
            string attrInt8 = XmlHelpers.AttributeToString(mathBox, "Int8", (string)null);
            string attrInt16 = XmlHelpers.AttributeToString(mathBox, "Int16", (string)null);
            string attrInt32 = XmlHelpers.AttributeToString(mathBox, "Int32", (string)null);
            string attrInt64 = XmlHelpers.AttributeToString(mathBox, "Int64", (string)null);

            // sum the potential value attributes
            int valueAttributeCount =
                (attrInteger == null ? 0 : 1) +
                (attrApprox == null ? 0 : 1);

            // sum the potential irrational attributes
            int irrationalAttributeCount =
                (attrBool == null ? 0 : 1) +
                (attrInt8 == null ? 0 : 1) +
                (attrInt16 == null ? 0 : 1) +
                (attrInt32 == null ? 0 : 1) +
                (attrInt64 == null ? 0 : 1);

            // With one value attribute present, children are forbidden; with none, a child must
            // supply the value.
            if (valueAttributeCount + irrationalAttributeCount > 1)
                throw new System.Exception("{integer | approximate | Bool | Int8 | Int16 | Int32 | Int64} cannot coexist.");
            else if (valueAttributeCount + irrationalAttributeCount == 1)
            {
                if (mathBox.ChildNodes?.Count > 0)
                    throw new System.Exception("Expecting 0 child nodes.  Received " + mathBox.ChildNodes.Count.ToString());
            }
            else if (valueAttributeCount + irrationalAttributeCount == 0)
            {
                if (mathBox.ChildNodes?.Count == 0)
                    throw new Exception("Expecting attribute {integer | approximate | Bool | Int8 | Int16 | Int32 | Int64} or a child node");
            }

            // Ensure at most one child node
            if (mathBox.ChildNodes?.Count > 1)
                throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");

            // Ensure no integer | approximate in MathBinaryAtom, MathDecimalAtom, MathHexAtom
            if (t == typeof(MathBinaryAtom) && valueAttributeCount > irrationalAttributeCount)
                throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");
            // By this point at most one attribute is present, so valueAttributeCount >
            // irrationalAttributeCount holds exactly when integer or approximate was given. Like
            // MathBinaryAtom above, MathDecimalAtom and MathHexAtom accept only the fixed-width
            // attributes or a child.
            if (t == typeof(MathDecimalAtom) && valueAttributeCount > irrationalAttributeCount)
                throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");
            if (t == typeof(MathHexAtom) && valueAttributeCount > irrationalAttributeCount)
                throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");

            // Get display
            string display = XmlHelpers.AttributeToString(mathBox, "display", (string)null);

            // Create a new atom with named output
            if (attrInteger != null)
            {
                long i;
                // 'integer' must fit a signed 64-bit value; '9223372036854775808' fails to parse
                // and throws.
                if (Int64.TryParse(attrInteger, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    if (display == null)
                        return new MathAtom(i, draw);
                    else
                        return new MathAtom(i, display, draw);
                }
                else
                    throw new Exception("Attribute 'integer' expects a 64-bit integer value.  Received '" + attrInteger + "'.");
            }
            else if (attrApprox != null)
            {
                double d;
                // 'approximate' is read as a double in the invariant culture, e.g. '0.5' or
                // '1e-3'.
                if (Double.TryParse(attrApprox, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    if (display == null)
                        return new MathAtom(d, draw);
                    else
                        return new MathAtom(d, display, draw);
                }
                else
                    throw new Exception("Attribute 'approximate' expects a 64-bit floating point value.  Received '" + attrApprox + "'.");
            }
            else if (attrBool != null)
            {
                IrrationalNumber.Irrational result;
                if (IrrationalNumber.IrrationalBool.TryParse(attrBool, out result))
                {
                    // A display text overrides the requested type and gives a plain MathAtom.
                    // Otherwise the element type selects MathBinaryAtom or MathHexAtom, and every
                    // other atom type, MathAtom included, gets a MathDecimalAtom. The Int8 to
                    // Int64 branches below follow the same rule.
                    if (display != null)
                        return new MathAtom(result, display, draw);
                    else if (t == typeof(MathBinaryAtom))
                        return new MathBinaryAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else if (t == typeof(MathHexAtom))
                        return new MathHexAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else
                        return new MathDecimalAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                }
                else
                    throw new System.Exception("Attribute 'Bool' expects {'True' | 'False' | '1' | '0'}.  Received '" + attrBool + "'.");
            }
            else if (attrInt8 != null)
            {
                IrrationalNumber.Irrational result;
                if (IrrationalNumber.IrrationalInt8.TryParse(attrInt8, out result))
                {
                    if (display != null)
                        return new MathAtom(result, display, draw);
                    else if (t == typeof(MathBinaryAtom))
                        return new MathBinaryAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else if (t == typeof(MathHexAtom))
                        return new MathHexAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else
                        return new MathDecimalAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                }
                else
                    throw new System.Exception("Attribute 'Int8' expects an 8-bit signed decimal integer.  Received '" + attrInt8 + "'.");
            }
            else if (attrInt16 != null)
            {
                IrrationalNumber.Irrational result;
                if (IrrationalNumber.IrrationalInt16.TryParse(attrInt16, out result))
                {
                    if (display != null)
                        return new MathAtom(result, display, draw);
                    else if (t == typeof(MathBinaryAtom))
                        return new MathBinaryAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else if (t == typeof(MathHexAtom))
                        return new MathHexAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else
                        return new MathDecimalAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                }
                else
                    throw new System.Exception("Attribute 'Int16' expects a 16-bit signed decimal integer.  Received '" + attrInt16 + "'.");
            }
            else if (attrInt32 != null)
            {
                IrrationalNumber.Irrational result;
                if (IrrationalNumber.IrrationalInt32.TryParse(attrInt32, out result))
                {
                    if (display != null)
                        return new MathAtom(result, display, draw);
                    else if (t == typeof(MathBinaryAtom))
                        return new MathBinaryAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else if (t == typeof(MathHexAtom))
                        return new MathHexAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else
                        return new MathDecimalAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                }
                else
                    throw new System.Exception("Attribute 'Int32' expects an 32-bit signed decimal integer.  Received '" + attrInt32 + "'.");
            }
            else if (attrInt64 != null)
            {
                IrrationalNumber.Irrational result;
                if (IrrationalNumber.IrrationalInt64.TryParse(attrInt64, out result))
                {
                    if (display != null)
                        return new MathAtom(result, display, draw);
                    else if (t == typeof(MathBinaryAtom))
                        return new MathBinaryAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else if (t == typeof(MathHexAtom))
                        return new MathHexAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                    else
                        return new MathDecimalAtom(result as IrrationalNumber.IIrrationalInt64, draw);
                }
                else
                    throw new System.Exception("Attribute 'Int64' expects a 64-bit signed decimal integer.  Received '" + attrInt64 + "'.");
            }

            // Check the children
            if (mathBox.ChildNodes?.Count == 1)
            {
                // The single child is deserialized without the unknown-name fallback and must
                // yield a MathValue.
                MathValue value = DeserializeMathBox(mathBox.FirstChild, draw, false) as MathValue;
                if (value == null)
                    throw new System.Exception("Incorrect parameters to create '" + mathBox.Name + "'");

                // With display, a new MathAtom is built from the child's Value; without it, the
                // child object itself is returned, whatever atom type the element named.
                if (display != null)
                    return new MathAtom(value.Value, display, draw);
                else
                    return value;
            }
            else
                throw new Exception("Unable to establish a value for '" + mathBox.Name + "'");
        }

        public static void EnsureChildCount(XmlNode node, int acceptable)
        {
            // ChildNodes includes non-element nodes such as comments, so they count toward the
            // total.
            if (node.ChildNodes.Count != acceptable)
                throw new System.Exception("'" + node.Name + "' expects " + acceptable.ToString() + " child node(s).  Received " + node.ChildNodes.Count.ToString());
        }

        public static void EnsureChildCount(XmlNode node, int acceptableMin, int acceptableMax)
        {
            // Both bounds are inclusive, so 1 and 3 accept one to three children.
            if (node.ChildNodes.Count < acceptableMin || node.ChildNodes.Count > acceptableMax)
                throw new System.Exception("'" + node.Name + "' expects " + acceptableMin.ToString() + "-" + acceptableMax.ToString() + " child node(s).  Received " + node.ChildNodes.Count.ToString());
        }

        public static XmlNode FindMatchingAppearanceNode(XmlNode node, string nodeType)
        {
            // Get the box's reference ID
            string ID = node.Attributes?.GetNamedItem("ref")?.Value;
            // The node's 'ref' attribute gives the ID of the appearance entry to find.
            return FindMatchingAppearanceNode(node, nodeType, ID);
        }

        /// <summary>
        /// Matches on the 'ID' attribute.
        /// </summary>
        public static XmlNode FindMatchingAppearanceNode(XmlNode node, string nodeType, string ID)
        {
            return FindMatchingAppearanceNode(node, nodeType, "ID", ID);
        }

        // Find an appearance node whose attribute matches the value
        public static XmlNode FindMatchingAppearanceNode(XmlNode node, string nodeType, string attribute, string value)
        {
            // The absolute paths search from the document root, not from node: directly under
            // /root/appearance or inside one or two nested region elements. SelectSingleNode
            // returns the first match in document order, so with duplicate IDs the earliest entry
            // wins, and a null node gives null.
            return node?.SelectSingleNode("/root/appearance/" + nodeType + "[@" + attribute + "='" + value + "']" +
                                        "|/root/appearance/region/" + nodeType + "[@" + attribute + "='" + value + "']" +
                                        "|/root/appearance/region/region/" + nodeType + "[@" + attribute + "='" + value + "']");
        }
    }
}
