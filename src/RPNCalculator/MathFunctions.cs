/*
 * Integer bitwise logic and shift operators for the RPN stack. Each Action requires operands whose
 * Value is IIrrationalInt64, pops the top entry as the right operand and the next as the left, and
 * adds parentheses by comparing priorities so the display keeps the evaluation order. It then
 * pushes a StackItem holding the node and an integer MathResult. MathNot.Action rewrites instead
 * of wrapping when it can: it cancels a double not, and it turns a negated two-input gate into the
 * complementary gate by pushing that gate's operands back and running the other class's Action.
 * Constructors compute values immediately, and MultiVarFunction re-evaluates for supplied
 * variables.
 */
using IrrationalNumber;
using System;
using System.Collections.Generic;

namespace RPNCalculator
{
    public sealed class MathNor : MathTriple
    {
        public static StackBox.StackAction Action = s =>
        {
            // Both entries must hold IIrrationalInt64 values, otherwise the action returns without
            // touching the stack.
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // The left side is wrapped only below PriorityOr, the right side also at PriorityOr.
            // So (a or b) nor c shows as a or b nor c, while a right operand b or c shows as a nor
            // (b or c).
            if (v2.Priority < PriorityOr) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityOr) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathNor(v2, v1, StackBox.EquationDrawProps);
            // The cast selects the integer MathResult and throws InvalidCastException if the
            // computed value is not IIrrationalInt64.
            MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathNor(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathNor(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x).Nor(RHS.MultiVarFunction(variableId)(x));
        }

        public override int Priority { get => PriorityOr; }

        public MathNor(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("nor", draw), rhs, lhs.Value.Nor(rhs.Value), draw)
        {
        }
    }

    public sealed class MathNot : MathFunction1P
    {
        public static StackBox.StackAction Action = s =>
        {
            // Returns early, leaving the stack unchanged, unless EnsureParameters accepts it under
            // the integer-value test.
            if (!s.EnsureParameters(x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            // not(not a) collapses to a. Explode()[0] is the inner operand, which is pushed back
            // with a freshly built result instead of a new node.
            if (v1 is MathNot)
            {
                MathValue ev = (MathValue)v1.Explode()[0];
                MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(ev, rv));
            }
            else if (v1 is MathAnd || v1 is MathNand || v1 is MathOr || v1 is MathNor || v1 is MathXor || v1 is MathXnor)
            {
                MathBoxArray parts = v1.Explode();
                MathValue lhs = (MathValue)parts[0], rhs = (MathValue)parts[1];
                MathValue lhsResult = new MathResult((IIrrationalInt64)lhs.Value, s, StackBox.ResultsDrawProps);
                MathValue rhsResult = new MathResult((IIrrationalInt64)rhs.Value, s, StackBox.ResultsDrawProps);
                // The left part is pushed first so the re-run Action pops it second and keeps it
                // on the left.
                s.Push(new StackItem(lhs, lhsResult));
                s.Push(new StackItem(rhs, rhsResult));
                if (v1 is MathAnd) { MathNand.Action(s); }
                if (v1 is MathNand) { MathAnd.Action(s); }
                if (v1 is MathOr) { MathNor.Action(s); }
                if (v1 is MathNor) { MathOr.Action(s); }
                if (v1 is MathXor) { MathXnor.Action(s); }
                if (v1 is MathXnor) { MathXor.Action(s); }
            }
            else
            {
                // Any other operand is always parenthesized, whatever its priority.
                MathValue ev = new MathNot(new MathParen(v1, StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(ev, rv));
            }
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathNot(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathNot(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Not is applied to the operand's value for each variable assignment.
            return x => LHS.MultiVarFunction(variableId)(x).Not();
        }

        public MathNot(MathValue lhs, DrawProps draw) : base("not", lhs, lhs.Value.Not(), draw)
        {
            // Copies the light-font flag from the argument onto the stored operand so both render
            // with the same weight.
            _lhs.UseLightFont = lhs.UseLightFont;
        }
    }

    public sealed class MathOr : MathTriple
    {
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            if (v2.Priority < PriorityOr) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            // A right operand at PriorityOr stays bare, so a or (b or c) shows as a or b or c. The
            // exception is nor, which is wrapped so a or (b nor c) does not read as (a or b) nor
            // c.
            if (v1.Priority < PriorityOr || v1 is MathNor) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathOr(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathOr(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathOr(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Combines the two sides' values with Or for each variable array.
            return x => LHS.MultiVarFunction(variableId)(x).Or(RHS.MultiVarFunction(variableId)(x));
        }

        public override int Priority { get => PriorityOr; }

        public MathOr(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("or", draw), rhs, lhs.Value.Or(rhs.Value), draw)
        {
        }
    }

    public sealed class MathRShift : MathTriple
    {
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // The left operand stays bare at equal priority while the right one is wrapped.
            // Shifting a >> b by c shows a >> b >> c, but a shifted by b >> c shows a >> (b >> c).
            if (v2.Priority < PriorityShift) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority <= PriorityShift) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathRShift(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathRShift(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathRShift(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Shifts the left value right by the right value for each variable assignment.
            return x => LHS.MultiVarFunction(variableId)(x).RShift(RHS.MultiVarFunction(variableId)(x));
        }

        public override int Priority { get => PriorityShift; }

        public MathRShift(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom(">>", draw), rhs, lhs.Value.RShift(rhs.Value), draw)
        {
        }
    }

    public sealed class MathXnor : MathTriple
    {
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // Both sides stay bare at PriorityXor and above, so chains of xor and xnor display
            // without parentheses. Only operands with priority below PriorityXor are wrapped.
            if (v2.Priority < PriorityXor) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority < PriorityXor) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathXnor(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathXnor(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathXnor(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Applies Xnor to the two sides' values for each variable array.
            return x => LHS.MultiVarFunction(variableId)(x).Xnor(RHS.MultiVarFunction(variableId)(x));
        }

        public override int Priority { get => PriorityXor; }

        public MathXnor(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("xnor", draw), rhs, lhs.Value.Xnor(rhs.Value), draw)
        {
        }
    }

    public sealed class MathXor : MathTriple
    {
        public static StackBox.StackAction Action = s =>
        {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

            MathValue v1 = s.Pop().Equation.StripDisplay();
            MathValue v2 = s.Pop(false).Equation.StripDisplay();

            // Same symmetric wrapping rule as MathXnor: only operands below PriorityXor get
            // parentheses.
            if (v2.Priority < PriorityXor) { v2 = new MathParen(v2, StackBox.EquationDrawProps); }
            if (v1.Priority < PriorityXor) { v1 = new MathParen(v1, StackBox.EquationDrawProps); }
            MathValue ev = new MathXor(v2, v1, StackBox.EquationDrawProps);
            MathValue rv = new MathResult((IIrrationalInt64)ev.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(ev, rv));
        };

        public override MathValue Clone(DrawProps draw)
        {
            return new MathXor(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathXor(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => LHS.MultiVarFunction(variableId)(x).Xor(RHS.MultiVarFunction(variableId)(x));
        }

        public override int Priority { get => PriorityXor; }

        /// <summary>
        /// The value is computed once from the operands' current values. Variable evaluation goes
        /// through MultiVarFunction.
        /// </summary>
        public MathXor(MathValue lhs, MathValue rhs, DrawProps draw) : base(lhs, new MathStringAtom("xor", draw), rhs, lhs.Value.Xor(rhs.Value), draw)
        {
        }
    }
}
