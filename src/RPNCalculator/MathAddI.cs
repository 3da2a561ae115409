/*
 * Two subclasses of MathAdd and MathSubtract that mark a sum or difference as the entry form a ±
 * b·i of a complex number, and keep that type through Clone and CloneReplace. Both deserialize
 * through Rebuild. Rebuild pops the two parts already on the stack, puts parentheses around a left
 * part that binds looser than addition, and pushes the new expression with its computed result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// Complex number entered as "a + b·i" (MathI.Action2).
    /// </summary>
    public class MathAddI : MathAdd
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathAddI(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathAddI(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public MathAddI(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, rhs, draw)
        {
        }

        /// <summary>Rebuilds the form from its two deserialized parts.</summary>
        public static void Deserialize(StackBox s, System.Xml.XmlNode x)
        {
            Rebuild(s, (lhs, rhs) => new MathAddI(lhs, rhs, StackBox.EquationDrawProps));
        }

        internal static void Rebuild(StackBox s, Func<MathValue, MathValue, MathValue> make)
        {
            // With fewer than two items on the stack nothing is popped and nothing is pushed.
            if (!s.EnsureParameters(2))
                return;
            // The top item is the right part, so it is popped first; the left part lies below it.
            MathValue rhs = s.Pop().Equation.StripDisplay();
            MathValue lhs = s.Pop(false).Equation.StripDisplay();
            // Without parentheses, a left part with priority lower than add/subtract would group
            // wrongly with the new sign.
            if (lhs.Priority < PriorityAddSubtract)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            MathValue value = make(lhs, rhs);
            // The result box is computed from the rebuilt expression's own value.
            s.Push(new StackItem(value, new MathResult(value.Value, StackBox.ResultsDrawProps)));
        }
    }

    /// <summary>
    /// Complex number entered as "a − b·i" (MathI.Action2).
    /// </summary>
    public class MathSubtractI : MathSubtract
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathSubtractI(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathSubtractI(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public MathSubtractI(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, rhs, draw)
        {
        }

        /// <summary>Rebuilds the form from its two deserialized parts.</summary>
        public static void Deserialize(StackBox s, System.Xml.XmlNode x)
        {
            // Shares MathAddI's Rebuild; only the constructed type differs.
            MathAddI.Rebuild(s, (lhs, rhs) => new MathSubtractI(lhs, rhs, StackBox.EquationDrawProps));
        }
    }
}
