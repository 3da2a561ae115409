/*
 * Provides the imaginary unit as a leaf node drawn as ί with the complex value 0 + 1i, plus two
 * entry actions. Action multiplies the typed number by i or pushes i alone. Action2 combines the
 * two top stack items into a real part plus or minus an imaginary part. Both actions choose
 * parentheses from operator priority and push the expression with a result item.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathI : MathValue
    {
        public override MathValue Clone(DrawProps draw) { return new MathI(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return Clone(draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input) { return Value; };
        }

        public MathI(DrawProps draw) : base(IrrationalComplex.Create(IrrationalNumber.Irrational.Zero, IrrationalNumber.Irrational.One), "ί", draw) { }

        public override int Priority { get { return PriorityConstant; } }
        public override void PrePaint(BoxGraphics g) { PrePaintString(g); }
        public override void Paint(BoxGraphics g)
        {
            PaintHighlight(g);
            PaintString(g);
        }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            // LastX is set from the current top before anything is popped.
            s.LastX = s.Peek;

            if (s.Console.Text.Length > 0)
            {
                // With text in the console, the entered value becomes the coefficient, so typing 3
                // gives 3 times ί.
                if (!s.EnsureParameters(1)) { return; }

                MathValue currentEquation = new MathI(StackBox.EquationDrawProps);
                MathValue lastXEquation = s.Pop(false).Equation.StripDisplay();
                // An operand below multiply/divide priority is parenthesized, so a sum 1+2 becomes
                // (1+2) before the product is formed.
                if (lastXEquation.Priority < PriorityMultiplyDivide)
                {
                    lastXEquation = new MathParen(lastXEquation, StackBox.EquationDrawProps);
                }
                if (currentEquation.Priority < PriorityMultiplyDivide)
                {
                    currentEquation = new MathParen(currentEquation, StackBox.EquationDrawProps);
                }
                MathValue newEquation = new MathMultiply(lastXEquation, currentEquation, StackBox.EquationDrawProps);
                MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(newEquation, newResults));
            }
            else
            {
                MathValue newEquation = new MathI(StackBox.EquationDrawProps);
                MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(newEquation, newResults));
            }
        };

        public static StackBox.StackAction Action2 = delegate (StackBox s) {
            if (!s.EnsureParameters(2)) { return; }

            // The top item becomes the imaginary coefficient and the item below it becomes the
            // real part, so entering 3 then 2 builds 3 + 2ί.
            MathValue currentEquation = s.Pop().Equation.StripDisplay();
            MathValue lastXEquation = s.Pop(false).Equation.StripDisplay();
            // The real part needs parentheses only below add/subtract priority, because it sits on
            // the left of a sum.
            if (lastXEquation.Priority < PriorityAddSubtract)
            {
                lastXEquation = new MathParen(lastXEquation, StackBox.EquationDrawProps);
            }
            if (currentEquation.Priority < PriorityMultiplyDivide)
            {
                currentEquation = new MathParen(currentEquation, StackBox.EquationDrawProps);
            }
            currentEquation = new MathMultiply(currentEquation, new MathI(StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            bool add = true;
            {
                MathValue temp = null;
                // Each time BetterUnNegate returns a replacement, one negation is removed and the
                // operator flips. An odd count selects MathSubtractI, so a coefficient of −2 can
                // show as 3 − 2ί instead of 3 + −2ί.
                while ((temp = currentEquation.BetterUnNegate()) != null)
                {
                    currentEquation = temp;
                    add = !add;
                }
            }
            MathValue newEquation = add
                ? (MathValue)new MathAddI(lastXEquation, currentEquation, StackBox.EquationDrawProps)
                : (MathValue)new MathSubtractI(lastXEquation, currentEquation, StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(newEquation, newResults));
        };
    }
}
