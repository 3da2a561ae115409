/*
 * Builds stack operations for integer-oriented functions: prime factorization, remainder, lcm,
 * gcd, round, ceiling, floor, conversion to a boolean, wrapping casts to 8-, 16-, 32- and 64-bit
 * integers, and rationalize. Each class is an expression node whose constructor computes its Value
 * at once from the operands' values. MultiVarFunction builds a closure that recomputes the same
 * result from the operands' own closures for a given set of variable inputs. Each static Action
 * checks the top stack entries with EnsureParameters, pops them (the top entry becomes the right
 * operand), strips their display wrappers, builds the node and pushes it with a MathResult.
 * CloneReplace rebuilds each node from replaced copies of its operands, so the value is recomputed
 * rather than carried over.
 */
using IrrationalNumber;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace RPNCalculator
{
    /// <summary>
    /// Shows an integer operand followed by a "➝ factor" label, with the prime factorization as its
    /// value. The first constructor computes the factorization only when the operand's value is an
    /// IIrrationalInteger and otherwise stores NaN.
    /// </summary>
    public sealed class MathFactor : MathDouble
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return LHS.Clone(draw);
        }

        /// <summary>
        /// Wraps the replaced operand in a new MathFactor, so the factorization is computed again
        /// from the operand's new value.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathFactor(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Evaluates to the operand's own function unchanged. The factorization is not part of the
        /// numeric result, so a graph or solver sees only the original integer.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return LHS.MultiVarFunction(variableId)(input);
            };
        }

        // Serializable:

        public MathFactor(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("➝ factor", draw),
            ((lhs.Value as IIrrationalInteger) != null) ? IrrationalPrimeFactorization.Create((IIrrationalInteger)lhs.Value) : Irrational.NaN, draw)
        { }

        /// <summary>
        /// Accepts a factorization that was already computed, so the prime factors are not derived
        /// again from the operand.
        /// </summary>
        public MathFactor(MathValue lhs, IrrationalPrimeFactorization value, DrawProps draw) : base(lhs, new MathStringAtom("➝ factor", draw), value, draw)
        { }

        /// <summary>
        /// Uses function priority, the same as the other named functions in this set.
        /// </summary>
        public override Int32 Priority { get { return PriorityFunction; } }

        /// <summary>
        /// Returns the exploded form of the operand rather than this node. When the entry is reused
        /// by another operation, the "➝ factor" decoration is dropped and only the integer goes
        /// forward.
        /// </summary>
        public override MathValue StripDisplay()
        {
            return (MathValue)_lhs.InternalExplode();
        }

        /// <summary>
        /// Writes one element named by the full type name. The element holds the binary-serialized
        /// value as a Base64 attribute and, inside it, the serialized children.
        /// </summary>
        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(GetType().FullName);
            x.WriteStartAttribute("value");
            // The factorization is serialized into memory first, because the writer needs a byte
            // array to produce the Base64 text. The stream is rewound to position 0 before
            // reading; otherwise Read would start at the end and copy nothing.
            MemoryStream s = new MemoryStream();
            new BinaryFormatter().Serialize(s, Value);
            Byte[] b = new Byte[s.Length];
            s.Position = 0;
            s.Read(b, 0, (int)s.Length);
            x.WriteBase64(b, 0, b.Length);
            x.WriteEndAttribute();
            // Only boxes that are MathValue write themselves. Any other box returned by Explode is
            // skipped by the null-conditional call.
            foreach (MathBox i in Explode())
            {
                (i as MathValue)?.Serialize(x);
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// Reads nothing from xml. Action pops the operand from s, so the operand's own element
        /// must already have been restored onto the top of the stack.
        /// </summary>
        public static void Deserialize(StackBox s, XmlNode xml)
        {
            // The stored factorization is not trusted; it is recomputed from the operand.
            Action(s);
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Accepts only an integer value of at least 2. For example, 12 passes, while 1, 0,
            // negative integers and non-integer values are refused, and the stack is left
            // untouched.
            if (!s.EnsureParameters((x) => (x.Value as IIrrationalInteger)?.integer >= 2)) return;
            // The operand's display wrapper is stripped, so the factor node wraps the bare
            // expression.
            MathValue lhs = new MathFactor(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            // The result shown beside the equation is the factorization held in the new node's
            // Value.
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "mod" between two operands, with the remainder as its value. The remainder is computed
    /// once in the constructor through get_mod and again per input through MultiVarFunction.
    /// </summary>
    public sealed class MathMod : MathFunction2P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathMod(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathMod(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Both operand closures are evaluated for each input, then combined by get_mod. Each
        /// evaluation therefore gets the same zero-divisor and type rules as the stored value.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return get_mod(LHS.MultiVarFunction(variableId)(input), RHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathMod(MathValue lhs, MathValue rhs, DrawProps draw) :
            base("mod", lhs, rhs, get_mod(lhs.Value, rhs.Value), draw)
        {
            // The left operand is drawn in the light font only when the remainder came out as an
            // IIrrationalInt64 value.
            _lhs.UseLightFont = Value is IIrrationalInt64;
        }

        /// <summary>
        /// Tries the operand type pairs in order: arbitrary integers, then 8-, 16-, 32- and 64-bit.
        /// The first pair where both sides match and the divisor is nonzero wins. The C# remainder
        /// takes the sign of the dividend: for the fixed-width cases, -7 mod 3 gives -1. The sbyte
        /// and short remainders yield int in C#, so those results are built as IrrationalInt32. A
        /// zero divisor, or a pair matching no branch, gives NaN.
        /// </summary>
        public static Irrational get_mod(Irrational lhs, Irrational rhs)
        {
            return (
                (lhs as IIrrationalInteger) != null && (rhs as IIrrationalInteger) != null && !rhs.IsZero() ? IrrationalInteger.Create((lhs as IIrrationalInteger).integer % (rhs as IIrrationalInteger).integer) :
                (lhs as IIrrationalInt8) != null && (rhs as IIrrationalInt8) != null && !rhs.IsZero() ? IrrationalInt32.Create((lhs as IIrrationalInt8).Int8 % (rhs as IIrrationalInt8).Int8) :
                (lhs as IIrrationalInt16) != null && (rhs as IIrrationalInt16) != null && !rhs.IsZero() ? IrrationalInt32.Create((lhs as IIrrationalInt16).Int16 % (rhs as IIrrationalInt16).Int16) :
                (lhs as IIrrationalInt32) != null && (rhs as IIrrationalInt32) != null && !rhs.IsZero() ? IrrationalInt32.Create((lhs as IIrrationalInt32).Int32 % (rhs as IIrrationalInt32).Int32) :
                (lhs as IIrrationalInt64) != null && (rhs as IIrrationalInt64) != null && !rhs.IsZero() ? IrrationalInt64.Create((lhs as IIrrationalInt64).Int64 % (rhs as IIrrationalInt64).Int64) :
                Irrational.NaN
            );
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // The arbitrary-integer check is tried first, with true as its third argument. Only if
            // it fails is the 64-bit check tried, with false. If both fail, nothing is popped or
            // pushed.
            if (s.EnsureParameters(2, (x) => (x.Value as IIrrationalInteger) != null, true))
            {
                // The top entry is popped first and becomes the divisor. With 7 pushed and then 3,
                // this builds 7 mod 3.
                MathValue y = s.Pop().Equation.StripDisplay(), x = s.Pop(false).Equation.StripDisplay();
                MathValue lhs = new MathMod(x, y, StackBox.EquationDrawProps);
                MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(lhs, result));
            }
            else if (s.EnsureParameters(2, (x) => (x.Value as IIrrationalInt64) != null, false))
            {
                MathValue y = s.Pop().Equation.StripDisplay(), x = s.Pop(false).Equation.StripDisplay();
                MathValue lhs = new MathMod(x, y, StackBox.EquationDrawProps);
                // Unlike the arbitrary-integer branch, this branch passes the stack to MathResult.
                MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(lhs, result));
            }
            return;
        };
    }
    /// <summary>
    /// Shows "lcm" of two operands. The stored value comes from the left value's LCM with the right
    /// value.
    /// </summary>
    public sealed class MathLCM : MathFunction2P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathLCM(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathLCM(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Each evaluation combines the two operand closures' results with LCM, in the same
        /// left-then-right order as the constructor.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return LHS.MultiVarFunction(variableId)(input).LCM(RHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathLCM(MathValue lhs, MathValue rhs, DrawProps draw) :
            base("lcm", lhs, rhs, lhs.Value.LCM(rhs.Value), draw)
        { }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Both entries must hold arbitrary-precision integers; otherwise nothing is popped.
            if (!s.EnsureParameters(2, (x) => (x.Value as IIrrationalInteger) != null)) return;
            // The top entry becomes the right operand and the entry below it becomes the left one.
            MathValue y = s.Pop().Equation.StripDisplay(), x = s.Pop(false).Equation.StripDisplay();
            MathValue lhs = new MathLCM(x, y, StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "gcd" of two operands. The stored value comes from the left value's GCD with the right
    /// value.
    /// </summary>
    public sealed class MathGCD : MathFunction2P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathGCD(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathGCD(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Each evaluation combines the two operand closures' results with GCD, in the same order
        /// as the constructor.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return LHS.MultiVarFunction(variableId)(input).GCD(RHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathGCD(MathValue lhs, MathValue rhs, DrawProps draw) :
            base("gcd", lhs, rhs, lhs.Value.GCD(rhs.Value), draw)
        { }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Both entries must hold arbitrary-precision integers; otherwise the stack is left as
            // it was.
            if (!s.EnsureParameters(2, (x) => (x.Value as IIrrationalInteger) != null)) return;
            // The top entry becomes the right operand and the entry below it becomes the left one.
            MathValue y = s.Pop().Equation.StripDisplay(), x = s.Pop(false).Equation.StripDisplay();
            MathValue lhs = new MathGCD(x, y, StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Draws its operand inside full square brackets, with serifs at both top and bottom, and takes
    /// the rounded operand value as its own. Unlike the function-style nodes, it does its own
    /// layout and painting.
    /// </summary>
    public class MathRound : MathValue
    {
        /// <summary>
        /// The single child box. It is also registered in Child, so shared painting and
        /// highlighting reach it.
        /// </summary>
        MathBox _lhs;

        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathRound(((MathValue)_lhs).Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathRound(((MathValue)_lhs).CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Rounds the operand closure's result on each evaluation, matching the constructor's
        /// lhs.Value.Round().
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ((MathValue)_lhs).MultiVarFunction(variableId)(input).Round();
            };
        }

        /// <summary>
        /// Reports parentheses priority, because the bracket marks already enclose the operand.
        /// </summary>
        public override int Priority { get { return PriorityParentheses; } }

        // Serializable:

        public MathRound(MathValue lhs, DrawProps draw) : base(lhs.Value.Round(), draw)
        {
            _lhs = lhs;
            Child.Add(_lhs);
        }

        /// <summary>
        /// Uses the operand's centroid, so the node lines up with its neighbours the way the bare
        /// operand would.
        /// </summary>
        public override PointF LocalCentroid
        {
            get { return _lhs.Centroid; }
        }

        /// <summary>
        /// Lays out only when Dirty. The box is the operand's size plus one padding on each side.
        /// For example, a 40×20 operand with padding 2 gives a 44×24 box. The operand is then moved
        /// so its middle sits on the box's middle.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;
            // The operand must be laid out first, because its Width, Height and Padding feed the
            // box size computed next.
            _lhs.PrePaint(g);
            float height = _lhs.Height + _lhs.Padding * 2;
            float width = _lhs.Width + _lhs.Padding * 2;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);
            Dirty = false;
            _lhs.Translate(_lhs.Middle, LocalMiddle);
        }

        /// <summary>
        /// Paints the highlight and operand first, so the bracket strokes are drawn on top of them.
        /// Each side gets a vertical stroke, plus horizontal serifs 1.5 paddings long at both top
        /// and bottom.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintHighlight(g);
            LocalPaintChildren(g);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft + _lhs.Padding * 1.5f, LocalTop);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalBottom, LocalLeft + _lhs.Padding * 1.5f, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight - _lhs.Padding * 1.5f, LocalTop);
            g.DrawLine(_draw.ForePen, LocalRight, LocalBottom, LocalRight - _lhs.Padding * 1.5f, LocalBottom);
            PopMatrix(g);
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Needs one entry of any kind; rounding applies to every value type.
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathRound(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Draws its operand inside ceiling brackets and takes the operand value's ceiling as its own.
    /// Its layout is the same as MathRound's.
    /// </summary>
    public class MathCeiling : MathValue
    {
        /// <summary>
        /// The single child box, also added to Child for shared painting.
        /// </summary>
        MathBox _lhs;

        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathCeiling(((MathValue)_lhs).Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathCeiling(((MathValue)_lhs).CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Applies Ceiling to the operand closure's result on each evaluation.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ((MathValue)_lhs).MultiVarFunction(variableId)(input).Ceiling();
            };
        }

        public override int Priority { get { return PriorityParentheses; } }

        // Serializable:

        public MathCeiling(MathValue lhs, DrawProps draw) : base(lhs.Value.Ceiling(), draw)
        {
            _lhs = lhs;
            Child.Add(_lhs);
        }

        /// <summary>
        /// Follows the operand's centroid, as the rounding node does.
        /// </summary>
        public override PointF LocalCentroid
        {
            get { return _lhs.Centroid; }
        }

        /// <summary>
        /// Sizes the box to the operand plus padding on every side and centres the operand, only
        /// when Dirty.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;
            _lhs.PrePaint(g);
            float height = _lhs.Height + _lhs.Padding * 2;
            float width = _lhs.Width + _lhs.Padding * 2;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);
            Dirty = false;
            _lhs.Translate(_lhs.Middle, LocalMiddle);
        }

        /// <summary>
        /// Serifs are drawn only at the top, which gives the ⌈ ⌉ shape that tells this node apart
        /// from round and floor.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintHighlight(g);
            LocalPaintChildren(g);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft + _lhs.Padding * 1.5f, LocalTop);
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight - _lhs.Padding * 1.5f, LocalTop);
            PopMatrix(g);
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Accepts any single entry.
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathCeiling(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Draws its operand inside floor brackets and takes the operand value's floor as its own. Its
    /// layout is the same as MathRound's.
    /// </summary>
    public class MathFloor : MathValue
    {
        /// <summary>
        /// The single child box, also added to Child for shared painting.
        /// </summary>
        MathBox _lhs;

        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathFloor(((MathValue)_lhs).Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathFloor(((MathValue)_lhs).CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Applies Floor to the operand closure's result on each evaluation.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ((MathValue)_lhs).MultiVarFunction(variableId)(input).Floor();
            };
        }

        public override int Priority { get { return PriorityParentheses; } }

        // Serializable:

        public MathFloor(MathValue lhs, DrawProps draw) : base(lhs.Value.Floor(), draw)
        {
            _lhs = lhs;
            Child.Add(_lhs);
        }

        public override PointF LocalCentroid
        {
            get { return _lhs.Centroid; }
        }

        /// <summary>
        /// Lays out only when Dirty, with the same padding and centring as the ceiling node.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;
            _lhs.PrePaint(g);
            float height = _lhs.Height + _lhs.Padding * 2;
            float width = _lhs.Width + _lhs.Padding * 2;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);
            Dirty = false;
            _lhs.Translate(_lhs.Middle, LocalMiddle);
        }

        /// <summary>
        /// Serifs are drawn only at the bottom, which gives the ⌊ ⌋ shape.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintHighlight(g);
            LocalPaintChildren(g);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalLeft, LocalBottom, LocalLeft + _lhs.Padding * 1.5f, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight, LocalBottom);
            g.DrawLine(_draw.ForePen, LocalRight, LocalBottom, LocalRight - _lhs.Padding * 1.5f, LocalBottom);
            PopMatrix(g);
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // Accepts any single entry.
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathFloor(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "bool" applied to a parenthesized operand and converts the operand's value to a
    /// boolean.
    /// </summary>
    public sealed class MathBool : MathFunction1P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathBool(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathBool(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ToBool(LHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathBool(MathValue lhs, DrawProps draw) :
            base("bool", lhs, ToBool(lhs.Value), draw)
        {
            // The function's argument is always drawn in the light font.
            _lhs.UseLightFont = true;
        }

        /// <summary>
        /// Any nonzero value maps to true and zero maps to false. For example, 0 gives false, and
        /// both -3 and 0.5 give true.
        /// </summary>
        public static Irrational ToBool(Irrational value)
        {
            return IrrationalBool.Create(!value.IsZero());
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) return;
            // The operand is wrapped in MathParen, so the display reads as bool(expression)
            // whatever the operand's own priority.
            MathValue lhs = new MathBool(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "int" with a subscript "8" and holds the operand rounded and wrapped to a signed 8-bit
    /// value.
    /// </summary>
    public sealed class MathInt8 : MathFunctionSub1P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathInt8(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathInt8(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ToInt8(LHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathInt8(MathValue lhs, DrawProps draw) :
            base("int", "8", lhs, ToInt8(lhs.Value), draw)
        {
            _lhs.UseLightFont = true;
        }

        /// <summary>
        /// A complex value gives NaN. A value beyond the 64-bit range gives an infinity of matching
        /// sign instead of wrapping. Otherwise the value is rounded, truncated to long, masked to
        /// its low 8 bits and reinterpreted as signed. For example, 200 masks to 200 and casts to
        /// -56, 300 masks to 44, and -1 masks to 255 and casts back to -1.
        /// </summary>
        public static Irrational ToInt8(Irrational value)
        {
            if (value is IrrationalComplex) return Irrational.NaN;
            if (value.approximate > Convert.ToDouble(Int64.MaxValue)) return Irrational.PositiveInfinity;
            if (value.approximate < Convert.ToDouble(Int64.MinValue)) return Irrational.NegativeInfinity;
            return IrrationalInt8.Create((sbyte)((long)value.Round().approximate & Byte.MaxValue));
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) return;
            // The operand is parenthesized for display before the cast wraps it.
            MathValue lhs = new MathInt8(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "int" with a subscript "16" and holds the operand rounded and wrapped to a signed
    /// 16-bit value.
    /// </summary>
    public sealed class MathInt16 : MathFunctionSub1P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathInt16(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathInt16(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ToInt16(LHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathInt16(MathValue lhs, DrawProps draw) :
            base("int", "16", lhs, ToInt16(lhs.Value), draw)
        {
            _lhs.UseLightFont = true;
        }

        /// <summary>
        /// Uses the same complex and 64-bit range checks as ToInt8, then keeps the low 16 bits as a
        /// short. For example, 40000 masks to 40000 and casts to -25536, while 70000 masks to 4464.
        /// </summary>
        public static Irrational ToInt16(Irrational value)
        {
            if (value is IrrationalComplex) return Irrational.NaN;
            if (value.approximate > Convert.ToDouble(Int64.MaxValue)) return Irrational.PositiveInfinity;
            if (value.approximate < Convert.ToDouble(Int64.MinValue)) return Irrational.NegativeInfinity;
            return IrrationalInt16.Create((short)((long)value.Round().approximate & UInt16.MaxValue));
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathInt16(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "int" with a subscript "32" and holds the operand rounded and wrapped to a signed
    /// 32-bit value.
    /// </summary>
    public sealed class MathInt32 : MathFunctionSub1P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathInt32(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathInt32(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ToInt32(LHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathInt32(MathValue lhs, DrawProps draw) :
            base("int", "32", lhs, ToInt32(lhs.Value), draw)
        {
            _lhs.UseLightFont = true;
        }

        /// <summary>
        /// Uses the same complex and range checks, then keeps the low 32 bits and reinterprets them
        /// as int. For example, 3000000000 casts to -1294967296.
        /// </summary>
        public static Irrational ToInt32(Irrational value)
        {
            if (value is IrrationalComplex) return Irrational.NaN;
            if (value.approximate > Convert.ToDouble(Int64.MaxValue)) return Irrational.PositiveInfinity;
            if (value.approximate < Convert.ToDouble(Int64.MinValue)) return Irrational.NegativeInfinity;
            return IrrationalInt32.Create((int)((long)value.Round().approximate & UInt32.MaxValue));
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathInt32(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "int" with a subscript "64" and holds the operand rounded to a 64-bit value.
    /// </summary>
    public sealed class MathInt64 : MathFunctionSub1P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathInt64(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathInt64(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return ToInt64(LHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathInt64(MathValue lhs, DrawProps draw) :
            base("int", "64", lhs, ToInt64(lhs.Value), draw)
        {
            _lhs.UseLightFont = true;
        }

        /// <summary>
        /// No mask is applied here. The range checks beforehand turn out-of-range values into
        /// infinities, and in-range values are rounded and cast to long directly.
        /// </summary>
        public static Irrational ToInt64(Irrational value)
        {
            if (value is IrrationalComplex) return Irrational.NaN;
            if (value.approximate > Convert.ToDouble(Int64.MaxValue)) return Irrational.PositiveInfinity;
            if (value.approximate < Convert.ToDouble(Int64.MinValue)) return Irrational.NegativeInfinity;
            return IrrationalInt64.Create((long)(value.Round().approximate));
        }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) return;
            MathValue lhs = new MathInt64(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
    /// <summary>
    /// Shows "rationalize" of two operands. Both its value and its per-input function come from the
    /// left value's Rationalize with the right value.
    /// </summary>
    public sealed class MathRationalize : MathFunction2P
    {
        // Non-serializable:

        public override MathValue Clone(DrawProps draw)
        {
            return new MathRationalize(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathRationalize(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return LHS.MultiVarFunction(variableId)(input).Rationalize(RHS.MultiVarFunction(variableId)(input));
            };
        }

        // Serializable:

        public MathRationalize(MathValue lhs, MathValue rhs, DrawProps draw) :
            base("rationalize", lhs, rhs, lhs.Value.Rationalize(rhs.Value), draw)
        { }

        // Iterate through user input chains:

        public static StackBox.StackAction Action = (s) =>
        {
            // The first predicate requires a non-complex value of at least 1, and the second
            // requires only a non-complex value. If either check fails, nothing is popped.
            if (!s.EnsureParameters((x) => !(x.Value is IrrationalComplex) && x.Value.approximate >= 1, (y) => !(y.Value is IrrationalComplex))) return;
            // The top entry becomes the right operand and the entry below it becomes the left one.
            MathValue y = s.Pop().Equation.StripDisplay(), x = s.Pop(false).Equation.StripDisplay();
            MathValue lhs = new MathRationalize(x, y, StackBox.EquationDrawProps);
            MathValue result = new MathResult(lhs.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(lhs, result));
            return;
        };
    }
}
