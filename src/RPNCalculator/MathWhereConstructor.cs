/*
 * Builds "function | variable = value" boxes. The first constructor evaluates the function as a
 * multi-variable function of the variables' IDs at the initial values, matched in order, and
 * passes the result to the second. The second shows a single constraint directly, or stacks
 * several vertically by pairing variables and initial values by position with Zip, which stops at
 * the shorter array. MathWhereConstraint shows one "variable = value" and evaluates as its value
 * side.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator {
    public sealed partial class MathWhere : MathDouble {
        /// <summary>function | variable = initial, one constraint per variable (stacked vertically when several).</summary>
        public MathWhere(MathValue function, MathVariable[] variable, MathValue[] initial, DrawProps draw) : this(function, variable, initial, function.MultiVarFunction(variable.Select(v => v.ID).ToArray())(initial.Select(i => i.Value).ToArray()), draw) {
        }

        public MathWhere(MathValue function, MathVariable[] variable, MathValue[] initial, Irrational value, DrawProps draw) : base(function, variable.Length == 1 ? new MathWhereConstraint(variable[0], initial[0], draw) : (MathBox)new MathVerticalVec(variable.Zip(initial, (v, i) => new MathWhereConstraint(v, i, draw)).ToArray(), Irrational.Zero, draw), value, draw) {
            _function = function;
            _variable = variable;
            _initial = initial;
        }
    }

    /// <summary>One "variable = value" constraint of a MathWhere.</summary>
    public sealed class MathWhereConstraint : MathTriple {
        /// <summary>
        /// The constraint's value is the initial value's own.
        /// </summary>
        public MathWhereConstraint(MathVariable variable, MathValue initial, DrawProps draw) : base(variable, new MathStringAtom("=", draw), initial, initial.Value, draw) {
        }

        public override MathValue Clone(DrawProps draw) {
            return new MathWhereConstraint(LHS.Clone(draw) as MathVariable, RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) {
            // The variable side is only cloned; replacement reaches only the value side.
            return new MathWhereConstraint(LHS.Clone(draw) as MathVariable, RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId) {
            // Evaluates as the value side for any variables, so the "=" and the variable do not
            // affect the result.
            return RHS.MultiVarFunction(variableId);
        }

        public override int Priority {
            get { return PriorityNone; }
        }
    }
}
