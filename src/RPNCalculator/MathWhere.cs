/*
 * Evaluates an expression with one or more variables bound to given initial values, drawn as the
 * expression, a vertical divider, then the bindings. The single-binding constructor computes the
 * value by evaluating the function's single-variable form at the initial value; AddConstraint and
 * ReplaceConstraint return new instances with bindings appended or swapped, and Explode peels the
 * last binding back off as a function, variable, initial triple. Serialize and DeserializeBlock
 * use that same triple order, setting the variable in the shared variable store to the initial
 * value while the function is written or read and restoring it afterwards. The static Action
 * builds these objects from the RPN stack in five argument shapes, tried in order.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using IrrationalNumber;

namespace RPNCalculator {
    public sealed partial class MathWhere : MathDouble {
        /// <summary>
        /// The expression being evaluated; AddConstraint and ReplaceConstraint pass it on
        /// unchanged.
        /// </summary>
        private MathValue _function;
        /// <summary>
        /// Bound variables and their initial values, kept index-aligned: ReplaceConstraint pairs
        /// them with Zip and Explode drops the last entry of each together.
        /// </summary>
        private MathVariable[] _variable;
        private MathValue[] _initial;

        /// <summary>
        /// Deep-clones every part with the given draw properties and passes the current Value along
        /// to the array constructor.
        /// </summary>
        public override MathValue Clone(DrawProps draw) {
            MathVariable[] variable = _variable.Select(x => x.Clone(draw) as MathVariable).ToArray();
            MathValue[] initial = _initial.Select(x => x.Clone(draw)).ToArray();
            return new MathWhere(_function.Clone(draw), variable, initial, Value, draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {
            // When the function itself contains function nodes, no replacement is made and an
            // ordinary clone is returned.
            if (_function.UsesFunctions()) {
                return Clone(draw);
            }
            MathVariable[] variable = _variable.Select(x => x.Clone(draw) as MathVariable).ToArray();
            // Replacement reaches only the initial values; the function and bound variables are
            // cloned as they are, and unlike Clone the stored Value is not passed.
            MathValue[] initial = _initial.Select(x => x.CloneReplace(oldValues, newValue, draw)).ToArray();
            return new MathWhere(_function.Clone(draw), variable, initial, draw);
        }

        /// <summary>
        /// The delegate ignores its input and yields NaN or the fixed Value, checked in order: NaN
        /// if an initial value depends on a queried variable, Value if a queried variable is one of
        /// the bound ones, NaN if the function otherwise depends on one, else Value.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
            return delegate(Irrational[] input) {
                foreach (MathValue i in _initial) {
                    if (i.UsesVariable(variableId)) {
                        return Irrational.NaN;
                    }
                }
                foreach (MathVariable v in _variable) {
                    if (v.UsesVariable(variableId)) {
                        return Value;
                    }
                }
                if (_function.UsesVariable(variableId)) {
                    return Irrational.NaN;
                }
                return Value;
            };
        }

        /// <summary>
        /// Stack actions whose predicates require !UsesFunctions() therefore reject a
        /// where-expression as that argument.
        /// </summary>
        public override bool UsesFunctions() {
            return true;
        }

        public override int Priority {
            get { return PriorityNone; }
        }

        /// <summary>
        /// True when more than one binding is held; several stack actions accept only
        /// single-binding where-expressions.
        /// </summary>
        public bool Multivariable {
            get { return _variable.Count() > 1; }
        }

        /// <summary>
        /// Value is the function evaluated with the variable set to initial's value, e.g. function
        /// x², variable x and initial 3 give 9; the right-hand side is a MathWhereConstraint built
        /// from the same variable and initial.
        /// </summary>
        public MathWhere(MathValue function, MathVariable variable, MathValue initial, DrawProps draw) : base(function, new MathWhereConstraint(variable, initial, draw), function.SingleVarFunction(variable.ID)(initial.Value), draw) {
            _function = function;
            _variable = new MathVariable[] { variable };
            _initial = new MathValue[] { initial };
        }
        
        /// <summary>
        /// Skipped unless Dirty; lays the function (_lhs) and constraints (_rhs) out in one row
        /// whose shared centroid line sits at the larger of the two top heights, so both parts line
        /// up.
        /// </summary>
        public override void PrePaint(BoxGraphics g) {
            if (!Dirty) return;
            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            float maxHeightTop = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
            float maxHeightBottom = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            float height = maxHeightTop + maxHeightBottom;

            // Four paddings leave the gap for the divider: lhs width 30, rhs width 20 and padding
            // 2 give width 58.
            float width = _lhs.Width + _rhs.Width + LocalPadding * 4.0f;

            LocalUpperLeft = new PointF(0.0f, 0.0f);
            LocalLowerRight = new PointF(width, height);
            Dirty = false;
            // The function is pinned to the left edge and the constraints to the right edge, each
            // with its centroid at height maxHeightTop.
            _lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, maxHeightTop));
            _rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, maxHeightTop));
        }

        public override void Paint(BoxGraphics g) {
            PushMatrix(g);
            LocalPaintHighlight(g);
            LocalPaintChildren(g);
            // Two paddings past the function is the middle of the four-padding gap; with the
            // numbers above the divider lands at x = 34.
            float divide = _lhs.Right + LocalPadding * 2.0f;
            g.DrawLine(_draw.ForePen, divide, LocalTop, divide, LocalBottom);
            PopMatrix(g);
        }
                        
        public override MathBoxArray Explode() {
            return Explode(true);
        }

        /// <summary>
        /// With protectFunctions set and a function containing function nodes, yields only a clone
        /// of the function under Parent, so such an expression is not split apart.
        /// </summary>
        public MathBoxArray Explode(bool protectFunctions) {
            if (protectFunctions && _function.UsesFunctions()) {
                return new MathBoxArray(Parent) { _function.Clone() };
            }
            // Otherwise yields three parts: the function (or, with several bindings, a
            // where-expression holding all but the last binding), the last bound variable, and its
            // initial value, so repeated explodes peel one binding at a time.
            MathBoxArray parts = new MathBoxArray(this);
            if (_variable.Count() == 1 && _initial.Count() == 1) {
                parts.Add((_function.InternalExplode() as MathValue).Clone());
                parts.Add((_variable[0].InternalExplode() as MathValue).Clone());
                parts.Add(_initial[0].InternalExplode());
            } else {
                MathValue function = (_function.InternalExplode() as MathValue).Clone();
                MathVariable[] variable = _variable.Take(_variable.Count() - 1).Select(v => v.Clone() as MathVariable).ToArray();
                MathValue[] initial = _initial.Take(_initial.Count() - 1).Select(i => i.Clone()).ToArray();
                parts.Add(new MathWhere(function, variable, initial, StackBox.EquationDrawProps));
                parts.Add((_variable.Last().InternalExplode() as MathValue).Clone());
                parts.Add((_initial.Last().InternalExplode() as MathValue).Clone());
            }
            return parts;
        }

        /// <summary>
        /// Returns this unchanged when the constraint side already mentions the variable; otherwise
        /// a new where-expression with the binding appended, leaving this instance as it was.
        /// </summary>
        public MathWhere AddConstraint(MathVariable variable, MathValue initial) {
            if (RHS.UsesVariable(variable.ID)) {
                return this;
            }
            MathValue function = _function;
            MathVariable[] newVariables = _variable.Concat(new MathVariable[] { variable }).ToArray();
            MathValue[] newInitials = _initial.Concat(new MathValue[] { initial }).ToArray();
            return new MathWhere(function, newVariables, newInitials, StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Swaps the initial value of the binding with the same ID, or falls back to AddConstraint
        /// when there is none; e.g. bindings x=1, y=2 with y replaced by 5 give x=1, y=5.
        /// </summary>
        public MathWhere ReplaceConstraint(MathVariable variable, MathValue initial) {
            if (!RHS.UsesVariable(variable.ID)) {
                return AddConstraint(variable, initial);
            }

            MathValue newFunction = _function;
            MathValue[] newInitials = _variable.Zip(_initial, (v, i) => v.ID == variable.ID ? initial : i).ToArray();
            return new MathWhere(newFunction, _variable, newInitials, StackBox.EquationDrawProps);
        }

        /// <summary>
        /// Bound variables count as unused because the binding supplies their value; any other ID
        /// is checked by the base class.
        /// </summary>
        public override bool UsesVariable(string id) {
            if (_variable.Any(x => x.ID == id)) {
                return false;
            }
            return base.UsesVariable(id);
        }

        /// <summary>
        /// Only clicks on the constraint side are forwarded, with the point converted into
        /// RHS-local coordinates before descending.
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
        /// Writes function, variable and initial as three child elements, the order
        /// DeserializeBlock reads back; Explode(false) splits even a function containing function
        /// nodes, and with several bindings the first part is a nested where-expression that
        /// serializes itself the same way.
        /// </summary>
        public override void Serialize(XmlWriter x) {
            x.WriteStartElement(GetType().FullName);

            MathBoxArray parts = Explode(false);
            // Null-conditional access leaves variableId or initValue null when a part has another
            // type.
            string variableId = (parts[1] as MathVariable)?.ID;
            Irrational initValue = (parts[2] as MathValue)?.Value;

            // The three children are written only when the variable ID is defined, with the
            // variable holding the initial value while they are written.
            if (MathVariable.IsVariableDefined(variableId)) {
                Irrational oldValue = MathVariable.GetValue(variableId);
                MathVariable.UpdateVariable(variableId, initValue);
                (parts[0] as MathValue)?.Serialize(x);
                (parts[1] as MathValue)?.Serialize(x);
                (parts[2] as MathValue)?.Serialize(x);
                MathVariable.UpdateVariable(variableId, oldValue);
            }

            x.WriteEndElement();
        }
        
        /// <summary>
        /// Five argument shapes, first match wins; each builds or updates a where-expression and
        /// pushes it with its evaluated result.
        /// </summary>
        public static new StackBox.StackAction Action = (StackBox s) => {
            // Shape 1: X without functions, Y a variable, Z an existing where-expression; X
            // becomes Y's initial value, replacing a matching binding or adding a new one.
            if (s.EnsureParameters(x => !x.UsesFunctions(), y => y is MathVariable, z => z is MathWhere, true)) {
                MathValue right = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathVariable variable = s.Pop(false).Equation.StripDisplay() as MathVariable;
                MathValue equation = (s.Pop(false).Equation.StripDisplay() as MathWhere).ReplaceConstraint(variable, right);
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 2: builds a new where-expression from function Z, variable Y and initial X.
            if (s.EnsureParameters(x => !x.UsesFunctions(), y => y is MathVariable, z => !z.UsesFunctions(), true)) {
                MathValue init = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathVariable variable = s.Pop(false).Equation.StripDisplay() as MathVariable;
                MathValue function = s.Pop(false).Equation.StripDisplay();
                // Occurrences of the variable inside the initial value become a parenthesized
                // literal of its current value, so with x holding 4 an initial x + 1 becomes (4) +
                // 1.
                init = init.CloneReplace(new List<MathValue>(new MathValue[] { variable }), new MathParen(MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
                // A function at or below PriorityNone is wrapped in parentheses; a nested
                // where-expression, whose Priority is PriorityNone, is one such case.
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathWhere(function, variable, init, StackBox.EquationDrawProps);
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 3: a derivative on top is exploded into function, variable and point; it is
            // peeked, not popped, so it stays and the where-expression is pushed above it.
            if (s.EnsureParameters(x => x is MathDerivative, true)) {
                MathBoxArray parts = s.Peek.Equation.Clone().Explode();
                MathValue function = parts[0] as MathValue;
                MathVariable variable = parts[1] as MathVariable;
                MathValue init = parts[2] as MathValue;
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathWhere(function, variable, init, StackBox.EquationDrawProps);
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 4: for a zero or critical item the initial value is that item's computed
            // result, so the function is evaluated at the point that was found.
            if (s.EnsureParameters(x => x is MathZero || x is MathCritical, true)) {
                MathBoxArray parts = s.Peek.Equation.Clone().Explode();
                MathValue function = parts[0] as MathValue;
                MathVariable variable = parts[1] as MathVariable;
                MathValue init = MathResult.IrrationalToEquation(s.Peek.Results.Value, StackBox.EquationDrawProps, false);
                if (function.Priority <= PriorityNone) {
                    function = new MathParen(function, StackBox.EquationDrawProps);
                }
                MathValue equation = new MathWhere(function, variable, init, StackBox.EquationDrawProps);
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
            // Shape 5: X is a new initial value for the function and variable taken from Y, which
            // may be a single-binding where-expression or one of the listed operators; Y is peeked
            // and stays on the stack.
            if (s.EnsureParameters(x => !x.UsesFunctions(), y => (y as MathWhere)?.Multivariable == false || y is MathZero || y is MathDerivative || y is MathCritical || y is MathIntegral || y is MathSummation || y is MathProduct)) {
                MathValue init = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathBoxArray parts = s.Peek.Equation.Clone().Explode();
                // With fewer than two parts there is no variable to bind, so the action beeps and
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
                MathValue equation = new MathWhere(function, variable, init, StackBox.EquationDrawProps);
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(equation, result));
                return;
            }
        };

        /// <summary>
        /// Reads Serialize's three children: the initial value (node 2) first for its result, then
        /// the variable, then the function while the variable holds that result; VariableWhere is
        /// called on the new top item and the old value is restored.
        /// </summary>
        public static void DeserializeBlock(StackBox s, XmlNode x) {
            MathValue.Deserialize(x.ChildNodes[2], s);
            StackItem stackItem = s.Pop();
            string variableId = x.ChildNodes[1]?.Attributes["ID"]?.Value;
            // The variable node is deserialized only when its ID is undefined, and the check is
            // repeated below because that step can change the answer.
            if (!MathVariable.IsVariableDefined(variableId)) {
                MathValue.Deserialize(x.ChildNodes[1], s);
                s.Pop();
            }
            if (MathVariable.IsVariableDefined(variableId)) {
                Irrational oldValue = MathVariable.GetValue(variableId);
                MathVariable.UpdateVariable(variableId, stackItem.Results.Value);
                MathValue.Deserialize(x.ChildNodes[0], s);
                s.Peek.VariableWhere(variableId, s);
                MathVariable.UpdateVariable(variableId, oldValue);
            }
        }

        /// <summary>
        /// Descends only through MathTriple right-hand sides and MathVerticalVec children,
        /// converting the point into each child's local coordinates at every step.
        /// </summary>
        private bool ChildMacroMouseClick(MathBox box, PointF pt) {
            if (box is MathTriple) {
                MathBox rhs = (box as MathTriple)?.RHS;
                if (rhs?.Bounds.Contains(pt) == true) {
                    if (rhs.Bounds.Contains(pt)) {
                        if (rhs.MacroMouseClick(rhs.Transform.InvertTransformPoint(pt))) {
                            return true;
                        }
                    }
                }
            } else if (box is MathVerticalVec) {
                foreach (Box child in box.Child) {
                    if (child is MathBox && child.Bounds.Contains(pt)) {
                        if (ChildMacroMouseClick(child as MathBox, child.Transform.InvertTransformPoint(pt))) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
