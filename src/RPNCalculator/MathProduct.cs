/*
 * Builds and evaluates the product of a function over an inclusive integer range of a bound
 * variable, as an equation node on the RPN stack. The static Action either takes four stack items
 * (function, variable, start, stop) or takes start and stop plus an existing function-like item
 * whose exploded parts supply the function and variable. It then pushes the new node with its
 * computed result. compute_product does the multiplication, while the clone and variable-use
 * overrides treat the bound variable as local, so only the limits see substitutions or count as
 * depending on it. PrePaint lays out an enlarged left part beside the right part on a shared
 * centroid line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator
{
    public sealed partial class MathProduct : MathFunction1P
    {
        /// <summary>
        /// Summand expression, evaluated with _variable bound to each integer in the range.
        /// </summary>
        MathValue _function;
        MathVariable _variable;
        /// <summary>
        /// Inclusive limits; the Action only builds a product when both have integer values.
        /// </summary>
        MathValue _start;
        MathValue _stop;

        public override MathValue Clone(DrawProps draw)
        {
            return new MathProduct(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.Clone(draw), _stop.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // Only the limits receive the replacement; the function and variable are plain clones,
            // so a substitution never reaches the bound variable inside the summand.
            return new MathProduct(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _start.CloneReplace(oldValues, newValue, draw), _stop.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The result does not vary with the inputs: if either limit depends on a requested
            // variable the function yields NaN, otherwise it returns the node's fixed Value.
            return input =>
                _start.UsesVariable(variableId) || _stop.UsesVariable(variableId)
                ? Irrational.NaN
                : Value;
        }

        public override bool UsesFunctions()
        {
            return true;
        }

        /// <summary>
        /// Starts from One and walks the range inclusively, so an empty range (start greater than
        /// stop) returns One. Example: start 2, stop 4 with f(k)=k gives 1*2*3*4 = 24.
        /// </summary>
        public static Irrational compute_product(Func<Irrational, Irrational> function, long start, long stop)
        {
            Irrational product = Irrational.One;

            for (long var_value = start; var_value <= stop; var_value++)
            {
                product *= function(IrrationalInteger.Create(var_value));
                // Returns at the first NaN instead of multiplying through the rest of the range.
                if (product.IsNaN())
                    return product;
            }

            return product;
        }

        public override MathBoxArray Explode()
        {
            // Order matters: the second Action branch reads index 0 as the function and index 1 as
            // the variable.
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
            // Layout is cached and recomputed only while Dirty is set.
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            // Scaling comes after the child's own PrePaint and before measuring, so the doubled
            // size counts in this box's height and width.
            _lhs.TransformScale(2f, 2f);

            // Height is the larger extent above the centroid plus the larger extent below, giving
            // both parts room on one shared line.
            var heightTop = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
            var heightBottom = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            var height = heightTop + heightBottom;

            var width = _lhs.Width + _rhs.Width + (LocalPadding);

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);

            Dirty = false;

            // The left part is anchored by its left centroid to this box's left edge and the right
            // part by its right centroid to the right edge, both at heightTop.
            _lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, heightTop));
            _rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, heightTop));
        }

        public override bool UsesVariable(string id)
        {
            // Inside the function the bound variable is not a free use; only the limits can depend
            // on it.
            if (_variable.ID == id)
                return _start.UsesVariable(id) || _stop.UsesVariable(id);

            return base.UsesVariable(id);
        }

        public override bool MacroMouseClick(PointF pt)
        {
            // Clicks are forwarded only when they land in RHS, with the point mapped into RHS's
            // local coordinates.
            if (RHS.Bounds.Contains(pt))
            {
                if (ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
                    return true;
            }

            return false;
        }

        bool ChildMacroMouseClick(MathBox box, PointF pt)
        {
            // Descends through a paren's first child and tries a MathVec's children 4 and 6, each
            // with the point converted to that child's coordinates; any other box takes no click.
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
                var start = (box as MathVec)?.Child[4];
                if (start is MathBox l && l.Bounds.Contains(pt))
                    if (l.MacroMouseClick(l.Transform.InvertTransformPoint(pt)))
                        return true;

                var stop = (box as MathVec)?.Child[6];
                if (stop is MathBox r && r.Bounds.Contains(pt))
                    if (r.MacroMouseClick(r.Transform.InvertTransformPoint(pt)))
                        return true;
            }


            return false;
        }

        public static StackBox.StackAction Action =
                    s =>
                    {
                        // First form: the top two items must be integer-valued and function-free,
                        // the third a MathVariable, the fourth function-free.
                        if (s.EnsureParameters(
                        x => (x.Value is IrrationalInteger) && x.UsesFunctions() == false,
                        y => (y.Value is IrrationalInteger) && y.UsesFunctions() == false,
                        z => z is MathVariable,
                        t => t.UsesFunctions() == false
                        , true))
                        {
                            // Items come off in reverse order: stop, start, variable, then
                            // function.
                            var stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                            var start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());
                            var variable = s.Pop(false).Equation.StripDisplay() as MathVariable;
                            var function = s.Pop(false).Equation.StripDisplay();

                            // Any occurrence of the bound variable in a limit becomes its current
                            // value in parentheses, so the limits never refer to the variable
                            // being iterated.
                            start = start.CloneReplace(new List<MathValue>() { variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps), StackBox.EquationDrawProps));
                            stop = stop.CloneReplace(new List<MathValue>() { variable }, new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps), StackBox.EquationDrawProps));

                            var equation = new MathProduct(function, variable, start, stop, StackBox.EquationDrawProps);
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
                            var stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                            var start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());

                            // The item is read through Peek, and a clone is exploded so the stack
                            // entry itself is left untouched.
                            var parts = s.Peek.Equation.Clone().Explode();
                            if (parts.Count < 2)
                            {
                                // With too few parts, it beeps and pushes start back, followed by
                                // s.LastX.
                                StackBox.Beep();
                                s.Push(new StackItem(start, new MathResult(start.Value, StackBox.ResultsDrawProps)));
                                s.Push(s.LastX);
                                return;
                            }

                            var function = parts[0] as MathValue;
                            var variable = parts[1] as MathVariable;

                            // Low-priority functions are wrapped in parentheses so they display as
                            // a single factor.
                            if (function.Priority <= PriorityNone)
                                function = new MathParen(function, StackBox.EquationDrawProps);

                            var equation = new MathProduct(function, variable, start, stop, StackBox.EquationDrawProps);
                            var result = new MathResult(equation.Value, StackBox.ResultsDrawProps);
                            s.Push(new StackItem(equation, result));
                        }
                    };
    }
}
