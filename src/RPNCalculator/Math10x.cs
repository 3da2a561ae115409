/*
 * Represents ten raised to an expression, drawn as a superscript. The base is a fixed atom 10 and
 * the exponent is the wrapped expression. Its value is computed once in the constructor from the
 * exponent's value. MultiVarFunction builds a lambda that re-evaluates the exponent for given
 * variable values and raises 10 to it. The static Action pops one stack item, wraps it without
 * parentheses, and pushes the equation paired with its numeric result.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public sealed class Math10x : MathSuper
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new Math10x(RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new Math10x(RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                // The exponent's function is fetched on every call, so each evaluation follows the
                // current exponent tree; an exponent evaluating to 2 gives 100.
                return IrrationalInteger.Create(10L).Pow(RHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public override int Priority => PriorityPower;

        public Math10x(MathValue lhs, DrawProps draw)
            : base(new MathAtom(10L, draw), lhs, 0.67f, IrrationalInteger.Create(10L).Pow(lhs.Value), draw)
        {
        }

        public override MathBoxArray Explode()
        {
            MathBoxArray ret = new MathBoxArray(this);


            MathBox box = _rhs.InternalExplode();
            if (box != null)
            {
                // Dividing by the transform's first element undoes the child's horizontal scale on
                // both axes; a scale of 0.67 gives a factor of about 1.49, restoring the exploded
                // exponent to roughly unscaled size.
                box.TransformScale(1 / box.Transform.Elements[0], 1 / box.Transform.Elements[0]);

                ret.Add(box);
            }
            return ret;
        }

        public override MathValue BetterInvert()
        {
            // Negating the exponent gives the reciprocal, since 10^(-x) equals 1/10^x.
            return new Math10x(MathNegation.Make(RHS.Clone()), StackBox.EquationDrawProps);
        }

        public override bool MacroMouseClick(PointF pt)
        {
            if (RHS.Bounds.Contains(pt))
            {
                // The point is mapped into the exponent's local coordinates before the exponent
                // handles it.
                if (RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
                {
                    return true;
                }
            }

            return false;
        }

        public static StackBox.StackAction Action = stack =>
        {
            if (!stack.EnsureParameters(1))
            {
                return;
            }

            MathValue lhs = new Math10x(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
