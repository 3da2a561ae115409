using System;
using System.Collections.Generic;


using IrrationalNumber;
using View = Android.Graphics.Rect;

namespace RPNCalculator
{
    public class MathMagnitudePhaseD : MathTriple
    {
        public override MathValue Clone(DrawProps draw) { return new MathMagnitudePhaseD(LHS.Clone(draw), RHS.Clone(draw), draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return new MathMagnitudePhaseD(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            var pi = IrrationalPI.Create(1, 180);
            return (Irrational[] input) => { return IrrationalComplex.CreateFromPolar(LHS.MultiVarFunction(variableId)(input), RHS.MultiVarFunction(variableId)(input) * pi); };
        }
        public MathMagnitudePhaseD(MathValue magnitude, MathValue angle, DrawProps draw) : base(magnitude, new MathStringAtom("∠", draw), angle, IrrationalComplex.CreateFromPolar(magnitude.Value, angle.Value * IrrationalPI.Create(1,180)), draw) { }
        public override int Priority { get { return PriorityNone; } }
        #region Stack Action
        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(2, (x) => { return !((x.Value) is IrrationalComplex); })) { return; }
            var varL = s.Pop().Equation.StripDisplay(); var varR = s.Pop(false).Equation.StripDisplay();
            if ((varR).Priority < PriorityMultiplyDivide || (varR) is MathMultiply)
            {
                varR = new MathParen(varR, StackBox.EquationDrawProps); //wrap varR in a paren if it is on the left side of the magnitude/phase symbol
            }
            if (!(varL is MathDMS))
            {
                if (!(varL is MathAtom)) { varL = new MathParen(varL, StackBox.EquationDrawProps); } //wrap varL in a paren if it is on the right side of the magnitude/phase symbol
                varL = new MathDegreesSymbol(varL, StackBox.EquationDrawProps);
            }
            var eq = new MathMagnitudePhaseD(varR, varL, StackBox.EquationDrawProps);
            var result = new MathResult(eq.Value, StackBox.ResultsDrawProps);
            s.Push(new StackItem(eq, result));
        };
        #endregion
    }
}
