/*
 * Defines a leaf box that draws a changeable string, and the abstract base for expression nodes
 * that pair an Irrational value with a displayed name. DynamicStringAtom measures its string in
 * PrePaint, shifts its drawing so the measured text starts at the local origin, and is dropped by
 * Explode. MathValue adds cloning, variable and function queries that recurse through its child
 * values, priority constants, and XML round-tripping. Serialize writes one element named after the
 * type around its exploded children. Deserialize uses reflection either to hand the whole node to
 * a type's DeserializeBlock, or to replay the children onto the StackBox and then run the type's
 * Deserialize or static Action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;

namespace RPNCalculator
{
    public class DynamicStringAtom : MathBox
    {
        public DynamicStringAtom(string value, DrawProps draw) : base(draw)
        {
            _value = value;
        }
        /// <summary>
        /// Setting Dirty makes the next PrePaint remeasure; otherwise PrePaintString returns at
        /// once.
        /// </summary>
        public string Text { get { return _value; } set { _value = value; Dirty = true; Invalidate(); } }
        public override void PrePaint(BoxGraphics g)
        {
            PrePaintString(g);
        }
        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintString(g);
        }

        protected void PrePaintString(BoxGraphics g)
        {
            if (!Dirty) return;
            BoxRectangleF size = g.MeasureDisplayString(_value, UseLightFont ? _draw.LightFont : _draw.BoxFont);
            // The measured rectangle may start away from the origin, so its location is negated; a
            // location of (1, −9) gives an offset of (−1, 9), placing the text's top-left at (0,
            // 0).
            _offset.X = -size.Location.X;
            _offset.Y = -size.Location.Y;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(size.Width - 1, size.Height);
            Dirty = false;
        }
        protected void LocalPaintString(BoxGraphics g)
        {
            LocalPaintChildren(g);
            // Children are painted first, so the string is drawn over them in the fore-brush
            // colour, using the light or the normal font.
            g.DrawText(_value, _offset.X, _offset.Y, UseLightFont ? _draw.LightFont.CreatePaint(_draw.ForeBrush.Paint.Color) : _draw.BoxFont.CreatePaint(_draw.ForeBrush.Paint.Color));
        }
        protected void PaintString(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintString(g);
            PopMatrix(g);
        }
        /// <summary>
        /// Returning null makes Explode omit these boxes, and so Serialize omits them as well.
        /// </summary>
        public override MathBox InternalExplode()
        {
            return null;
        }

        private string _value;
        private PointF _offset = new PointF(0, 0);
        public override string ToString()
        {
            return _value;
        }
    }
    public abstract class MathValue : MathStringAtom
    {
        public abstract MathValue Clone(DrawProps draw);
        public abstract Func<IrrationalNumber.Irrational[], IrrationalNumber.Irrational> MultiVarFunction(string[] variableId);
        public abstract MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw);
        public virtual IrrationalNumber.Irrational Value { get; private set; }

        public MathValue(IrrationalNumber.Irrational value, DrawProps draw) : base(value.ToString(), draw)
        {
            Value = value;
            // Values implementing IIrrationalInt64 are shown in the light font, and other values
            // in the normal font.
            UseLightFont = value is IrrationalNumber.IIrrationalInt64;
        }
        public MathValue(IrrationalNumber.Irrational value, string displayName, DrawProps draw) : base(displayName, draw)
        {
            Value = value;
            UseLightFont = value is IrrationalNumber.IIrrationalInt64;
        }

        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintChildren(g);
        }
        public override MathBox InternalExplode()
        {
            return this;
        }

        //Static Consts)
        public const int PriorityNone = 0;
        public const int PriorityOr = 1;
        public const int PriorityXor = 2;
        public const int PriorityAnd = 3;
        public const int PriorityShift = 4;
        public const int PriorityAddSubtract = 5;
        public const int PriorityMultiplyDivide = 6;
        public const int PriorityPower = 7;
        public const int PriorityFunction = 8;
        public const int PriorityParentheses = 9;
        /// <summary>
        /// The levels rise from Or to Parentheses; constants take int.MaxValue so they rank above
        /// every other level.
        /// </summary>
        public const int PriorityConstant = int.MaxValue;

        public abstract int Priority { get; }

        public virtual MathValue StripDisplay() { return this; }
        public virtual MathValue BetterNegate() { return null; }
        public virtual MathValue BetterUnNegate() { return null; }
        public virtual MathValue BetterInvert() { return null; }

        public MathValue Clone() { return Clone(_draw); }
        public MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue) { return CloneReplace(oldValues, newValue, _draw); }
        /// <summary>
        /// MultiVarFunction is called inside the lambda, so it runs again on every call of the
        /// returned function.
        /// </summary>
        public Func<IrrationalNumber.Irrational, IrrationalNumber.Irrational> SingleVarFunction(string variableId) { return (a) => MultiVarFunction(new string[] { variableId })(new IrrationalNumber.Irrational[] { a }); }
        public virtual bool UsesVariable(string id)
        {
            // A child that is not a MathValue counts as not using the variable; any child value
            // that does use it makes the result true.
            foreach (MathBox b in Child)
                if ((b as MathValue)?.UsesVariable(id) ?? false) return true;
            return false;
        }
        public virtual bool UsesVariable(string[] id)
        {
            foreach (MathBox b in Child)
                if ((b as MathValue)?.UsesVariable(id) ?? false) return true;
            return false;
        }
        public virtual bool UsesFunctions()
        {
            foreach (MathBox b in Child)
                if ((b as MathValue)?.UsesFunctions() ?? false) return true;
            return false;
        }
        public virtual void Serialize(XmlWriter x)
        {
            x.WriteStartElement(GetType().FullName);
            // Children come from Explode, so they are written at reset scale, and children that
            // explode to null are not written.
            foreach (MathBox b in Explode())
                (b as MathValue)?.Serialize(x);
            x.WriteEndElement();
        }
        public static void Deserialize(XmlNode x, StackBox s)
        {
            string name = x.Name;
            // Six names get "R" appended before lookup, so an element named
            // "RPNCalculator.MathCsc" resolves to the type "RPNCalculator.MathCscR".
            if (name == "RPNCalculator.MathCsc") name += "R";
            if (name == "RPNCalculator.MathACsc") name += "R";
            if (name == "RPNCalculator.MathSec") name += "R";
            if (name == "RPNCalculator.MathASec") name += "R";
            if (name == "RPNCalculator.MathCot") name += "R";
            if (name == "RPNCalculator.MathACot") name += "R";

            // A name that is not assembly-qualified is searched only in the executing assembly and
            // the core library; an unknown name yields null, and the children are still replayed.
            Type t = Type.GetType(name);
            if (t != null)
            {
                MethodInfo method = t.GetMethod("DeserializeBlock");

                if (method != null)
                {
                    // DeserializeBlock receives the whole node, including its children, so
                    // returning here skips the child replay below.
                    method.Invoke(null, new object[] { s, x });
                    return;
                }
            }

            // Children are rebuilt before the parent's own step, so their results reach the
            // StackBox before the parent's action runs on it.
            foreach (XmlNode n in x.ChildNodes) MathValue.Deserialize(n, s);

            if (t != null)
            {
                MethodInfo method = t.GetMethod("Deserialize");

                if (method != null)
                {
                    method.Invoke(null, new object[] { s, x });
                    return;
                }
                else
                {
                    (t.GetField("Action")?.GetValue(null) as StackBox.StackAction)?.Invoke(s);
                }
            }
        }
        public static void SerializeIrrational(IrrationalNumber.Irrational value, XmlWriter x, bool mergeWithCurrentNode)
        {
            MathValue v = MathResult.IrrationalToEquation(value, StackBox.EquationDrawProps);
            // Merging copies the root element's attributes onto the element x has currently open,
            // so x must still be inside that start tag.
            if (mergeWithCurrentNode)
            {
                // merge with current XML, needs to adjust Start element to start element with attributes.....

                StringWriter sw = new StringWriter();
                using (XmlWriter fragmentWriter = XmlWriter.Create(sw))
                {
                    v.Serialize(fragmentWriter);
                }
                XmlDocument d = new XmlDocument();
                d.LoadXml(sw.GetStringBuilder().ToString());
                // XmlWriter.Create writes an XML declaration first by default, so the root element
                // is the last child rather than the first.
                XmlNode n = d.LastChild; // needs to be start element

                foreach (XmlAttribute a in n.Attributes)
                    a.WriteTo(x);
                // The whole root element, start tag included, is written as content when it has
                // children.
                if (n.HasChildNodes)
                    n.WriteTo(x);
            }
            else
            {
                // standard XML
                v.Serialize(x);
            }
        }
        /// <summary>
        /// Returns NaN when the node yields no value, or when parsing fails and rethrow is false.
        /// </summary>
        public static IrrationalNumber.Irrational DeserializeIrrational(XmlNode x, bool rethrow)
        {
            try
            {
                MathValue v = XmlHelpers.DeserializeMathAtom(typeof(MathAtom), x, StackBox.EquationDrawProps);
                return v == null ? IrrationalNumber.Irrational.NaN : v.Value;
            }
            catch (Exception e)
            {
                if (rethrow) throw e;
                else return IrrationalNumber.Irrational.NaN;
            }
        }
    }
}
