/*
 * Finds a real root of a one-variable expression from an initial guess and shows it as a function
 * node with function, variable and initial parts. compute_zero runs a secant search that tracks
 * the latest points on each side of zero and bisects that bracket when a secant step leaves it or
 * fails; the candidate and its function value are kept in static fields. The static Action builds
 * a zero from the RPN stack in three argument shapes, and when the result is NaN and a fallback
 * point is available it beeps and pushes a MathWhere evaluating the function at that point
 * instead.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator {
    public sealed partial class MathZero : MathFunction1P {
        /// <summary>
        /// The parts are kept as given; Explode returns them in function, variable, initial order,
        /// the shape the MathWhere action and this class's own Action consume.
        /// </summary>
        private MathValue _function;
        private MathVariable _variable;
        private MathValue _initial;

        public override MathValue Clone(DrawProps draw) {
            return new MathZero(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.Clone(draw), draw);
        }

        /// <summary>
        /// Only the initial value takes the replacement; the function and the variable are cloned
        /// unchanged.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {
            return new MathZero(_function.Clone(draw), _variable.Clone(draw) as MathVariable, _initial.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// The delegate ignores its input: NaN when the initial guess depends on a queried
        /// variable, otherwise the fixed Value, since the bound variable is solved for rather than
        /// supplied.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
            return delegate(Irrational[] input) {
                if (_initial.UsesVariable(variableId)) {
                    return Irrational.NaN;
                }
                return Value;
            };
        }

        public override bool UsesFunctions() {
            return true;
        }
                                
        public override MathBoxArray Explode() {
            return new MathBoxArray(this) { 
                (_function.InternalExplode() as MathValue).Clone(), 
                (_variable.InternalExplode() as MathValue).Clone(), 
                _initial.InternalExplode() 
            };
        }

        /// <summary>
        /// Candidate and its function value from the latest compute_zero call, shared by every
        /// instance; both are reset to null at the start of each call and bestY is set only once a
        /// finite candidate exists.
        /// </summary>
        private static Irrational bestX = null;
        private static Irrational bestY = null;
        public static Irrational compute_zero(Func<Irrational, Irrational> function, Irrational initial) {
            bestX = null;
            bestY = null;
            // Non-finite or complex starting points are rejected before any evaluation.
            if (!initial.IsFinite()) {
                return Irrational.NaN;
            }
            if (initial is IrrationalComplex) {
                return Irrational.NaN;
            }
            Irrational x0 = initial;
            Irrational y0 = function.Invoke(x0);
            // An exact root at the guess is returned at once.
            if (y0.IsZero()) {
                return x0;
            }
            if (y0 is IrrationalComplex) {
                return Irrational.NaN;
            }
            if (!y0.IsFinite()) {
                return Irrational.NaN;
            }
            // The second secant point is the guess scaled by 1.001, e.g. 5 gives 5.005; a zero
            // guess would scale to itself, so 0.001 is used instead.
            Irrational x1 = x0.IsZero() ? IrrationalApproximate.Create(0.001) : initial * IrrationalApproximate.Create(1.001);
            Irrational y1 = function.Invoke(x1);
            if ((!x1.IsFinite()) || (!y1.IsFinite())) {
                return Irrational.NaN;
            }
            // No bracket is known yet, so all four bracket arguments start as null and the depth
            // at 0.
            bestX = compute_zero(function, x0, y0, x1, y1, null, null, null, null, 0, out y1);
            if (!bestX.IsFinite()) {
                return Irrational.NaN;
            }
            // The candidate is accepted only if |f| is below 1e-7; otherwise NaN is returned while
            // bestX and bestY keep the candidate for the Action fallback.
            bestY = function.Invoke(bestX);
            if (!(bestY.Abs().approximate < 0.0000001)) {
                return Irrational.NaN;
            }
            return bestX;
        }

        /// <summary>
        /// One secant step per call, recursing with (x1, x2) as the next pair; negativeX/negativeY
        /// and positiveX/positiveY hold the latest points where f was not positive and positive, so
        /// once both are set they bracket a sign change. Each level returns whichever of x0, x1 and
        /// the deeper result has the smallest |f|, preferring x0 then x1 on ties, with that value
        /// in y2.
        /// </summary>
        private static Irrational compute_zero(Func<Irrational, Irrational> function, Irrational x0, Irrational y0, Irrational x1, Irrational y1, Irrational negativeX, Irrational negativeY, Irrational positiveX, Irrational positiveY, uint count, out Irrational y2) {
            // Secant intercept: for f(x) = x² - 2 with (1, -1) and (2, 2), x2 = (1·2 - 2·(-1)) / 3
            // = 4/3. Equal y values would divide by zero, so the midpoint is used then.
            Irrational x2 = y1 == y0 ? (x0 + x1) / IrrationalInteger.Create(2L) : (x0 * y1 - x1 * y0) / (y1 - y0);
            y2 = Irrational.NaN;
            if (!x2.IsFinite()) {
                return Irrational.NaN;
            }
            if (x2.IsFinite()) {
                // The secant point is taken while no bracket exists, or when it differs from x0
                // and x1 and lies between the bracket ends, inclusive.
                if (negativeX == null || positiveX == null || (x2 != x0 && x2 != x1 && (negativeX >= x2 || positiveX >= x2) && (negativeX <= x2 || positiveX <= x2))) {
                    y2 = function.Invoke(x2);
                    if (y2.IsFinite() && y2.imaginary.IsZero()) {
                        // Stops on |f| below 1e-12 only after at least 10 levels, so an early
                        // near-hit is still refined; past 50 levels the point is returned
                        // regardless.
                        if (y2.Abs().approximate < 0.000000000001 && count >= 10) {
                            return x2;
                        }
                        if (count > 50) {
                            return x2;
                        }
                        // A positive value replaces the positive bracket end, anything else the
                        // non-positive end.
                        if (y2.Sign() > Irrational.Zero) {
                            x2 = compute_zero(function, x1, y1, x2, y2, negativeX, negativeY, x2, y2, count + 1, out y2);
                        } else {
                            x2 = compute_zero(function, x1, y1, x2, y2, x2, y2, positiveX, positiveY, count + 1, out y2);
                        }
                        if (y0.Abs() <= y2.Abs() && y0.Abs() <= y1.Abs()) {
                            y2 = y0;
                            return x0;
                        }
                        if (y1.Abs() <= y2.Abs() && y1.Abs() <= y0.Abs()) {
                            y2 = y1;
                            return x1;
                        }
                        return x2;
                    }
                }
            }
            // Reached with an open bracket only when f(x2) was non-finite or complex; x2 moves
            // halfway toward x1 until f is finite and real, giving up with NaN once count passes
            // 50.
            if (negativeX == null || positiveX == null) {
                Irrational divideBy2 = IrrationalApproximate.Create(2.0);
                while ((!y2.IsFinite()) || (!y2.imaginary.IsZero())) {
                    ++count;
                    if (count > 50) {
                        return Irrational.NaN;
                    }
                    x2 = (x1 + x2) / divideBy2;
                    y2 = function.Invoke(x2);
                }
                if (y2.Abs().approximate < 0.000000000001 && count >= 10) {
                    return x2;
                }
                if (y2.Sign() > Irrational.Zero) {
                    x2 = compute_zero(function, x1, y1, x2, y2, negativeX, negativeY, x2, y2, count + 1, out y2);
                } else {
                    x2 = compute_zero(function, x1, y1, x2, y2, x2, y2, positiveX, positiveY, count + 1, out y2);
                }
                if (y0.Abs() <= y2.Abs() && y0.Abs() <= y1.Abs()) {
                    y2 = y0;
                    return x0;
                }
                if (y1.Abs() <= y2.Abs() && y1.Abs() <= y0.Abs()) {
                    y2 = y1;
                    return x1;
                }
                return x2;
            }
            if (negativeX == null || positiveX == null) {
                return Irrational.NaN;
            }
            // With a closed bracket and the secant point rejected or unusable, the bracket is
            // bisected; the half keeping the sign change becomes both the next secant pair and the
            // new bracket.
            x2 = (negativeX + positiveX) / IrrationalApproximate.Create(2.0);
            if (!x2.IsFinite()) {
                return Irrational.NaN;
            }
            y2 = function.Invoke(x2);
            if (!y2.IsFinite()) {
                return Irrational.NaN;
            }
            if (!y2.imaginary.IsZero()) {
                return Irrational.NaN;
            }
            if (y2.Abs().approximate < 0.000000000001 && count >= 10) {
                return x2;
            }
            if (count > 50) {
                return x2;
            }
            if (y2.Sign() > Irrational.Zero) {
                x2 = compute_zero(function, negativeX, negativeY, x2, y2, negativeX, negativeY, x2, y2, count + 1, out y2);
            } else {
                x2 = compute_zero(function, positiveX, positiveY, x2, y2, x2, y2, positiveX, positiveY, count + 1, out y2);
            }
            if (y0.Abs() <= y2.Abs() && y0.Abs() <= y1.Abs()) {
                y2 = y0;
                return x0;
            }
            if (y1.Abs() <= y2.Abs() && y1.Abs() <= y0.Abs()) {
                y2 = y1;
                return x1;
            }
            return x2;
        }
        
        /// <summary>
        /// For the bound variable, the zero depends on it only through the initial guess; other IDs
        /// go to the base class.
        /// </summary>
        public override bool UsesVariable(string id) {
            if (_variable.ID == id) {
                return _initial.UsesVariable(id);
            }
            return base.UsesVariable(id);
        }

        /// <summary>
        /// Forwards clicks inside the right-hand side, converted into its local coordinates.
        /// </summary>
        public override bool MacroMouseClick(PointF pt) {
            if (RHS.Bounds.Contains(pt)) {
                if (ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parentheses are unwrapped through their first child recursively; for a MathVec only the
        /// child at index 4 receives the click.
        /// </summary>
        private bool ChildMacroMouseClick(MathBox box, PointF pt) {
            if (box is MathParen) {
                MathBox child0 = (box as MathParen)?.Child[0];
                if (child0?.Bounds.Contains(pt) == true) {
                    if (child0.Bounds.Contains(pt)) {
                        if (ChildMacroMouseClick(child0, child0.Transform.InvertTransformPoint(pt))) {
                            return true;
                        }
                    }
                }
            } else if (box is MathVec) {
                MathBox initial = (box as MathVec)?.Child[4];
                if (initial?.Bounds.Contains(pt) == true) {
                    if (initial.Bounds.Contains(pt)) {
                        if (initial.MacroMouseClick(initial.Transform.InvertTransformPoint(pt))) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Three argument shapes, first match wins; a NaN result is replaced by a MathWhere at a
        /// fallback point when one is available.
        /// </summary>
        public static new StackBox.StackAction Action = (StackBox s) => {
            // Shape 1: function Z, variable Y and a finite real guess X; the variable inside the
            // guess becomes a literal of its current value, as in the MathWhere action.
            if (s.EnsureParameters(x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(), y => y is MathVariable, z => !z.UsesFunctions(), true)) {
                MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathVariable variable = s.Pop(false).Equation.StripDisplay() as MathVariable;
                MathValue function = s.Pop(false).Equation.StripDisplay();
                initial = initial.CloneReplace(new List<MathValue>(new MathValue[] { variable }), new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathZero(function, variable, initial, StackBox.EquationDrawProps);
                // No root: compute_critical runs from the same guess, and a finite result is shown
                // as the function evaluated at that point.
                if (equation.Value.IsNaN()) {
                    Irrational critical = MathCritical.compute_critical(function.SingleVarFunction(variable.ID), initial.Value);
                    if (critical.IsFinite()) {
                        StackBox.Beep();
                        equation = new MathWhere(function.Clone(), variable.Clone() as MathVariable, MathResult.IrrationalToEquation(critical, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps);
                    }
                }
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 2: a single-binding where-expression, derivative or critical item on top is
            // peeked and exploded, so it stays on the stack and supplies the guess.
            if (s.EnsureParameters(x => (x as MathWhere)?.Multivariable == false || x is MathDerivative || x is MathCritical, true)) {
                MathBoxArray parts = s.Peek.Equation.Clone().Explode();
                // Fewer than three parts cannot supply a guess, e.g. Explode(true) on a MathWhere
                // whose function uses functions returns one part; the action beeps and pushes
                // nothing.
                if (parts.Count < 3) {
                    StackBox.Beep();
                    return;
                }
                MathValue function = parts[0] as MathValue;
                MathVariable variable = parts[1] as MathVariable;
                MathValue init = parts[2] as MathValue;
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathZero(function, variable, init, StackBox.EquationDrawProps);
                if (equation.Value.IsNaN()) {
                    Irrational critical = MathCritical.compute_critical(function.SingleVarFunction(variable.ID), init.Value);
                    if (critical.IsFinite()) {
                        StackBox.Beep();
                        equation = new MathWhere(function.Clone(), variable.Clone() as MathVariable, MathResult.IrrationalToEquation(critical, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps);
                    }
                }
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 3: X is a finite real guess for the function and variable exploded from Y,
            // which stays on the stack.
            if (s.EnsureParameters(x => x.Value.IsFinite() && !(x.Value is IrrationalComplex) && !x.UsesFunctions(), y => (y as MathWhere)?.Multivariable == false || y is MathZero || y is MathDerivative || y is MathCritical || y is MathIntegral || y is MathSummation || y is MathProduct)) {
                MathValue initial = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathBoxArray parts = s.Peek.Equation.Clone().Explode();
                // Without a variable part the popped guess is not used; the action beeps and
                // pushes LastX.
                if (parts.Count < 2) {
                    StackBox.Beep();
                    s.Push(s.LastX);
                    return;
                }
                MathValue function = parts[0] as MathValue;
                MathVariable variable = parts[1] as MathVariable;
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathZero(function, variable, initial, StackBox.EquationDrawProps);
                if (equation.Value.IsNaN()) {
                    // The fallback is the best candidate from the failed search, left in bestX by
                    // the most recent compute_zero call, rather than a critical point.
                    if (bestX?.IsNaN() == false && bestY?.IsNaN() == false) {
                        StackBox.Beep();
                        equation = new MathWhere(function.Clone(), variable.Clone() as MathVariable, MathResult.IrrationalToEquation(bestX, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps);
                    }
                }
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
            }
        };
    }
}
