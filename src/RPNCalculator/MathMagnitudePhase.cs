/*
 * Builds a complex number from a magnitude and an angle as the calculator's polar-form operator.
 * The stack action takes the top two items, angle on top and magnitude below, parenthesizes either
 * one when needed for display, and pushes a MathMagnitudePhase equation paired with its computed
 * result. The value comes from IrrationalComplex.CreateFromPolar both in the constructor and in
 * the per-variable function, so plotting or solving uses the same conversion as the displayed
 * result.
 */
using System;
using System.Collections.Generic;


using IrrationalNumber;

namespace RPNCalculator
{
    public class MathMagnitudePhase : MathTriple
    {
        public override MathValue Clone(DrawProps draw) { return new MathMagnitudePhase(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathMagnitudePhase(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Each call evaluates both operands against the same input array, so variables on
            // either side resolve in the same variableId order.
            return (Irrational[] input) => { return IrrationalComplex.CreateFromPolar(LHS.MultiVarFunction(variableId)(input), RHS.MultiVarFunction(variableId)(input)); };
        }
        public MathMagnitudePhase(MathValue magnitude, MathValue angle, DrawProps draw) : base(magnitude, new MathStringAtom("∠", draw), angle, IrrationalComplex.CreateFromPolar(magnitude.Value, angle.Value), draw) { }
        public override int Priority { get { return PriorityNone; } }
        #region Stack Action
        public static StackBox.StackAction Action = (s) =>
        {
            // The predicate accepts only operands whose value is not already complex; if the check
            // fails, the action returns at once.
            if (!s.EnsureParameters(2, (x) => { return !((x.Value) is IrrationalComplex); })) { return; }
            // Peek is the angle, since it sits above the magnitude, so this hand-off happens
            // before anything is popped.
            if (s.Peek.Equation is MathDMS)
            {
                MathMagnitudePhaseD.Action(s); //an angle given in degrees/minutes/seconds uses the degree form
                return;
            }
            var angle = s.Pop().Equation.StripDisplay(); var magnitude = s.Pop(false).Equation.StripDisplay();
            // Low-priority forms such as sums, and also products, are parenthesized, so a
            // magnitude a+b reads (a+b)∠θ rather than a+b∠θ.
            if ((magnitude).Priority < PriorityMultiplyDivide || (magnitude) is MathMultiply)
            {
                magnitude = new MathParen(magnitude, StackBox.EquationDrawProps);
            }
            if ((angle).Priority < PriorityMultiplyDivide || (angle) is MathMultiply)
            {
                angle = new MathParen(angle, StackBox.EquationDrawProps);
            }
            var eq = new MathMagnitudePhase(magnitude, angle, StackBox.EquationDrawProps);
            var result = new MathResult(eq.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(eq, result));
        };
        #endregion
    }
}
