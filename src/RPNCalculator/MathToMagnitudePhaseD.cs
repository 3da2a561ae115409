/*
 * Degree counterpart of the polar conversion. The input's value passes through unchanged under a
 * "➝ r∠θ°" marker, and the result row shows a MathMagnitudePhaseD. Because MathMagnitudePhaseD
 * multiplies its angle by IrrationalPI.Create(1,180), the phase is divided by that factor here, so
 * the result equation's own value matches the input.
 */
using System;
using System.Collections.Generic;


using ComplexNumber;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathToMagnitudePhaseD : MathDouble
    {
        /// <summary>
        /// As in the radian form, a clone is just the inner expression, while CloneReplace keeps
        /// the marker.
        /// </summary>
        public override MathValue Clone(DrawProps draw) { return LHS.Clone(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathToMagnitudePhaseD(LHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) { return (Irrational[] input) => { return LHS.MultiVarFunction(variableId)(input); }; }
        public MathToMagnitudePhaseD(MathValue lhs, DrawProps draw) : base(lhs, new MathStringAtom("➝ r∠θ°", draw), lhs.Value, draw) { }
        public static MathMagnitudePhaseD IrrationalToEquation(Irrational value, DrawProps draw)
        {
            Complex complex = new Complex(value.real, value.imaginary);
            MathValue phase = MathResult.IrrationalToEquation(complex.Phase/IrrationalPI.Create(1,180), draw, false);
            // Only an atom phase gets the degree symbol, because MathDegreesSymbol is built here
            // from a MathAtom cast. A compound phase is shown bare.
            phase = phase is MathAtom ? new MathDegreesSymbol((MathAtom)phase, draw) : phase;
            return new MathMagnitudePhaseD(MathResult.IrrationalToEquation(complex.Magnitude, draw, false), phase, draw);
        }
        public override int Priority { get { return PriorityFunction; } }
        /// <summary>
        /// As with the radian form, reusing the item yields the inner expression without the
        /// marker.
        /// </summary>
        public override MathValue StripDisplay() { return (MathValue)_lhs.InternalExplode(); }
        #region Stack Action
        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1)) { return; }
            var eq = new MathToMagnitudePhaseD(s.Pop().Equation.StripDisplay(),StackBox.EquationDrawProps);
            var result = new MathResult(IrrationalToEquation(eq.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            s.Push(new StackItem(eq, result));
        };
        #endregion
    }
}
