/*
 * Builds the binary arithmetic nodes of the calculator's equation tree: add, subtract, percentage
 * add and subtract, multiply, multiply or divide by a constant, and stacked division. Each
 * constructor computes the node's Value once from its operands' Values. Each node's static Action
 * pops two stack items, strips their display wrappers and wraps an operand in MathParen when its
 * Priority is below the operator's. It then pushes a StackItem pairing the new node with a
 * MathResult. MultiVarFunction turns a node into a closure over an array of variable values, using
 * cached Values for operands that use none of the given variables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;
using Android.OS;

namespace RPNCalculator
{
    /// <summary>
    /// Sum node; its operator glyph is a string atom drawn between the two operands.
    /// </summary>
    public class MathAdd : MathTriple
    {
        public override MathValue Clone(DrawProps draw)
        {
            // Clones both subtrees recursively with the new draw props, so the copy shares no
            // child boxes with this node.
            return new MathAdd(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        /// <summary>
        /// Hands the replacement down to both operands; this node only rebuilds itself around
        /// whatever they return.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathAdd(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Chooses one of four closures so that constant operands are not re-evaluated. The
        /// non-constant side builds its operand function anew inside each call.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            bool lhsConst = !LHS.UsesVariable(variableId);
            bool rhsConst = !RHS.UsesVariable(variableId);

            // With both sides free of the variables, the closure returns the Value cached at
            // construction; e.g. 2 + 3 returns 5 for any input array.
            if (lhsConst && rhsConst)
                return x => Value;
            if (lhsConst)
                return x => LHS.Value + RHS.MultiVarFunction(variableId)(x);
            if (rhsConst)
                return x => LHS.MultiVarFunction(variableId)(x) + RHS.Value;
            return x => LHS.MultiVarFunction(variableId)(x) + RHS.MultiVarFunction(variableId)(x);
        }

        /// <summary>
        /// Value is fixed here from lhs.Value + rhs.Value, so an operand changed later does not
        /// update the sum.
        /// </summary>
        public MathAdd(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, new MathStringAtom("+", draw), rhs, lhs.Value + rhs.Value, draw)
        {
        }

        public override int Priority
        {
            get { return PriorityAddSubtract; }
        }

        /// <summary>
        /// Runs the add key: it needs two stack items, and the right operand is the top one, so it
        /// is popped first.
        /// </summary>
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(2))
                return;
            // A percent on top routes to MathAddPercentage, so 200 then 5% gives the percentage
            // form instead of a plain sum.
            if (s.Peek.Equation.Value is IrrationalPercent)
            {
                MathAddPercentage.Action(s);
                return;
            }
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            // Only operands binding more loosely than addition get parentheses; an operand of
            // equal priority stays bare because addition regroups without changing the result.
            if (lhs.Priority < PriorityAddSubtract)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            if (rhs.Priority < PriorityAddSubtract)
                rhs = new MathParen(rhs, StackBox.EquationDrawProps);
            MathValue value = new MathAdd(lhs, rhs, StackBox.EquationDrawProps);
            // The result box is built from the already computed Value and receives the stack,
            // unlike the percentage actions.
            MathValue results = new MathResult(value.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Increases the left value by a percentage of itself; the Value is lhs + lhs·rhs after UnBase
    /// on each side.
    /// </summary>
    public sealed class MathAddPercentage : MathTriple
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathAddPercentage(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathAddPercentage(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Applies the same formula as the constructor to every evaluation and has no constant
            // shortcut, so the left function is built and called twice per call.
            return x => LHS.MultiVarFunction(variableId)(x).UnBase() + LHS.MultiVarFunction(variableId)(x).UnBase() * RHS.MultiVarFunction(variableId)(x).UnBase();
        }

        /// <summary>
        /// PriorityNone makes this node's priority fall below any operator that checks for a higher
        /// threshold, so such an operator wraps the node in parentheses.
        /// </summary>
        public override int Priority
        {
            get { return PriorityNone; }
        }

        /// <summary>
        /// Uses a combined glyph on Android Lollipop or later and a plain plus sign on older
        /// versions. If the percent unbases to 0.05, then 200 becomes 200 + 200·0.05 = 210.
        /// </summary>
        public MathAddPercentage(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, new MathStringAtom(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? "+͓" : "+", draw), rhs, lhs.Value.UnBase() + lhs.Value.UnBase() * rhs.Value.UnBase(), draw)
        {
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            // The first predicate requires a percent value, matching the Peek test in
            // MathAdd.Action; the second accepts anything.
            if (!s.EnsureParameters(x => x.Value is IrrationalPercent, y => true))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            // The left operand is wrapped unless it binds at least as tightly as a function. The
            // percent operand on the right is never wrapped.
            if (lhs.Priority < PriorityFunction)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            MathValue value = new MathAddPercentage(lhs, rhs, StackBox.EquationDrawProps);
            MathValue results = new MathResult(value.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Difference node; it mirrors MathAdd, except that it is not commutative.
    /// </summary>
    public class MathSubtract : MathTriple
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathSubtract(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSubtract(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Uses the same constant-splitting scheme as MathAdd.MultiVarFunction, with the left side
        /// kept as the minuend.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            bool lhsConst = !LHS.UsesVariable(variableId);
            bool rhsConst = !RHS.UsesVariable(variableId);

            if (lhsConst && rhsConst)
                return x => Value;
            if (lhsConst)
                return x => LHS.Value - RHS.MultiVarFunction(variableId)(x);
            if (rhsConst)
                return x => LHS.MultiVarFunction(variableId)(x) - RHS.Value;
            return x => LHS.MultiVarFunction(variableId)(x) - RHS.MultiVarFunction(variableId)(x);
        }

        public override int Priority
        {
            get { return PriorityAddSubtract; }
        }

        public MathSubtract(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, new MathStringAtom("−", draw), rhs, lhs.Value - rhs.Value, draw)
        {
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(2))
                return;
            if (s.Peek.Equation.Value is IrrationalPercent)
            {
                MathSubtractPercentage.Action(s);
                return;
            }
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            if (lhs.Priority < PriorityAddSubtract)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            // Uses <= rather than <, because a right operand of equal priority must keep its
            // grouping; a and b − c give a − (b − c), not a − b − c.
            if (rhs.Priority <= PriorityAddSubtract)
                rhs = new MathParen(rhs, StackBox.EquationDrawProps);
            MathValue value = new MathSubtract(lhs, rhs, StackBox.EquationDrawProps);
            MathValue results = new MathResult(value.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Decreases the left value by a percentage of itself: lhs − lhs·rhs after UnBase.
    /// </summary>
    public sealed class MathSubtractPercentage : MathTriple
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathSubtractPercentage(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSubtractPercentage(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x).UnBase() - LHS.MultiVarFunction(variableId)(x).UnBase() * RHS.MultiVarFunction(variableId)(x).UnBase();
        }

        public override int Priority
        {
            get { return PriorityNone; }
        }

        /// <summary>
        /// When the percent unbases to 0.05, 200 becomes 190; the glyph choice depends on the
        /// Android version, as in MathAddPercentage.
        /// </summary>
        public MathSubtractPercentage(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, new MathStringAtom(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? "−͓" : "-", draw), rhs, lhs.Value.UnBase() - lhs.Value.UnBase() * rhs.Value.UnBase(), draw)
        {
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(x => x.Value is IrrationalPercent, y => true))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            if (lhs.Priority < PriorityFunction)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            MathValue value = new MathSubtractPercentage(lhs, rhs, StackBox.EquationDrawProps);
            MathValue results = new MathResult(value.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Product node, drawn with a middle dot.
    /// </summary>
    public sealed class MathMultiply : MathTriple
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathMultiply(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathMultiply(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);               
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            bool lhsConst = !LHS.UsesVariable(variableId);
            bool rhsConst = !RHS.UsesVariable(variableId);

            if (lhsConst && rhsConst)
                return x => Value;
            if (lhsConst)
                return x => LHS.Value * RHS.MultiVarFunction(variableId)(x);
            if (rhsConst)
                return x => LHS.MultiVarFunction(variableId)(x) * RHS.Value;
            return x => LHS.MultiVarFunction(variableId)(x) * RHS.MultiVarFunction(variableId)(x);
        }

        public override int Priority
        {
            get { return PriorityMultiplyDivide; }
        }

        public MathMultiply(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, new MathStringAtom("·", draw), rhs, lhs.Value * rhs.Value, draw)
        {
        }

        /// <summary>
        /// Pushes a negation into the left factor when that factor can absorb it; a null result
        /// means it cannot, and the base behaviour is used instead.
        /// </summary>
        public override MathValue BetterNegate()
        {
            MathValue betterLHS = LHS.BetterNegate();
            if (betterLHS != null)
            {
                // The rebuilt node uses the equation draw props rather than this node's own _draw.
                return new MathMultiply(betterLHS, RHS, StackBox.EquationDrawProps);
            }
            return base.BetterNegate();
        }

        public override MathValue BetterUnNegate()
        {
            MathValue betterLHS = LHS.BetterUnNegate();
            if (betterLHS != null)
            {
                return new MathMultiply(betterLHS, RHS, StackBox.EquationDrawProps);
            }
            return base.BetterUnNegate();
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(2))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            // Wraps sums and differences, so a + b times c is shown as (a + b)·c.
            if (lhs.Priority < PriorityMultiplyDivide)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            if (rhs.Priority < PriorityMultiplyDivide)
                rhs = new MathParen(rhs, StackBox.EquationDrawProps);
            MathValue value = new MathMultiply(lhs, rhs, StackBox.EquationDrawProps);
            MathValue results = new MathResult(value.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Multiplies or divides by a constant; the right operand must be a MathConstant, as the
    /// actions' predicates require.
    /// </summary>
    public sealed class MathMultiplyConstant : MathTriple
    {
        /// <summary>
        /// Selects the operator: true gives · and multiplication, false gives ÷ and division.
        /// Clone, serialization and evaluation all carry this flag.
        /// </summary>
        private bool _multiply = true;

        public override MathValue Clone(DrawProps draw)
        {
            return new MathMultiplyConstant(LHS.Clone(draw), RHS.Clone(draw), _multiply, draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
            MathValue rhs = RHS.CloneReplace(oldValues, newValue, draw);
            return new MathMultiplyConstant(lhs, rhs, _multiply, draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Has no constant shortcut, so both operand functions are evaluated on every call.
            if (!_multiply) return x => LHS.MultiVarFunction(variableId)(x) / RHS.MultiVarFunction(variableId)(x);
            return x => LHS.MultiVarFunction(variableId)(x) * RHS.MultiVarFunction(variableId)(x);
        }
        
        public override int Priority
        {
            get { return PriorityMultiplyDivide; }
        }

        public MathMultiplyConstant(MathValue lhs, MathValue rhs, bool multiply, DrawProps draw)
            : base(lhs, new MathStringAtom(multiply ? "·" : "÷", draw), rhs, multiply ? lhs.Value * rhs.Value : lhs.Value / rhs.Value, draw)
        {
            _multiply = multiply;
        }

        public override MathValue BetterNegate()
        {
            MathValue betterLHS = LHS.BetterNegate();
            if (betterLHS != null)
            {
                return new MathMultiplyConstant(betterLHS, RHS, _multiply, StackBox.EquationDrawProps);
            }
            return base.BetterNegate();
        }

        public override MathValue BetterUnNegate()
        {
            MathValue betterLHS = LHS.BetterUnNegate();
            if (betterLHS != null)
            {
                return new MathMultiplyConstant(betterLHS, RHS, _multiply, StackBox.EquationDrawProps);
            }
            return base.BetterUnNegate();
        }

        /// <summary>
        /// The exploded array holds this node plus only the exploded left operand; the constant
        /// factor is not added.
        /// </summary>
        public override MathBoxArray Explode()
        {
            MathBoxArray array = new MathBoxArray(this);
            MathBox lhs = LHS.InternalExplode();
            if (lhs != null)
            {
                // Divides out the first element of the child's transform on both axes, so a child
                // held at 0.8 receives TransformScale(1.25, 1.25).
                lhs.TransformScale(1.0f / lhs.Transform.Elements[0], 1.0f / lhs.Transform.Elements[0]);
                array.Add(lhs);
            }
            return array;
        }

        /// <summary>
        /// Writes an element named after the runtime type, the multiply flag, and then the left and
        /// right operands in order.
        /// </summary>
        public override void Serialize(System.Xml.XmlWriter x)
        {
            x.WriteStartElement(this.GetType().FullName);
            // Writes bool.ToString text under the invariant culture, giving "True" or "False".
            x.WriteAttributeString("multiply", _multiply ? true.ToString(System.Globalization.CultureInfo.InvariantCulture) : false.ToString(System.Globalization.CultureInfo.InvariantCulture));
            LHS?.Serialize(x);
            RHS?.Serialize(x);
            x.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds the node by running a stack action, so its two operands must already be on s in
        /// the order the action pops them.
        /// </summary>
        public static void Deserialize(StackBox s, System.Xml.XmlNode x)
        {
            // Only the exact text "False" selects division; a missing attribute or any other value
            // falls back to multiplication.
            bool multiply = x.Attributes?.GetNamedItem("multiply")?.Value != false.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!multiply)
            {
                MathMultiplyConstant.Action2(s);
                return;
            }
            MathMultiplyConstant.Action(s);
        }

        /// <summary>
        /// The multiply action: the constant goes on the right, and only the left operand is
        /// parenthesized when it binds below multiplication.
        /// </summary>
        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(x => x is MathConstant, y => true))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop().Equation.StripDisplay();
            if (lhs.Priority < PriorityMultiplyDivide)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            MathValue value = new MathMultiplyConstant(lhs, rhs, true, StackBox.EquationDrawProps);
            MathValue results;
            // Integer-valued products use the IIrrationalInt64 MathResult overload, which also
            // receives the stack; other values are formatted without it.
            if (value.Value is IIrrationalInt64)
                results = new MathResult((IIrrationalInt64)value.Value, s, StackBox.ResultsDrawProps);
            else
                results = new MathResult(value.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };

        /// <summary>
        /// Identical to Action except that it builds the node with multiply set to false, giving
        /// lhs ÷ constant.
        /// </summary>
        public static StackBox.StackAction Action2 = delegate(StackBox s)
        {
            if (!s.EnsureParameters(x => x is MathConstant, y => true))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop().Equation.StripDisplay();
            if (lhs.Priority < PriorityMultiplyDivide)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            MathValue value = new MathMultiplyConstant(lhs, rhs, false, StackBox.EquationDrawProps);
            MathValue results;
            if (value.Value is IIrrationalInt64)
                results = new MathResult((IIrrationalInt64)value.Value, s, StackBox.ResultsDrawProps);
            else
                results = new MathResult(value.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
    /// <summary>
    /// Fraction node: the numerator is drawn above a horizontal bar and the denominator below it,
    /// with no operator atom.
    /// </summary>
    public sealed class MathDivide : MathDouble
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathDivide(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathDivide(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Uses the same constant-splitting scheme as MathAdd, with lhs as numerator and rhs as
        /// denominator.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            bool lhsConst = !LHS.UsesVariable(variableId);
            bool rhsConst = !RHS.UsesVariable(variableId);

            if (lhsConst && rhsConst)
                return x => Value;
            if (lhsConst)
                return x => LHS.Value / RHS.MultiVarFunction(variableId)(x);
            if (rhsConst)
                return x => LHS.MultiVarFunction(variableId)(x) / RHS.Value;
            return x => LHS.MultiVarFunction(variableId)(x) / RHS.MultiVarFunction(variableId)(x);
        }

        public override int Priority
        {
            get { return PriorityMultiplyDivide; }
        }

        /// <summary>
        /// Value is computed once as lhs.Value / rhs.Value; no operator atom is passed, since the
        /// bar is painted directly.
        /// </summary>
        public MathDivide(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, rhs, lhs.Value / rhs.Value, draw)
        {
        }

        /// <summary>
        /// Places the centroid on the bar's centre line: the numerator's bottom, plus half the
        /// padding, plus half the pen width.
        /// </summary>
        public override PointF LocalCentroid
        {
            get
            {
                return new PointF(_lhs.Centroid.X, _lhs.Bottom + LocalPadding / 2f + _draw.ForePen.Width / 2);
            }
        }

        /// <summary>
        /// Lays out the fraction only when dirty. The children are pre-painted first because their
        /// sizes determine this node's box.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!this.Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            // Given numerator 20, denominator 16, padding 4 and pen 2, the height is 22 + 18 + 2 =
            // 42 and the bar centre sits at 23, which agrees with LocalCentroid.
            float lhsDim = _lhs.Height + LocalPadding / 2;
            float rhsDim = _rhs.Height + LocalPadding / 2;
            float height = lhsDim + rhsDim + _draw.ForePen.Width;
            float width = Box.Max(_lhs.Width, _rhs.Width) + LocalPadding * 2;
            float middle = width / 2;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);

            // Pins the numerator's top centre to the top edge and the denominator's bottom centre
            // to the bottom edge, both horizontally centred.
            _lhs.Translate(_lhs.UpperMiddle, new PointF(middle, 0));
            _rhs.Translate(_rhs.LowerMiddle, new PointF(middle, height));

            this.Dirty = false;
        }

        public override void Paint(BoxGraphics g)
        {
            this.PushMatrix(g);
            LocalPaintHighlight(g);
            this.LocalPaintChildren(g);
            // Draws the bar between the centroid points, so LocalCentroid and the heights in
            // PrePaint must stay consistent.
            g.DrawLine(_draw.ForePen, this.LocalCentroidLeft, this.LocalCentroidRight);
            this.PopMatrix(g);
        }

        /// <summary>
        /// Inverting 1/x yields x itself, taken from its exploded form; any other fraction simply
        /// swaps numerator and denominator.
        /// </summary>
        public override MathValue BetterInvert()
        {
            if (LHS is MathAtom && LHS.Value == Irrational.One)
                return (MathValue)RHS.InternalExplode();
            return new MathDivide(RHS, LHS, _draw);
        }

        public override MathValue BetterNegate()
        {
            return BetterUnNegate();
        }

        /// <summary>
        /// Tries to absorb the negation into the denominator first, then the numerator, and
        /// otherwise falls back to base.BetterNegate.
        /// </summary>
        public override MathValue BetterUnNegate()
        {
            MathValue betterRHS = RHS.BetterUnNegate();
            if (betterRHS != null)
                return new MathDivide(LHS, betterRHS, StackBox.EquationDrawProps);
            MathValue betterLHS = LHS.BetterUnNegate();
            if (betterLHS != null)
                return new MathDivide(betterLHS, RHS, StackBox.EquationDrawProps);
            return base.BetterNegate();
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            if (!s.EnsureParameters(2))
                return;
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            // No parentheses are added, because the stacked layout already separates numerator
            // from denominator.
            MathValue value = new MathDivide(lhs, rhs, StackBox.EquationDrawProps);
            MathValue results = new MathResult(value.Value, s, StackBox.ResultsDrawProps);
            s.Push(new StackItem(value, results));
        };
    }
}
