/*
 * Comparison operators and a three-way conditional for the RPN stack. Each one is both a
 * displayable equation node and a value. Each Action pops its operands from the StackBox and wraps
 * in parentheses any operand that would otherwise read ambiguously. It then builds the node, whose
 * constructor computes the value at once as Irrational.True or Irrational.False, and pushes a
 * StackItem that pairs the equation with a MathResult of that value. Clone and CloneReplace
 * rebuild the same node type from copied or substituted children, so the value is recomputed.
 * MultiVarFunction instead returns a delegate that re-evaluates the node for any array of variable
 * values, and MathIf also routes mouse clicks down into its displayed RHS.
 */
using IrrationalNumber;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RPNCalculator
{
    /// <summary>
    /// Equality node: the base receives the left operand, an "=" atom, the right operand and the
    /// truth value computed in the constructor.
    /// </summary>
    public sealed class MathEquals : MathTriple
    {
        /// <summary>
        /// Pops the top entry as the right operand and the next one as the left, so the deeper
        /// entry ends up on the left as usual in RPN. Example: stack 3, 3 gives "3 = 3" with value
        /// Irrational.True.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            // When EnsureParameters rejects the stack, the action returns before popping anything,
            // so the stack is left as it was.
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // Comparisons use PriorityNone, so wrapping any operand at or below that level
            // parenthesizes a nested comparison. Pushing a = b, then c, then applying = shows (a =
            // b) = c.
            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            // Arguments are passed as (v2, v1) to keep the older stack entry on the left.
            MathValue ev = new MathEquals(v2, v1, StackBox.EquationDrawProps);
            // The result display reuses the value already fixed by the MathEquals constructor
            // rather than evaluating again.
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            // Both children are cloned with the new draw settings, and the constructor recomputes
            // the truth value from them.
            return new MathEquals(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // Substitution is applied to both sides, and the comparison value is recomputed from
            // the substituted children.
            return new MathEquals(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// The delegate evaluates both sides on the same variable array and maps the comparison to
        /// Irrational.True or Irrational.False. The child delegates are fetched again on every
        /// call.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x) == RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        /// <summary>
        /// Reporting PriorityNone places comparisons below the operators they are compared against,
        /// which drives the wrapping in every comparison Action.
        /// </summary>
        public override int Priority { get => PriorityNone; }

        /// <summary>
        /// The truth value is taken from the operands' current values at construction. Evaluation
        /// with variable inputs goes through MultiVarFunction instead.
        /// </summary>
        public MathEquals(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("=", draw), rhs, lhs.Value == rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed class MathNotEqual : MathTriple
    {
        /// <summary>
        /// Same pop, wrap and push sequence as MathEquals.Action. Stack 2, 5 yields 2 ≠ 5, valued
        /// Irrational.True.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathNotEqual(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathNotEqual(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathNotEqual(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // True whenever the two sides evaluate differently for the given variables.
            return x => LHS.MultiVarFunction(variableId)(x) != RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        public override int Priority { get => PriorityNone; }

        /// <summary>
        /// Uses the inequality operator of the operand values, so the result is the complement of
        /// the MathEquals test.
        /// </summary>
        public MathNotEqual(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("≠", draw), rhs, lhs.Value != rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed class MathGreaterThan : MathTriple
    {
        /// <summary>
        /// The deeper entry is the left side. Stack 7, 4 gives 7 &gt; 4, which is True, whereas
        /// stack 4, 7 gives 4 &gt; 7, which is False.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathGreaterThan(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathGreaterThan(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathGreaterThan(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Strict comparison: equal sides give Irrational.False.
            return x => LHS.MultiVarFunction(variableId)(x) > RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        public override int Priority { get => PriorityNone; }

        public MathGreaterThan(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom(">", draw), rhs, lhs.Value > rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed class MathLessThan : MathTriple
    {
        /// <summary>
        /// Same ordering rule: stack 7, 4 gives 7 &lt; 4, valued Irrational.False.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathLessThan(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathLessThan(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathLessThan(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x) < RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        public override int Priority { get => PriorityNone; }

        public MathLessThan(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("<", draw), rhs, lhs.Value < rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed class MathGreaterThanEqual : MathTriple
    {
        /// <summary>
        /// Stack 4, 4 gives 4 ≥ 4, valued True. This equal-operand case is where it differs from
        /// MathGreaterThan.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathGreaterThanEqual(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathGreaterThanEqual(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathGreaterThanEqual(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Equal sides give Irrational.True, unlike the strict form.
            return x => LHS.MultiVarFunction(variableId)(x) >= RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        public override int Priority { get => PriorityNone; }

        public MathGreaterThanEqual(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("≥", draw), rhs, lhs.Value >= rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed class MathLessThanEqual : MathTriple
    {
        /// <summary>
        /// Stack 5, 4 gives 5 ≤ 4, valued False. Stack 4, 4 gives True.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority <= PriorityNone) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityNone) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathLessThanEqual(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathLessThanEqual(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathLessThanEqual(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x) <= RHS.MultiVarFunction(variableId)(x) ? Irrational.True : Irrational.False;
        }

        public override int Priority { get => PriorityNone; }

        public MathLessThanEqual(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("≤", draw), rhs, lhs.Value <= rhs.Value ? Irrational.True : Irrational.False, draw)
        {
        }
    }

    public sealed partial class MathIf : MathDouble
    {
        /// <summary>
        /// The condition and the two branches. Clone, CloneReplace, MultiVarFunction and Explode
        /// all read these fields rather than LHS or RHS.
        /// </summary>
        private MathValue _condition;
        private MathValue _trueValue;
        private MathValue _falseValue;

        /// <summary>
        /// Needs three entries. The top is the false branch, the next is the true branch, and the
        /// third is the condition, so stack c, t, f builds if with condition c.
        /// </summary>
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(3)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // The third Pop runs inside the argument list after v1 and v2 are taken, so the
            // deepest of the three becomes the condition. Unlike the comparisons, no operand is
            // parenthesized here.
            MathValue ev = new MathIf(s.Pop(false).Equation.StripDisplay(), v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult(ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathIf(_condition.Clone(draw), _trueValue.Clone(draw), _falseValue.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathIf(_condition.CloneReplace(oldValues, newValue, draw), _trueValue.CloneReplace(oldValues, newValue, draw), _falseValue.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Any nonzero condition selects the true branch, and only a zero condition selects the
            // false one. For example, a condition evaluating to 2 returns the true branch's value.
            // The branch not chosen is never evaluated.
            return x => _condition.MultiVarFunction(variableId)(x).IsZero() ? _falseValue.MultiVarFunction(variableId)(x) : _trueValue.MultiVarFunction(variableId)(x);
        }

        /// <summary>
        /// LHS reports the base's RHS, so callers reading either property get the same child.
        /// </summary>
        public override MathValue LHS { get => base.RHS; }

        public override int Priority { get => PriorityFunction; }

        /// <summary>
        /// Parts are returned in the order condition, true branch, false branch, matching the order
        /// Action consumed them. The first two are cloned after exploding, while the third is used
        /// as InternalExplode returns it.
        /// </summary>
        public override MathBoxArray Explode()
        {
            return new MathBoxArray(this)
            {
                ((_condition.InternalExplode() as MathValue).Clone()),
                ((_trueValue.InternalExplode() as MathValue).Clone()),
                _falseValue.InternalExplode()
            };
        }

        /// <summary>
        /// Only the RHS child receives clicks. The point must lie within its bounds and is mapped
        /// into RHS coordinates by the inverse transform before descending.
        /// </summary>
        public override bool MacroMouseClick(PointF pt)
        {
            if (RHS.Bounds.Contains(pt) && ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt))) { return true; }
            return false;
        }

        /// <summary>
        /// Descends through nested MathParen boxes via Child[0] until it reaches a MathVec. It then
        /// offers the click to that vec's children 0, 2 and 4 in turn, each in its own coordinates.
        /// Any other box type, or a miss, gives false.
        /// </summary>
        private bool ChildMacroMouseClick(MathBox box, PointF pt)
        {
            if (box is MathParen)
            {
                MathBox c = ((MathParen)box)?.Child[0];
                // Recurses one paren level down. A paren whose content is neither a paren nor a
                // vec ends the search with false.
                if (c?.Bounds.Contains(pt) == true && c.Bounds.Contains(pt) && ChildMacroMouseClick(c, c.Transform.InvertTransformPoint(pt))) { return true; }
            }
            else if (box is MathVec)
            {
                MathBox c = ((MathVec)box)?.Child[0]; if (c != null && c.Bounds.Contains(pt) && c.MacroMouseClick(c.Transform.InvertTransformPoint(pt))) { return true; }
                c = ((MathVec)box)?.Child[2]; if (c != null && c.Bounds.Contains(pt) && c.MacroMouseClick(c.Transform.InvertTransformPoint(pt))) { return true; }
                c = ((MathVec)box)?.Child[4]; if (c != null && c.Bounds.Contains(pt) && c.MacroMouseClick(c.Transform.InvertTransformPoint(pt))) { return true; }
            }
            return false;
        }
    }
}
