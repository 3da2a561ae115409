/*
 * Degree form of the polar operator: it marks the angle as degrees and multiplies it by
 * IrrationalPI.Create(1,180) before IrrationalComplex.CreateFromPolar. The stack action pops the
 * angle, then the magnitude, wraps them for display, and pushes the equation with its result.
 * MathMagnitudePhase.Action forwards here when the angle is a degrees/minutes/seconds value. The
 * inverse conversion in MathToMagnitudePhaseD divides by the same factor.
 */
using System;
using System.Collections.Generic;


using IrrationalNumber;

namespace RPNCalculator
{
    public class MathMagnitudePhaseD : MathTriple
    {
        public override MathValue Clone(DrawProps draw) { return new MathMagnitudePhaseD(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathMagnitudePhaseD(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The factor is created once per MultiVarFunction call and captured by the closure. It
            // matches the scaling in the constructor, so evaluated and displayed values agree.
            var radiansPerDegree = IrrationalPI.Create(1, 180);
            return (Irrational[] input) => { return IrrationalComplex.CreateFromPolar(LHS.MultiVarFunction(variableId)(input), RHS.MultiVarFunction(variableId)(input) * radiansPerDegree); };
        }
        public MathMagnitudePhaseD(MathValue magnitude, MathValue angle, DrawProps draw) : base(magnitude, new MathStringAtom("∠", draw), angle, IrrationalComplex.CreateFromPolar(magnitude.Value, angle.Value * IrrationalPI.Create(1,180)), draw) { }
        public override int Priority { get { return PriorityNone; } }
        #region Stack Action
        public static StackBox.StackAction Action = (s) =>
        {
            // As in the radian form, the predicate rejects operands that are already complex, and
            // the action then returns at once.
            if (!s.EnsureParameters(2, (x) => { return !((x.Value) is IrrationalComplex); })) { return; }
            var angle = s.Pop().Equation.StripDisplay(); var magnitude = s.Pop(false).Equation.StripDisplay();
            if ((magnitude).Priority < PriorityMultiplyDivide || (magnitude) is MathMultiply)
            {
                magnitude = new MathParen(magnitude, StackBox.EquationDrawProps); //wrap magnitude in a paren if it is on the left side of the magnitude/phase symbol
            }
            // A degrees/minutes/seconds angle already carries its own unit marks, so it is kept as
            // is. Any other angle is wrapped in a MathDegreesSymbol, and it is parenthesized first
            // unless it is an atom: 30 is wrapped directly, but x+1 becomes a paren group first.
            if (!(angle is MathDMS))
            {
                if (!(angle is MathAtom)) { angle = new MathParen(angle, StackBox.EquationDrawProps); } //wrap angle in a paren if it is on the right side of the magnitude/phase symbol
                angle = new MathDegreesSymbol(angle, StackBox.EquationDrawProps);
            }
            var eq = new MathMagnitudePhaseD(magnitude, angle, StackBox.EquationDrawProps);
            var result = new MathResult(eq.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(eq, result));
        };
        #endregion
    }
}
