/*
 * Implements the double factorial n!! as a postfix expression node. The value comes from
 * double_factorial, both eagerly in the constructor and on every call of the evaluation delegate.
 * The Action pops one integer item, parenthesizes it when its priority requires that, and pushes
 * the new expression with its result.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathDoubleFactorial : MathDouble
    {
        public override MathValue Clone(DrawProps draw) { return new MathDoubleFactorial(LHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathDoubleFactorial(LHS.CloneReplace(oldValues, newValue, draw), draw); }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input)
            {
                var n1 = LHS.MultiVarFunction(variableId)(input);
                return double_factorial(n1);
            };
        }
        public override int Priority { get { return PriorityMultiplyDivide; } }

        public MathDoubleFactorial(MathValue lhs, DrawProps draw)
            : base(lhs, new MathStringAtom("!!", draw), double_factorial(lhs.Value), draw)
        {
        }

        /// <summary>
        /// Input that is not an IrrationalInteger, or that is negative, gives NaN, and any input
        /// above 300 gives positive infinity without looping.
        /// </summary>
        public static Irrational double_factorial(Irrational lhs)
        {
            var lhsInteger = lhs as IrrationalInteger;
            if (lhsInteger == null)
            {
                return Irrational.NaN;
            }
            var x = lhsInteger.integer;
            if (x < 0)
            {
                return Irrational.NaN;
            }
            else if (x > 300)
            {
                return Irrational.PositiveInfinity;
            }

            var product = Irrational.One;

            // Starts at 2 for even x and at 3 for odd x, stepping by 2: 7 gives 3×5×7 = 105, 8
            // gives 2×4×6×8 = 384, and 0 or 1 skip the loop and return 1.
            for (long i = 2 + x % 2; i <= x; i += 2)
            {
                product *= IrrationalInteger.Create(i);
            }

            return product;
        }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            if (!s.EnsureParameters(x => x.Value is IIrrationalInteger)) { return; }

            MathValue currentEquation = s.Pop().Equation.StripDisplay();
            // Operands at or below multiply/divide priority get parentheses, so a product shows as
            // (2×3)!! rather than 2×3!!.
            if (currentEquation.Priority <= PriorityMultiplyDivide)
            {
                currentEquation = new MathParen(currentEquation, StackBox.EquationDrawProps);
            }
            MathValue newEquation = new MathDoubleFactorial(currentEquation, StackBox.EquationDrawProps);
            MathValue newResults = new MathResult(newEquation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(newEquation, newResults));
        };
    }
}
