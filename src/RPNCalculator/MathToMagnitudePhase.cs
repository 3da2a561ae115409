/*
 * Converts the top stack value to polar form for display. The equation shows the input followed by
 * a "➝ r∠θ" marker and keeps the input's value unchanged. IrrationalToEquation turns that value
 * into a MathMagnitudePhase for the result row.
 */
using System;
using System.Collections.Generic;


using ComplexNumber;
using IrrationalNumber;

namespace RPNCalculator {
    public sealed class MathToMagnitudePhase : MathDouble
    {
        /// <summary>
        /// A clone is just the inner expression, so a copy drops the conversion marker, while
        /// CloneReplace keeps it.
        /// </summary>
        public override MathValue Clone(DrawProps draw) { return LHS.Clone(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathToMagnitudePhase(LHS.CloneReplace(oldValues, newValue, draw), draw); }
        /// <summary>
        /// The conversion changes only how the result is drawn, so evaluation passes straight
        /// through to the operand.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId){ return (Irrational[] input) => { return LHS.MultiVarFunction(variableId)(input); }; }
        public MathToMagnitudePhase(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("➝ r∠θ", draw), lhs.Value, draw) { }
        public static MathMagnitudePhase IrrationalToEquation(Irrational value, DrawProps draw)
        {
            // The real and imaginary parts are rebuilt as a Complex so that its Magnitude and
            // Phase can be read. Each one is then turned back into an equation for display.
            Complex complex = new Complex(value.real, value.imaginary);
            return new MathMagnitudePhase(MathResult.IrrationalToEquation(complex.Magnitude, draw,false), MathResult.IrrationalToEquation(complex.Phase, draw, false), draw);
        }
        public override int Priority { get { return PriorityFunction; } }
        /// <summary>
        /// When this item is reused as an operand, it yields the exploded inner expression instead
        /// of the marker.
        /// </summary>
        public override MathValue StripDisplay() { return (MathValue)_lhs.InternalExplode(); }
        #region Stack Action
        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) { return; }
            var eq = new MathToMagnitudePhase(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            var result = new MathResult(IrrationalToEquation(eq.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            s.Push(new StackItem(eq, result));
        };
        #endregion
    }
}
