using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator
{
    public sealed partial class MathProduct : MathFunction1P
    {
        MathValue _function;
        MathVariable _variable;
        MathValue _start;
        MathValue _stop;

        public override MathValue Clone(DrawProps draw)
        {
            return new MathProduct(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.Clone(draw), _stop.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathProduct(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.CloneReplace(oldValues, newValue, draw), _stop.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input =>
                _start.UsesVariable(variableId) || _stop.UsesVariable(variableId)
                ? Irrational.NaN
                : Value;
        }

        public override bool UsesFunctions()
        {
            return true;
        }

        public static Irrational compute_product(Func<Irrational, Irrational> function, long start, long stop)
        {
            Irrational sum = Irrational.One;

            for (long var_value = start; var_value <= stop; var_value++)
            {
                sum *= function(IrrationalInteger.Create(var_value));
                if (sum.IsNaN())
                    return sum;
            }

            return sum;
        }

        public override MathBoxArray Explode()
        {
            return new MathBoxArray(this)
            {
                (_function.InternalExplode() as MathValue).Clone(),
                (_variable.InternalExplode() as MathValue).Clone(),
                _start.InternalExplode(),
                _stop.InternalExplode(),
            };
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            _lhs.TransformScale(2f, 2f);

            var h = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
            var i = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            var j = h + i;

            var ln = _lhs.Width;
            var rw = _rhs.Width;
            var wt = _lhs.Width + _rhs.Width + (LocalPadding);

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(wt, j);

            Dirty = false;

            _lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, h));
            _rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, h));
        }

        public override bool UsesVariable(string id)
        {
            if (_variable.ID == id)
                return _start.UsesVariable(id) || _stop.UsesVariable(id);

            return base.UsesVariable(id);
        }

        public override bool MacroMouseClick(PointF pt)
        {
            if (RHS.Bounds.Contains(pt))
            {
                if (ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
                    return true;
            }

            return false;
        }

        bool ChildMacroMouseClick(MathBox box, PointF pt)
        {
            if (box is MathParen)
            {
                var p = (box as MathParen)?.Child[0];

                if (p?.Bounds.Contains(pt) == true)
                {
                    if (p.Bounds.Contains(pt))
                        if (ChildMacroMouseClick(p, p.Transform.InvertTransformPoint(pt)))
                            return true;
                }
            }
            else if (box is MathVec)
            {
                var lhd = (box as MathVec)?.Child[4];
                if (lhd is MathBox l && l.Bounds.Contains(pt))
                    if (l.MacroMouseClick(l.Transform.InvertTransformPoint(pt)))
                        return true;

                var rhd = (box as MathVec)?.Child[6];
                if (rhd is MathBox r && r.Bounds.Contains(pt))
                    if (r.MacroMouseClick(r.Transform.InvertTransformPoint(pt)))
                        return true;
            }


            return false;
        }

        public static StackBox.StackAction Action =
                    s =>
                    {
                        if (s.EnsureParameters(
                        x => (x.Value is IrrationalInteger) && x.UsesFunctions() == false,
                        y => (y.Value is IrrationalInteger) && y.UsesFunctions() == false,
                        z => z is MathVariable,
                        t => t.UsesFunctions() == false
                        , true))
                        {
                            var func2d = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                            var stop2d = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());
                            var varia2d = s.Pop(false).Equation.StripDisplay() as MathVariable;
                            var start2d = s.Pop(false).Equation.StripDisplay();

                            stop2d = stop2d.CloneReplace(new List<MathValue>() { varia2d }, new MathParen(MathResult.IrrationalToEquation(varia2d.Value, StackBox.EquationDrawProps), StackBox.EquationDrawProps));
                            func2d = func2d.CloneReplace(new List<MathValue>() { varia2d }, new MathParen(MathResult.IrrationalToEquation(varia2d.Value, StackBox.EquationDrawProps), StackBox.EquationDrawProps));

                            var equation = new MathProduct(start2d, varia2d, stop2d, func2d, StackBox.EquationDrawProps);
                            var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
                            s.Push(new StackItem(equation, result));
                            return;
                        }
                        else if (s.EnsureParameters(
                            x => (x.Value is IrrationalInteger) && x.UsesFunctions() == false,
                            y => (y.Value is IrrationalInteger) && y.UsesFunctions() == false,
                            z => (z as MathWhere)?.Multivariable == false || z is MathZero || z is MathDerivative || z is MathCritical || z is MathIntegral || z is MathSummation || z is MathProduct
                            ))
                        {
                            var func1d = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                            var pow___ = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());

                            var result_old = s.Peek.Equation.Clone();
                            var __parms_ = result_old.Explode();
                            if (__parms_.Count < 2)
                            {
                                StackBox.Beep();
                                s.Push(new StackItem(pow___, new MathResult(pow___.Value, StackBox.ResultsDrawProps)));
                                s.Push(s.LastX);
                                return;
                            }

                            var br___arg = __parms_[0] as MathValue;
                            var sq__arg = __parms_[1] as MathVariable;

                            if (br___arg.Priority <= 0)
                                br___arg = new MathParen(br___arg, StackBox.EquationDrawProps);

                            var equation = new MathProduct((MathValue)br___arg, sq__arg, pow___, func1d, StackBox.EquationDrawProps);
                            var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
                            s.Push(new StackItem(equation, result));
                        }
                    };
    }
}
