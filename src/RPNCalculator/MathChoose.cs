/*
 * Builds expression nodes for nCr, nPr and multichoose that display with a C or P symbol. Each
 * node computes its value once, in its constructor, from the operand values. It can also be
 * rebuilt as a delegate that re-evaluates the operands for a given input array. Each static Action
 * pops two integer stack items, the top one as the right operand and the one below as the left,
 * builds a node from them and pushes the expression together with a result item.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Binomial coefficient node: Irrational.NCR is called on the LHS value with the RHS value as
    /// its argument.
    /// </summary>
    public sealed class MathNCR : MathFunction2P
    {
        public override MathValue Clone(DrawProps draw) { return new MathNCR(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathNCR(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }

        /// <summary>
        /// The returned delegate builds the operand delegates and runs them against the same input
        /// array on every call, then combines the two results with NCR.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input)
            {
                var n1 = LHS.MultiVarFunction(variableId)(input);
                var n2 = RHS.MultiVarFunction(variableId)(input);
                return n1.NCR(n2);
            };
        }

        /// <summary>
        /// The value is computed eagerly here from the operands' current values, and C is passed to
        /// the two-operand base as the display symbol.
        /// </summary>
        public MathNCR(MathValue lhs, MathValue rhs, DrawProps draw) : base("C", lhs, rhs, lhs.Value.NCR(rhs.Value), draw) { }

        /// <summary>
        /// Both stack items must hold integer values, or the action returns without pushing. The
        /// first pop takes the top item as RHS and the second takes the item below as LHS, so
        /// entering 5 then 2 yields 5 C 2 = 10.
        /// </summary>
        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInteger)) { return; }

            MathValue currentEquation = s.Pop().Equation.StripDisplay();
            MathValue newEquation = new MathNCR(s.Pop(false).Equation.StripDisplay(), currentEquation, StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(newEquation, newResults));
        };
    }

    public sealed class MathNPR : MathFunction2P
    {
        public override MathValue Clone(DrawProps draw) { return new MathNPR(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathNPR(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input)
            {
                var n1 = LHS.MultiVarFunction(variableId)(input);
                var n2 = RHS.MultiVarFunction(variableId)(input);
                return n1.NPR(n2);
            };
        }

        public MathNPR(MathValue lhs, MathValue rhs, DrawProps draw) : base("P", lhs, rhs, lhs.Value.NPR(rhs.Value), draw) { }

        /// <summary>
        /// The pop order is the same as for nCr, so entering 5 then 2 yields 5 P 2 = 20.
        /// </summary>
        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInteger)) { return; }

            MathValue currentEquation = s.Pop().Equation.StripDisplay();
            MathValue newEquation = new MathNPR(s.Pop(false).Equation.StripDisplay(), currentEquation, StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(newEquation, newResults));
        };
    }

    /// <summary>
    /// Combinations with repetition reuse NCR on (LHS + RHS − 1) and RHS; the base receives C with
    /// a multi label.
    /// </summary>
    public sealed class MathMultichoose : MathFunctionSub2P
    {
        public override MathValue Clone(DrawProps draw) { return new MathMultichoose(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathMultichoose(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input)
            {
                var n1 = LHS.MultiVarFunction(variableId)(input);
                var n2 = RHS.MultiVarFunction(variableId)(input);
                return (n1 + n2 - Irrational.One).NCR(n2);
            };
        }

        /// <summary>
        /// Example: LHS 3 and RHS 2 give (3 + 2 − 1) C 2 = 4 C 2 = 6.
        /// </summary>
        public MathMultichoose(MathValue lhs, MathValue rhs, DrawProps draw) : base("C", "multi", lhs, rhs, (lhs.Value + rhs.Value - Irrational.One).NCR(rhs.Value), draw) { }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(2, x => x.Value is IIrrationalInteger)) { return; }

            MathValue currentEquation = s.Pop().Equation.StripDisplay();
            MathValue newEquation = new MathMultichoose(s.Pop(false).Equation.StripDisplay(), currentEquation, StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(newEquation, newResults));
        };
    }
}
