/*
 * Collects a shared list of (x, y) pairs and turns it into calculator variables. Stack actions
 * fill the list, either from a run of stack items or pair by pair from the two top entries. Other
 * actions compute one statistic on demand, store it in a named variable through StatFunc and push
 * that variable, optionally multiplied by the top entry. The actions that load, add or remove
 * pairs also delete the stored statistic variables through ClearVar, so a cached value lasts only
 * until the data changes. One of the four fit actions (linear, logarithmic, power, exponential)
 * must run before the regression macro and where-actions do anything: it stores a, b, r and r² in
 * static fields and variables, records the model in _statRegMode and points the four dispatch
 * delegates at that model's builders. Serialize and Deserialize save the pairs and the model and
 * refit on load.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using IrrationalNumber;
using System.Xml;
using System.Globalization;

namespace RPNCalculator
{
    /// <summary>
    /// Every member shown is static, so the pair list, the fitted coefficients and the chosen model
    /// are shared by all callers, whichever StackBox is passed in.
    /// </summary>
    public sealed class MathStatistics
    {
        /// <summary>
        /// Transform applied to each x or y before fitting. It is the identity for plain data and
        /// Math.Log for the logarithmic, power and exponential models. R2 also receives the whole
        /// fitted model through this type.
        /// </summary>
        delegate double DoubleFunc(double value);

        /// <summary>
        /// Data set of (x, y) pairs, with Key as x and Value as y. Duplicates are kept, order is
        /// insertion order, and the Stat actions recompute from this list each time they are
        /// invoked.
        /// </summary>
        private static List<KeyValuePair<double, double>> _values = new List<KeyValuePair<double, double>>();

        /// <summary>
        /// True while at least one pair is stored. ClearStatistics, and a RemoveXY or RemoveYX that
        /// empties the list, make it false again.
        /// </summary>
        public static bool HasData { get { return _values.Count > 0; } }

        /// <summary>
        /// Replaces the data set with the results of a run of stack items. Each item supplies its
        /// result's real part as x and its imaginary part as y, so a plain real entry gives y = 0
        /// and a complex entry 3+4i gives the pair (3, 4).
        /// </summary>
        public static StackBox.StackAction CalculateStatistics = s =>
        {
            if (s.EnsureParameters(1)) // paramater is only the action
            {
                var selected = StackItem.GetSelected(); // The selected stack item
                var allItems = s.Child as BoxStackArray; // all stack items

                // The set is rebuilt from scratch, so no pairs from earlier Append calls survive.
                _values.Clear();

                // things have changed, get rid of the previous values
                ClearVar(s, "n", null, null, null); // clear the count n
                ClearVar(s, "Σx", null, null, null); // clear the sum Σx
                ClearVar(s, "Σy", null, null, null); // clear the sum Σy
                ClearVar(s, "Σxy", null, null, null); // clear the sum Σxy
                // Each call removes one cached variable by its composed name; label "Σx" with
                // superscript "2" becomes "__Σx2__". These parts must match the ones the matching
                // Stat action passes to StatFunc, or the stale value survives.
                ClearVar(s, "Σx", "2", null, null); // clear the sum Σx²
                ClearVar(s, "Σy", "2", null, null); // clear the sum Σy²
                ClearVar(s, "x̅", null, null, null); // clear the mean x̅
                ClearVar(s, "y̅", null, null, null); // clear the mean y̅
                ClearVar(s, "σx", null, null, null); // clear the standard deviation σx
                ClearVar(s, "σy", null, null, null); // clear the standard deviation σy
                ClearVar(s, "sx", null, null, null); // clear the sample deviation sx
                ClearVar(s, "sy", null, null, null); // clear the sample deviation sy
                ClearVar(s, "x̅", null, "w", null); // clear the weighted mean x̅w
                ClearVar(s, "σx", null, "w", null); // clear the weighted standard deviation σxw
                ClearVar(s, "sx", null, "w", null); // clear the weighted sample deviation sxw
                ClearVar(s, "x̃", null, null, null); // clear the median x̃
                ClearVar(s, "ỹ", null, null, null); // clear the median ỹ
                // Subscript "min" gives "__xmin__", which stays separate from the plain "__x__"
                // regression placeholder cleared further down.
                ClearVar(s, "x", null, "min", null); // clear the minimum xmin
                ClearVar(s, "x", null, "max", null); // clear the maximum xmax
                ClearVar(s, "y", null, "min", null); // clear the minimum ymin
                ClearVar(s, "y", null, "max", null); // clear the maximum ymax
                ClearVar(s, "a", null, null, null); // clear the regression coefficient a
                ClearVar(s, "b", null, null, null); // clear the regression coefficient b
                ClearVar(s, "r", null, null, null); // clear the correlation r
                ClearVar(s, "r", "2", null, null); // clear the coefficient of determination r²
                // Together with a, b, r and r² above, this removes the variables that
                // UpdateRegVariables defines, so they stay gone until a fit action runs again. The
                // static coefficient fields are not reset here.
                ClearVar(s, "x", null, null, null); // clear the regression variable x
                ClearVar(s, "y", null, null, null); // clear the regression variable y

                // take values from the bottom of the stack up to and including the selected item
                for (int i = allItems.Count - 1; i >= 0; i--)
                {
                    // Entries that aren't a StackItem add nothing and leave item null. When
                    // selected is also null, ReferenceEquals(null, null) is true, so the loop ends
                    // at that entry.
                    var item = allItems[i] as StackItem;

                    if (item != null)
                        _values.Add(new KeyValuePair<double, double>(item.Results.Value.real.approximate,
                                                                     item.Results.Value.imaginary.approximate));

                    // The check comes after the add, so the selected item itself is included. When
                    // selected is null and every entry is a StackItem, the whole stack is read.
                    if (ReferenceEquals(selected, item))
                        break;
                }

                // The selection only marks where the range ends, so it is cleared once the pairs
                // are read, and then listeners are told that data is available.
                StackItem.Deselect(true); //unselect selected stack item
                s.RaiseStatsAvailable();
            }
        };

        /// <summary>
        /// Adds one pair, with x taken from PeekX and y from PeekY as the approximate doubles of
        /// their equations. Nothing here pops the two entries.
        /// </summary>
        public static StackBox.StackAction AppendXY = s =>
        {
            // The predicate makes EnsureParameters refuse IrrationalComplex values, because only
            // one double per entry is kept. The variables are cleared and the pair added only when
            // it passes.
            if (s.EnsureParameters(2, x => !(x.Value is IrrationalNumber.IrrationalComplex)))
            {
                // things have changed, get rid of the previous values
                ClearVar(s, "n", null, null, null); // clear the count n
                ClearVar(s, "Σx", null, null, null); // clear the sum Σx
                ClearVar(s, "Σy", null, null, null); // clear the sum Σy
                ClearVar(s, "Σxy", null, null, null); // clear the sum Σxy
                ClearVar(s, "Σx", "2", null, null); // clear the sum Σx²
                ClearVar(s, "Σy", "2", null, null); // clear the sum Σy²
                ClearVar(s, "x̅", null, null, null); // clear the mean x̅
                ClearVar(s, "y̅", null, null, null); // clear the mean y̅
                ClearVar(s, "σx", null, null, null); // clear the standard deviation σx
                ClearVar(s, "σy", null, null, null); // clear the standard deviation σy
                ClearVar(s, "sx", null, null, null); // clear the sample deviation sx
                ClearVar(s, "sy", null, null, null); // clear the sample deviation sy
                ClearVar(s, "x̅", null, "w", null); // clear the weighted mean x̅w
                ClearVar(s, "σx", null, "w", null); // clear the weighted standard deviation σxw
                ClearVar(s, "sx", null, "w", null); // clear the weighted sample deviation sxw
                ClearVar(s, "x̃", null, null, null); // clear the median x̃
                ClearVar(s, "ỹ", null, null, null); // clear the median ỹ
                ClearVar(s, "x", null, "min", null); // clear the minimum xmin
                ClearVar(s, "x", null, "max", null); // clear the maximum xmax
                ClearVar(s, "y", null, "min", null); // clear the minimum ymin
                ClearVar(s, "y", null, "max", null); // clear the maximum ymax
                ClearVar(s, "a", null, null, null); // clear the regression coefficient a
                ClearVar(s, "b", null, null, null); // clear the regression coefficient b
                ClearVar(s, "r", null, null, null); // clear the correlation r
                ClearVar(s, "r", "2", null, null); // clear the coefficient of determination r²
                ClearVar(s, "x", null, null, null); // clear the regression variable x
                ClearVar(s, "y", null, null, null); // clear the regression variable y

                // Unlike CalculateStatistics, this appends without clearing the list. A repeated
                // pair is added again and counts twice in every statistic.
                _values.Add(new KeyValuePair<double, double>(s.PeekX.Equation.Value.approximate,
                                                             s.PeekY.Equation.Value.approximate));
                StackItem.Deselect(true);
                s.RaiseStatsAvailable();
            }
        };

        /// <summary>
        /// Same as AppendXY with the roles swapped: PeekY supplies x and PeekX supplies y. With
        /// PeekX = 5 and PeekY = 2, the stored pair is (2, 5).
        /// </summary>
        public static StackBox.StackAction AppendYX = s =>
        {
            if (s.EnsureParameters(2, x => !(x.Value is IrrationalNumber.IrrationalComplex)))
            {
                // things have changed, get rid of the previous values
                ClearVar(s, "n", null, null, null); // clear the count n
                ClearVar(s, "Σx", null, null, null); // clear the sum Σx
                ClearVar(s, "Σy", null, null, null); // clear the sum Σy
                ClearVar(s, "Σxy", null, null, null); // clear the sum Σxy
                ClearVar(s, "Σx", "2", null, null); // clear the sum Σx²
                ClearVar(s, "Σy", "2", null, null); // clear the sum Σy²
                ClearVar(s, "x̅", null, null, null); // clear the mean x̅
                ClearVar(s, "y̅", null, null, null); // clear the mean y̅
                ClearVar(s, "σx", null, null, null); // clear the standard deviation σx
                ClearVar(s, "σy", null, null, null); // clear the standard deviation σy
                ClearVar(s, "sx", null, null, null); // clear the sample deviation sx
                ClearVar(s, "sy", null, null, null); // clear the sample deviation sy
                ClearVar(s, "x̅", null, "w", null); // clear the weighted mean x̅w
                ClearVar(s, "σx", null, "w", null); // clear the weighted standard deviation σxw
                ClearVar(s, "sx", null, "w", null); // clear the weighted sample deviation sxw
                ClearVar(s, "x̃", null, null, null); // clear the median x̃
                ClearVar(s, "ỹ", null, null, null); // clear the median ỹ
                ClearVar(s, "x", null, "min", null); // clear the minimum xmin
                ClearVar(s, "x", null, "max", null); // clear the maximum xmax
                ClearVar(s, "y", null, "min", null); // clear the minimum ymin
                ClearVar(s, "y", null, "max", null); // clear the maximum ymax
                ClearVar(s, "a", null, null, null); // clear the regression coefficient a
                ClearVar(s, "b", null, null, null); // clear the regression coefficient b
                ClearVar(s, "r", null, null, null); // clear the correlation r
                ClearVar(s, "r", "2", null, null); // clear the coefficient of determination r²
                ClearVar(s, "x", null, null, null); // clear the regression variable x
                ClearVar(s, "y", null, null, null); // clear the regression variable y

                _values.Add(new KeyValuePair<double, double>(s.PeekY.Equation.Value.approximate,
                                                             s.PeekX.Equation.Value.approximate));
                StackItem.Deselect(true);
                s.RaiseStatsAvailable();
            }
        };

        /// <summary>
        /// Removes one pair equal to (PeekX, PeekY). KeyValuePair equality compares both doubles
        /// exactly, so the entry must match a stored value precisely. List.Remove drops only the
        /// first of any duplicate pairs.
        /// </summary>
        public static StackBox.StackAction RemoveXY = s =>
        {
            if (s.EnsureParameters(2, x => !(x.Value is IrrationalNumber.IrrationalComplex)))
            {
                KeyValuePair<double, double> itemToRemove = new KeyValuePair<double, double>(s.PeekX.Equation.Value.approximate,
                                                                                             s.PeekY.Equation.Value.approximate);

                // When no pair matches, the data and the cached variables stay as they were, and
                // the beep is the only effect.
                if (_values.Contains(itemToRemove))
                {
                    _values.Remove(itemToRemove);

                    // things have changed, get rid of the previous values
                    ClearVar(s, "n", null, null, null); // clear the count n
                    ClearVar(s, "Σx", null, null, null); // clear the sum Σx
                    ClearVar(s, "Σy", null, null, null); // clear the sum Σy
                    ClearVar(s, "Σxy", null, null, null); // clear the sum Σxy
                    ClearVar(s, "Σx", "2", null, null); // clear the sum Σx²
                    ClearVar(s, "Σy", "2", null, null); // clear the sum Σy²
                    ClearVar(s, "x̅", null, null, null); // clear the mean x̅
                    ClearVar(s, "y̅", null, null, null); // clear the mean y̅
                    ClearVar(s, "σx", null, null, null); // clear the standard deviation σx
                    ClearVar(s, "σy", null, null, null); // clear the standard deviation σy
                    ClearVar(s, "sx", null, null, null); // clear the sample deviation sx
                    ClearVar(s, "sy", null, null, null); // clear the sample deviation sy
                    ClearVar(s, "x̅", null, "w", null); // clear the weighted mean x̅w
                    ClearVar(s, "σx", null, "w", null); // clear the weighted standard deviation σxw
                    ClearVar(s, "sx", null, "w", null); // clear the weighted sample deviation sxw
                    ClearVar(s, "x̃", null, null, null); // clear the median x̃
                    ClearVar(s, "ỹ", null, null, null); // clear the median ỹ
                    ClearVar(s, "x", null, "min", null); // clear the minimum xmin
                    ClearVar(s, "x", null, "max", null); // clear the maximum xmax
                    ClearVar(s, "y", null, "min", null); // clear the minimum ymin
                    ClearVar(s, "y", null, "max", null); // clear the maximum ymax
                    ClearVar(s, "a", null, null, null); // clear the regression coefficient a
                    ClearVar(s, "b", null, null, null); // clear the regression coefficient b
                    ClearVar(s, "r", null, null, null); // clear the correlation r
                    ClearVar(s, "r", "2", null, null); // clear the coefficient of determination r²
                    ClearVar(s, "x", null, null, null); // clear the regression variable x
                    ClearVar(s, "y", null, null, null); // clear the regression variable y

                    // Emptying the list also zeroes the coefficient fields and raises
                    // StatsUnavailable through ClearStatistics. While pairs remain, no event is
                    // raised here.
                    if (_values.Count == 0)
                        ClearStatistics(s); // and everything else
                }
                else
                {
                    StackBox.Beep();
                }
            }
        };

        /// <summary>
        /// Mirror of RemoveXY with PeekY taken as x and PeekX as y. It removes what AppendYX added
        /// from the same two entries.
        /// </summary>
        public static StackBox.StackAction RemoveYX = s =>
        {
            if (s.EnsureParameters(2, x => !(x.Value is IrrationalNumber.IrrationalComplex)))
            {
                KeyValuePair<double, double> itemToRemove = new KeyValuePair<double, double>(s.PeekY.Equation.Value.approximate,
                                                                                             s.PeekX.Equation.Value.approximate);

                if (_values.Contains(itemToRemove))
                {
                    _values.Remove(itemToRemove);

                    // things have changed, get rid of the previous values
                    ClearVar(s, "n", null, null, null); // clear the count n
                    ClearVar(s, "Σx", null, null, null); // clear the sum Σx
                    ClearVar(s, "Σy", null, null, null); // clear the sum Σy
                    ClearVar(s, "Σxy", null, null, null); // clear the sum Σxy
                    ClearVar(s, "Σx", "2", null, null); // clear the sum Σx²
                    ClearVar(s, "Σy", "2", null, null); // clear the sum Σy²
                    ClearVar(s, "x̅", null, null, null); // clear the mean x̅
                    ClearVar(s, "y̅", null, null, null); // clear the mean y̅
                    ClearVar(s, "σx", null, null, null); // clear the standard deviation σx
                    ClearVar(s, "σy", null, null, null); // clear the standard deviation σy
                    ClearVar(s, "sx", null, null, null); // clear the sample deviation sx
                    ClearVar(s, "sy", null, null, null); // clear the sample deviation sy
                    ClearVar(s, "x̅", null, "w", null); // clear the weighted mean x̅w
                    ClearVar(s, "σx", null, "w", null); // clear the weighted standard deviation σxw
                    ClearVar(s, "sx", null, "w", null); // clear the weighted sample deviation sxw
                    ClearVar(s, "x̃", null, null, null); // clear the median x̃
                    ClearVar(s, "ỹ", null, null, null); // clear the median ỹ
                    ClearVar(s, "x", null, "min", null); // clear the minimum xmin
                    ClearVar(s, "x", null, "max", null); // clear the maximum xmax
                    ClearVar(s, "y", null, "min", null); // clear the minimum ymin
                    ClearVar(s, "y", null, "max", null); // clear the maximum ymax
                    ClearVar(s, "a", null, null, null); // clear the regression coefficient a
                    ClearVar(s, "b", null, null, null); // clear the regression coefficient b
                    ClearVar(s, "r", null, null, null); // clear the correlation r
                    ClearVar(s, "r", "2", null, null); // clear the coefficient of determination r²
                    ClearVar(s, "x", null, null, null); // clear the regression variable x
                    ClearVar(s, "y", null, null, null); // clear the regression variable y

                    if (_values.Count == 0)
                        ClearStatistics(s); // and everything else
                }
                else
                {
                    StackBox.Beep();
                }
            }
        };

        /// <summary>
        /// Removes the cached variable for one statistic if it exists. Null parts concatenate as
        /// empty strings, so ("x̅", null, "w", null) gives "__x̅w__" and ("n", null, null, null)
        /// gives "__n__".
        /// </summary>
        static void ClearVar(StackBox s, string label, string superscript, string subscript, string parameter)
        {
            var variableName = "__" + label + superscript + subscript + parameter + "__";

            if (MathVariable.IsVariableDefined(variableName))
                s.VariableWhere(variableName); // remove the variable
        }

        /// <summary>
        /// Integer overload: the value is stored as an exact IrrationalInteger.
        /// </summary>
        static void StatFunc(StackBox s, string label, string superscript, string subscript, string parameter, long constant)
        {
            StatFunc(s, label, superscript, subscript, parameter, IrrationalInteger.Create(constant));
        }

        /// <summary>
        /// Double overload: the value is wrapped by IrrationalApproximate.Create. The NaN results
        /// produced for empty data go through this path as well.
        /// </summary>
        static void StatFunc(StackBox s, string label, string superscript, string subscript, string parameter, double constant)
        {
            StatFunc(s, label, superscript, subscript, parameter, IrrationalApproximate.Create(constant));
        }

        /// <summary>
        /// Stores a statistic in its variable, then pushes that variable. The variable is written
        /// before the stack is touched, so it keeps the new value even when the later
        /// EnsureParameters check fails and nothing is pushed.
        /// </summary>
        static void StatFunc(StackBox s, string label, string superscript, string subscript, string parameter, Irrational constant)
        {
            // The current top is kept in LastX before anything is popped or pushed.
            s.LastX = s.Peek;
            var name = "__" + label + superscript + subscript + parameter + "__";

            // An existing variable is rewritten only when its value differs. VariableWhere is
            // called on the name first, as ClearVar does, and then UpdateVariable stores the new
            // value.
            if (MathVariable.IsVariableDefined(name))
            {
                if (MathVariable.GetValue(name) != constant)
                {
                    s.VariableWhere(name);
                    MathVariable.UpdateVariable(name, constant);
                }
            }
            else
            {
                // First use defines the variable with its display parts and the composed internal
                // name, so later calls find it through IsVariableDefined.
                MathVariable.DefineVariable(label, superscript, subscript, parameter, name, constant);
            }

            MathValue variable = new MathVariable(name, StackBox.EquationDrawProps);

            // Text in the console turns the push into a multiplication by the top entry. With 3 on
            // top, the pushed equation is 3·x̅ and its result is three times the mean.
            if (s.Console.Text.Length > 0)
            {
                if (!s.EnsureParameters(1))
                    return;

                // The popped top entry has its display wrapper stripped before it becomes the left
                // factor.
                var left = s.Pop(false).Equation.StripDisplay();

                // Operands that bind more loosely than multiplication are put in parentheses, so a
                // top entry 1 + 2 yields (1 + 2)·n rather than 1 + 2·n.
                if (left.Priority < MathValue.PriorityMultiplyDivide)
                    left = new MathParen(left, StackBox.EquationDrawProps);

                variable = new MathMultiply(left, variable, StackBox.EquationDrawProps);
                // The result value comes from the product, whose right factor is the variable just
                // updated.
                MathValue results = new MathResult(variable.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(variable, results));
            }
            else
            {
                // With an empty console, the bare variable is pushed with its own value as the
                // result.
                MathValue results = new MathResult(variable.Value, StackBox.ResultsDrawProps);
                s.Push(new StackItem(variable, results));
            }
        }

        static double square(double x) { return x * x; }

        /// <summary>
        /// Fits y = a + b·f(x), with y used unchanged.
        /// </summary>
        static void Regression(DoubleFunc func, out double a, out double b)
        {
            Regression(func, y => y, out a, out b);
        }

        /// <summary>
        /// Ordinary least squares on transformed data x' = xFunc(x), y' = yFunc(y): b =
        /// Σ(x'−x̄')(y'−ȳ') / Σ(x'−x̄')² and a = ȳ' − b·x̄'. For (1,1), (2,3), (3,2) with identity
        /// transforms, x̄' = 2 and ȳ' = 2. The numerator is 1 and the denominator 2, so b = 0.5 and
        /// a = 1.
        /// </summary>
        static void Regression(DoubleFunc xFunc, DoubleFunc yFunc, out double a, out double b)
        {
            var sumX = _values.Sum(v => xFunc(v.Key));
            // Average throws on an empty sequence, hence the NaN guard; with no pairs, both
            // coefficients come out NaN. With exactly one pair the denominator is 0, and b is NaN.
            var meanX = _values.Count > 0 ? _values.Average(v => xFunc(v.Key)) : double.NaN;
            var sumY = _values.Sum(v => yFunc(v.Value));
            var meanY = _values.Count > 0 ? _values.Average(v => yFunc(v.Value)) : double.NaN;
            var sumSqX = _values.Sum(v => square(xFunc(v.Key) - meanX));
            var sumXY = _values.Sum(v => (xFunc(v.Key) - meanX) * (yFunc(v.Value) - meanY));

            // b is computed first because a is derived from it.
            b = sumXY / sumSqX;
            a = meanY - (b * meanX);
        }

        /// <summary>
        /// Copies the fitted fields into the variables a, b, r and r² (internal names "__a__",
        /// "__b__", "__r__", "__r2__") so expressions can use them. Each existing variable is
        /// rewritten only when its stored approximation differs from the field.
        /// </summary>
        static void UpdateRegVariables(StackBox s)
        {
            // note. keep these lables in sync with MathExpression
            if (MathVariable.IsVariableDefined("__a__"))
            {
                if (MathVariable.GetValue("__a__").real.approximate != _statLinRegA)
                {
                    s.VariableWhere("__a__");
                    MathVariable.UpdateVariable("__a__", IrrationalApproximate.Create(_statLinRegA));
                }
            }
            else
            {
                MathVariable.DefineVariable("a", null, null, null, "__a__", IrrationalApproximate.Create(_statLinRegA));
            }

            if (MathVariable.IsVariableDefined("__b__"))
            {
                if (MathVariable.GetValue("__b__").real.approximate != _statLinRegB)
                {
                    s.VariableWhere("__b__");
                    MathVariable.UpdateVariable("__b__", IrrationalApproximate.Create(_statLinRegB));
                }
            }
            else
            {
                MathVariable.DefineVariable("b", null, null, null, "__b__", IrrationalApproximate.Create(_statLinRegB));
            }

            if (MathVariable.IsVariableDefined("__r__"))
            {
                if (MathVariable.GetValue("__r__").real.approximate != _statLinRegR)
                {
                    s.VariableWhere("__r__");
                    MathVariable.UpdateVariable("__r__", IrrationalApproximate.Create(_statLinRegR));
                }
            }
            else
            {
                MathVariable.DefineVariable("r", null, null, null, "__r__", IrrationalApproximate.Create(_statLinRegR));
            }

            if (MathVariable.IsVariableDefined("__r2__"))
            {
                if (MathVariable.GetValue("__r2__").approximate != _statLinRegR2)
                {
                    s.VariableWhere("__r2__");
                    MathVariable.UpdateVariable("__r2__", IrrationalApproximate.Create(_statLinRegR2));
                }
            }
            else
            {
                MathVariable.DefineVariable("r", "2", null, null, "__r2__", IrrationalApproximate.Create(_statLinRegR2));
            }

            // The placeholders "__x__" and "__y__" are reset to zero on every refit. These are the
            // names the where-actions below bind to the popped value.
            MathVariable.UpdateOrDefineVariable("x", null, null, null, "__x__", Irrational.Zero);
            MathVariable.UpdateOrDefineVariable("y", null, null, null, "__y__", Irrational.Zero);
        }

        /// <summary>
        /// Empties the data set, zeroes the coefficient fields and signals that statistics are
        /// unavailable. _statRegMode and the four dispatch delegates are left as they are, so the
        /// macro actions still build the last chosen model's expressions.
        /// </summary>
        public static StackBox.StackAction ClearStatistics = s =>
        {
            // clear internal statistics
            _values.Clear();
            _statLinRegA = 0;
            _statLinRegB = 0;
            _statLinRegR2 = 0;
            _statLinRegR = 0;

            s.RaiseStatsUnavailable();

            // Don't remove them as may be used in subsequent things
            // E.g., stats from some data, so keep the data, then clear it having hit "n" or "x bar weighted"
        };

        /// <summary>
        /// Number of stored pairs, duplicates included.
        /// </summary>
        public static StackBox.StackAction StatCount = s => StatFunc(s, "n", null, null, null, _values.Count);

        /// <summary>
        /// Enumerable.Sum returns 0 for an empty list, so the sums need no guard, unlike the means
        /// and extremes below.
        /// </summary>
        public static StackBox.StackAction StatSumX = s =>
            StatFunc(s, "Σx", null, null, null, _values.Sum(v => v.Key));

        public static StackBox.StackAction StatSumY = s =>
            StatFunc(s, "Σy", null, null, null, _values.Sum(v => v.Value));

        /// <summary>
        /// Σxy multiplies each x by its own y; (1, 2) and (3, 4) give 2 + 12 = 14.
        /// </summary>
        public static StackBox.StackAction StatSumXY = s =>
            StatFunc(s, "Σxy", null, null, null, _values.Sum(v => v.Key * v.Value));

        /// <summary>
        /// Σx² sums each x squared and is not the square of Σx: for x = 1 and 3 it is 10, while
        /// (Σx)² would be 16.
        /// </summary>
        public static StackBox.StackAction StatSumX2 = s =>
            StatFunc(s, "Σx", "2", null, null, _values.Sum(v => v.Key * v.Key));

        public static StackBox.StackAction StatSumY2 = s =>
            StatFunc(s, "Σy", "2", null, null, _values.Sum(v => v.Value * v.Value));

        /// <summary>
        /// Average throws on an empty sequence, so an empty set stores NaN instead.
        /// </summary>
        public static StackBox.StackAction StatMeanX = s =>
            StatFunc(s, "x̅", null, null, null, _values.Count > 0 ? _values.Average(v => v.Key) : double.NaN);

        public static StackBox.StackAction StatMeanY = s =>
            StatFunc(s, "y̅", null, null, null, _values.Count > 0 ? _values.Average(v => v.Value) : double.NaN);

        /// <summary>
        /// Population standard deviation, dividing by n. For x = 2, 4, 4, 4, 5, 5, 7, 9 the mean is
        /// 5 and the squared deviations sum to 32; 32 / 8 = 4, so σx = 2. With no pairs the result
        /// is 0 / 0, which is NaN.
        /// </summary>
        public static StackBox.StackAction StatStandardDevX = s =>
        {
            var average = _values.Count > 0 ? _values.Average(v => v.Key) : double.NaN;
            var sqrt = Math.Sqrt(_values.Sum(v => square(v.Key - average)) / _values.Count);
            StatFunc(s, "σx", null, null, null, sqrt);
        };

        /// <summary>
        /// Same computation on the y values.
        /// </summary>
        public static StackBox.StackAction StatStandardDevY = s =>
        {
            var average = _values.Count > 0 ? _values.Average(v => v.Value) : double.NaN;
            var sqrt = Math.Sqrt(_values.Sum(v => square(v.Value - average)) / _values.Count);
            StatFunc(s, "σy", null, null, null, sqrt);
        };

        /// <summary>
        /// Sample standard deviation, dividing by n − 1; the data above give √(32 / 7) ≈ 2.138. A
        /// single pair divides 0 by 0 and stores NaN.
        /// </summary>
        public static StackBox.StackAction StatSampleStandardDevX = s =>
        {
            var average = _values.Count > 0 ? _values.Average(v => v.Key) : double.NaN;
            var sqrt = Math.Sqrt(_values.Sum(v => square(v.Key - average)) / (_values.Count - 1));
            StatFunc(s, "sx", null, null, null, sqrt);
        };

        public static StackBox.StackAction StatSampleStandardDevY = s =>
        {
            var average = _values.Count > 0 ? _values.Average(v => v.Value) : double.NaN;
            var sqrt = Math.Sqrt(_values.Sum(v => square(v.Value - average)) / (_values.Count - 1));
            StatFunc(s, "sy", null, null, null, sqrt);
        };

        /// <summary>
        /// Mean of x weighted by y, Σxy / Σy. The pairs (10, 1) and (20, 3) give (10 + 60) / 4 =
        /// 17.5. Weights summing to 0, an empty list included, make this a division by zero.
        /// </summary>
        public static StackBox.StackAction StatWeightedMean = s =>
        {
            var weightedAverage = _values.Sum(v => v.Key * v.Value) / _values.Sum(v => v.Value);
            StatFunc(s, "x̅", null, "w", null, weightedAverage);
        };

        /// <summary>
        /// Weighted population deviation √(Σ y·(x − x̄w)² / Σy). With the pairs above: 1·56.25 +
        /// 3·6.25 = 75, and 75 / 4 = 18.75, so σxw ≈ 4.330.
        /// </summary>
        public static StackBox.StackAction StatWeightedStandardDev = s =>
        {
            var weightedAverage = _values.Sum(v => v.Key * v.Value) / _values.Sum(v => v.Value);
            var weightedStdDev = _values.Sum(v => v.Value * square(v.Key - weightedAverage)) / _values.Sum(v => v.Value);
            StatFunc(s, "σx", null, "w", null, Math.Sqrt(weightedStdDev));
        };

        /// <summary>
        /// The sample form scales by n / (n − 1), where n is the number of pairs and not the total
        /// weight. The same pairs give 2·75 / (1·4) = 37.5, so sxw ≈ 6.124. A single pair makes the
        /// denominator zero.
        /// </summary>
        public static StackBox.StackAction StatWeightedSampleStandardDev = s =>
        {
            var weightedAverage = _values.Sum(v => v.Key * v.Value) / _values.Sum(v => v.Value);
            var weightedStdDev = (_values.Count * _values.Sum(v => v.Value * square(v.Key - weightedAverage))) /
                                ((_values.Count - 1) * _values.Sum(v => v.Value));
            StatFunc(s, "sx", null, "w", null, Math.Sqrt(weightedStdDev));
        };

        /// <summary>
        /// Median of x: after sorting by x, the elements at count / 2 and (count − 1) / 2 are
        /// averaged. For an odd count both indices name the middle element (count 5 gives 2 and 2).
        /// For an even count they name the two middle ones: 1, 3, 7, 9 gives indices 2 and 1, so (7
        /// + 3) / 2 = 5.
        /// </summary>
        public static StackBox.StackAction StatMedianX = s =>
        {
            var count = _values.Count();
            double retVal = double.NaN;
            if (count > 0)
            {
                // OrderBy is deferred, so each ElementAt call below enumerates the sorted sequence
                // again.
                var ordered = _values.OrderBy(v => v.Key);

                retVal = (ordered.ElementAt(count / 2).Key +
                          ordered.ElementAt((count - 1) / 2).Key) / 2;
            }

            StatFunc(s, "x̃", null, null, null, retVal);
        };

        /// <summary>
        /// Median of y, using the same index rule and sorting by y.
        /// </summary>
        public static StackBox.StackAction StatMedianY = s =>
        {
            var count = _values.Count();
            double retVal = double.NaN;
            if (count > 0)
            {
                var ordered = _values.OrderBy(v => v.Value);

                retVal = (ordered.ElementAt(count / 2).Value +
                          ordered.ElementAt((count - 1) / 2).Value) / 2;
            }
            StatFunc(s, "ỹ", null, null, null, retVal);
        };

        /// <summary>
        /// Min and Max throw on an empty sequence, hence the NaN guard. The "min" and "max"
        /// subscripts keep these names apart from the "__x__" and "__y__" regression placeholders.
        /// </summary>
        public static StackBox.StackAction StatMinX = s =>
            StatFunc(s, "x", null, "min", null, _values.Count > 0 ? _values.Min(v => v.Key) : double.NaN);

        public static StackBox.StackAction StatMinY = s =>
            StatFunc(s, "y", null, "min", null, _values.Count > 0 ? _values.Min(v => v.Value) : double.NaN);

        public static StackBox.StackAction StatMaxX = s =>
            StatFunc(s, "x", null, "max", null, _values.Count > 0 ? _values.Max(v => v.Key) : double.NaN);

        public static StackBox.StackAction StatMaxY = s =>
            StatFunc(s, "y", null, "max", null, _values.Count > 0 ? _values.Max(v => v.Value) : double.NaN);

        /// <summary>
        /// Coefficients of the last fit, as copied into the variables. For the power and
        /// exponential models, a (and for exponential also b) are already transformed back with
        /// exp. r takes its sign from the slope in the space where the line was fitted.
        /// </summary>
        static double _statLinRegA = 0;
        static double _statLinRegB = 0;
        static double _statLinRegR = 0;
        static double _statLinRegR2 = 0;

        /// <summary>
        /// Builders for the active model's forward and inverse expressions. They stay null until a
        /// fit action selects a model.
        /// </summary>
        static MacroBox.MacroAction _macro = null;
        static MacroBox.MacroAction _macroInverse = null;
        static StackBox.StackAction _where = null;
        static StackBox.StackAction _whereInverse = null;

        /// <summary>
        /// Active model: 0 linear, 1 logarithmic, 2 power, 3 exponential. It is serialized, and
        /// Deserialize uses it to choose which fit to rerun.
        /// </summary>
        static int _statRegMode = 0;

        /// <summary>
        /// Builds y for a typed x with the active model. The null-conditional call makes this do
        /// nothing before any fit has run.
        /// </summary>
        public static MacroBox.MacroAction StatRegression = m => _macro?.Invoke(m);

        /// <summary>
        /// Builds x for a typed y with the active model's inverse.
        /// </summary>
        public static MacroBox.MacroAction StatRegressionInverse = m => _macroInverse?.Invoke(m);

        /// <summary>
        /// Pushes the active model evaluated at the popped value, as a where-expression.
        /// </summary>
        public static StackBox.StackAction StatRegressionWhere = s => _where?.Invoke(s);

        /// <summary>
        /// Pushes the active inverse evaluated at the popped y.
        /// </summary>
        public static StackBox.StackAction StatRegressionWhereInverse = s => _whereInverse?.Invoke(s);

        /// <summary>
        /// Fits y = a + b·x. The order matters: R2's model lambda reads _statLinRegA and
        /// _statLinRegB when it runs, so Regression must store them first. UpdateRegVariables then
        /// copies the new values into the variables. With (1,1), (2,3), (3,2) the results are a =
        /// 1, b = 0.5, r² = 0.25 and r = 0.5.
        /// </summary>
        public static StackBox.StackAction CalcLinearRegression = s =>
        {
            Regression(x => x, out _statLinRegA, out _statLinRegB);
            _statLinRegR2 = R2(x => _statLinRegA + _statLinRegB * x);
            // r = ±√|r²|, negative when the slope is negative. Math.Abs keeps the square root from
            // being taken of a negative number.
            _statLinRegR = (_statLinRegB < 0 ? -1 : 1) * Math.Sqrt(Math.Abs(_statLinRegR2));

            UpdateRegVariables(s);
            _statRegMode = 0;

            // From here on, the public dispatch actions build linear-model expressions.
            _macro = StatLinearRegression;
            _macroInverse = StatLinearRegressionInverse;
            _where = StatLinRegWhereX;
            _whereInverse = StatLinRegWhereY;
        };

        public static StackBox.StackAction StatLinRegA = s => StatFunc(s, "a", null, null, null, _statLinRegA);
        public static StackBox.StackAction StatLinRegB = s => StatFunc(s, "b", null, null, null, _statLinRegB);
        public static StackBox.StackAction StatLinRegR = s => StatFunc(s, "r", null, null, null, _statLinRegR);
        public static StackBox.StackAction StatLinRegRSquared = s => StatFunc(s, "r", "2", null, null, _statLinRegR2);

        /// <summary>
        /// Builds the macro a + b·c, where c is the number shown in the console. The text is tried
        /// as a long first, then as a double in the current culture. Text that parses as neither
        /// leaves c = 0.
        /// </summary>
        static MacroBox.MacroAction StatLinearRegression = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            // Integers stay exact and only non-integer text becomes an approximation: "4" gives
            // IrrationalInteger 4 and "2.5" gives IrrationalApproximate 2.5.
            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue e = new MathMultiply(b, c, StackBox.EquationDrawProps);
            e = new MathAdd(a, e, StackBox.EquationDrawProps);
            m.CreateMacro(e, new List<int>() { 0, 1 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Inverse of the linear model for a typed y = c. With a = 1, b = 0.5 and c = 2, the
        /// expression evaluates to (2 − 1) / 0.5 = 2.
        /// </summary>
        static MacroBox.MacroAction StatLinearRegressionInverse = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);

            // ((c - a) / b)
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathSubtract(c, a, StackBox.EquationDrawProps);
            MathValue e = new MathDivide(d, b, StackBox.EquationDrawProps);

            m.CreateMacro(e, new List<int>() { 1, 2 }, new List<List<int>>()
            {
                new List<int>() { 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Pops the top entry and pushes a + b·x with x bound to it through MathWhere. The
        /// predicate refuses entries that use functions. The popped equation passes through
        /// StripDisplay and StripVariables before it becomes the bound value.
        /// </summary>
        static StackBox.StackAction StatLinRegWhereX = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                // c is the variable MathWhere binds, while the expression body gets a clone of it,
                // so the two don't share one node.
                MathVariable c = new MathVariable("__x__", StackBox.EquationDrawProps);
                MathValue e = new MathMultiply(b, c.Clone(StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                e = new MathAdd(a, e, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                // The result uses the current a and b: a = 1, b = 0.5 and a popped 4 give 3.
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Inverse of StatLinRegWhereX, built the same way around the "__y__" placeholder.
        /// </summary>
        static StackBox.StackAction StatLinRegWhereY = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                // ((y - a) / b) where y =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__y__", StackBox.EquationDrawProps);
                MathValue e = new MathSubtract(c.Clone(StackBox.EquationDrawProps), a, StackBox.EquationDrawProps);
                e = new MathDivide(e, b, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Fits y = a + b·ln x by regressing y on ln x. Math.Log returns −∞ for 0 and NaN for
        /// negative x, so any such x makes the coefficients NaN.
        /// </summary>
        public static StackBox.StackAction CalcLogarithmicRegression = s =>
        {
            Regression(x => Math.Log(x), out _statLinRegA, out _statLinRegB);
            _statLinRegR2 = R2(x => _statLinRegA + _statLinRegB * Math.Log(x));
            _statLinRegR = (_statLinRegB < 0 ? -1 : 1) * Math.Sqrt(Math.Abs(_statLinRegR2));

            UpdateRegVariables(s);
            _statRegMode = 1;

            _macro = StatLogarithmicRegression;
            _macroInverse = StatLogarithmicRegressionInverse;
            _where = StatLogarithmicRegWhereX;
            _whereInverse = StatLogarithmicRegWhereY;
        };

        /// <summary>
        /// Builds a + b·ln(c) for the typed c, with c in parentheses inside the ln. The console
        /// parsing matches StatLinearRegression.
        /// </summary>
        static MacroBox.MacroAction StatLogarithmicRegression = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            var p = new MathParen(c, StackBox.EquationDrawProps);
            var ln = new MathLn(p, StackBox.EquationDrawProps);
            MathValue e = new MathMultiply(b, ln, StackBox.EquationDrawProps);
            e = new MathAdd(a, e, StackBox.EquationDrawProps);
            m.CreateMacro(e, new List<int>() { 0, 1 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Solves the logarithmic model for x given a typed y, parsing the console as the forward
        /// macro does.
        /// </summary>
        static MacroBox.MacroAction StatLogarithmicRegressionInverse = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);

            // exp((c - a) / b)
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathSubtract(c, a, StackBox.EquationDrawProps);
            MathValue e = new MathDivide(d, b, StackBox.EquationDrawProps);
            MathValue f = new MathExp(e, StackBox.EquationDrawProps);

            m.CreateMacro(f, new List<int>() { 1, 2 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Logarithmic counterpart of StatLinRegWhereX: ln is applied to the bound x, so a popped 0
        /// or negative value falls outside the logarithm's domain.
        /// </summary>
        static StackBox.StackAction StatLogarithmicRegWhereX = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                //a + b * ln(x) where x = 
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__x__", StackBox.EquationDrawProps);
                var p = new MathParen(c.Clone(StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                var ln = new MathLn(p, StackBox.EquationDrawProps);
                MathValue e = new MathMultiply(b, ln, StackBox.EquationDrawProps);
                e = new MathAdd(a, e, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Inverse of the logarithmic model for the popped y, bound through the "__y__"
        /// placeholder.
        /// </summary>
        static StackBox.StackAction StatLogarithmicRegWhereY = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                // exp((y - a) / b) where y =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__y__", StackBox.EquationDrawProps);
                MathValue d = new MathSubtract(c.Clone(StackBox.EquationDrawProps), a, StackBox.EquationDrawProps);
                MathValue f = new MathDivide(d, b, StackBox.EquationDrawProps);
                f = new MathExp(f, StackBox.EquationDrawProps);
                f = new MathWhere(f, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(f.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(f, results));
            }
        };

        /// <summary>
        /// Fits y = a·x^b with a straight-line fit of ln y on ln x: the slope is b and the
        /// intercept tmpA is ln a, so a = e^tmpA. For (1, 2), (2, 8), ln x is 0 and 0.693 and ln y
        /// is 0.693 and 2.079, so b = 2, a = 2 and y = 2x². r² is measured in log space, using tmpA
        /// rather than the exponentiated a.
        /// </summary>
        public static StackBox.StackAction CalcPowerRegression = s =>
        {
            Regression(x => Math.Log(x), y => Math.Log(y), out var tmpA, out _statLinRegB);
            _statLinRegA = Math.Exp(tmpA);
            _statLinRegR2 = R2(x => tmpA + _statLinRegB * Math.Log(x), y => Math.Log(y));
            _statLinRegR = (_statLinRegB < 0 ? -1 : 1) * Math.Sqrt(Math.Abs(_statLinRegR2));

            UpdateRegVariables(s);
            _statRegMode = 2;

            _macro = StatPowerRegression;
            _macroInverse = StatPowerRegressionInverse;
            _where = StatPowerRegWhereX;
            _whereInverse = StatPowerRegWhereY;
        };

        /// <summary>
        /// Builds a·c^b for a typed x = c.
        /// </summary>
        static MacroBox.MacroAction StatPowerRegression = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathPower(c, b, StackBox.EquationDrawProps);
            MathValue e = new MathMultiply(a, d, StackBox.EquationDrawProps);

            m.CreateMacro(e, new List<int>() { 0, 2 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Inverse of the power model: the b-th root of c / a, that is (c / a) raised to 1 / b.
        /// </summary>
        static MacroBox.MacroAction StatPowerRegressionInverse = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathDivide(c, a, StackBox.EquationDrawProps);
            MathValue e = new MathNRoot(b, d, StackBox.EquationDrawProps);

            m.CreateMacro(e, new List<int>() { 0, 2 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Power counterpart of StatLinRegWhereX: the clone of the bound x is the base and b the
        /// exponent.
        /// </summary>
        static StackBox.StackAction StatPowerRegWhereX = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                //a * (x ^ b) where x =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__x__", StackBox.EquationDrawProps);
                MathValue d = new MathPower(c.Clone(StackBox.EquationDrawProps), b, StackBox.EquationDrawProps);
                MathValue e = new MathMultiply(a, d, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Inverse of the power model for the popped y, built with a MathNRoot of degree b.
        /// </summary>
        static StackBox.StackAction StatPowerRegWhereY = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                // (y / a) ^ (1 / b) where y =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__y__", StackBox.EquationDrawProps);
                MathValue d = new MathDivide(c.Clone(StackBox.EquationDrawProps), a, StackBox.EquationDrawProps);
                MathValue e = new MathNRoot(b, d, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Fits y = a·bˣ with a straight-line fit of ln y on x: the intercept tmpA is ln a and the
        /// slope tmpB is ln b, so both are exponentiated. For (0, 3), (1, 6), ln y is 1.099 and
        /// 1.792, so tmpB = 0.693, b = 2 and a = 3. Because e^tmpB is never negative, r takes its
        /// sign from tmpB; r² is measured in log space.
        /// </summary>
        public static StackBox.StackAction CalcExponentialRegression = s =>
        {
            Regression(x => x, y => Math.Log(y), out var tmpA, out var tmpB);
            _statLinRegA = Math.Exp(tmpA);
            _statLinRegB = Math.Exp(tmpB);
            _statLinRegR2 = R2(x => tmpA + tmpB * x, y => Math.Log(y));
            _statLinRegR = (tmpB < 0 ? -1 : 1) * Math.Sqrt(Math.Abs(_statLinRegR2));

            UpdateRegVariables(s);
            _statRegMode = 3;

            _macro = StatExponentialRegression;
            _macroInverse = StatExponentialRegressionInverse;
            _where = StatExponentialRegWhereX;
            _whereInverse = StatExponentialRegWhereY;
        };

        /// <summary>
        /// Builds a·b^c for a typed x = c.
        /// </summary>
        static MacroBox.MacroAction StatExponentialRegression = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathPower(b, c, StackBox.EquationDrawProps);
            MathValue e = new MathMultiply(a, d, StackBox.EquationDrawProps);

            m.CreateMacro(e, new List<int>() { 0, 1 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Inverse of the exponential model: the base-b logarithm of c / a, with c / a in
        /// parentheses.
        /// </summary>
        static MacroBox.MacroAction StatExponentialRegressionInverse = m =>
        {
            Irrational constant = Irrational.Zero;
            double approxConstant = 0;

            if (long.TryParse(m.Stack.Console.DrawnText, out long longValue))
                constant = IrrationalInteger.Create(longValue);
            else if (double.TryParse(m.Stack.Console.DrawnText, out approxConstant))
                constant = IrrationalApproximate.Create(approxConstant);

            m.Stack.Console.Text = ""; //clear away leading zero

            MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
            MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
            MathValue c = new MathAtom(constant, StackBox.EquationDrawProps);
            MathValue d = new MathDivide(c, a, StackBox.EquationDrawProps);
            var p = new MathParen(d, StackBox.EquationDrawProps);
            MathValue e = new MathLogn(p, b, StackBox.EquationDrawProps);

            m.CreateMacro(e, new List<int>() { 0, 2 }, new List<List<int>>()
            {
                new List<int>(){ 0 },
                new List<int>() { 1 },
                new List<int>() { 2 }
            });
        };

        /// <summary>
        /// Exponential counterpart of StatLinRegWhereX: b is the base and the clone of the bound x
        /// the exponent.
        /// </summary>
        static StackBox.StackAction StatExponentialRegWhereX = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                //a * (b ^ x) where x =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__x__", StackBox.EquationDrawProps);
                MathValue d = new MathPower(b, c.Clone(StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                MathValue e = new MathMultiply(a, d, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Inverse for the popped y. Values where y / a is zero or negative fall outside the
        /// logarithm's domain.
        /// </summary>
        static StackBox.StackAction StatExponentialRegWhereY = s =>
        {
            if (s.EnsureParameters(x => !x.UsesFunctions()))
            {
                var replacement = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());

                // (log_b(y / a)) where y =
                MathValue a = new MathVariable("__a__", StackBox.EquationDrawProps);
                MathValue b = new MathVariable("__b__", StackBox.EquationDrawProps);
                MathVariable c = new MathVariable("__y__", StackBox.EquationDrawProps);
                MathValue d = new MathDivide(c.Clone(StackBox.EquationDrawProps), a, StackBox.EquationDrawProps);
                var p = new MathParen(d, StackBox.EquationDrawProps);
                MathValue e = new MathLogn(p, b, StackBox.EquationDrawProps);
                e = new MathWhere(e, c, replacement, StackBox.EquationDrawProps);
                MathValue results = new MathResult(e.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(e, results));
            }
        };

        /// <summary>
        /// Coefficient of determination for a model compared with the raw y values.
        /// </summary>
        static double R2(DoubleFunc func)
        {
            return R2(func, y => y);
        }

        /// <summary>
        /// Returns Σ(f(x) − ȳ')² / Σ(y' − ȳ')², where f is the fitted model passed as xFunc and y'
        /// = yFunc(y): the spread of the fitted values about the mean over the total spread. For
        /// the fit of (1,1), (2,3), (3,2), ȳ = 2 and the fitted values 1.5, 2, 2.5 give 0.5; the
        /// total is 2, so r² = 0.25. Equal y' values make the total 0.
        /// </summary>
        static double R2(DoubleFunc xFunc, DoubleFunc yFunc)
        {
            var meanY = _values.Count > 0 ? _values.Average(v => yFunc(v.Value)) : double.NaN;
            var ssTot = _values.Sum(v => square(yFunc(v.Value) - meanY));
            var ssRes = _values.Sum(v => square(xFunc(v.Key) - meanY));

            return ssRes / ssTot;
        }

        /// <summary>
        /// Writes the data set and the model as attributes of the element the writer is on, so the
        /// caller must have that start tag open. Pairs are written as "x,y" joined by ";" in the
        /// invariant culture, such as "1,2;3,4.5". An empty set writes nothing, and r itself isn't
        /// stored.
        /// </summary>
        public static void Serialize(XmlWriter x)
        {
            if (_values.Count > 0)
            {
                var numbers = string.Join(";", _values.Select(v => v.Key.ToString(CultureInfo.InvariantCulture) + "," + v.Value.ToString(CultureInfo.InvariantCulture)));
                x.WriteAttributeString("statValues", numbers);
                x.WriteAttributeString("statLinRegA", _statLinRegA.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("statLinRegB", _statLinRegB.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("statLinRegR2", _statLinRegR2.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("statRegMode", _statRegMode.ToString(CultureInfo.InvariantCulture));

            }
        }

        /// <summary>
        /// Restores the pairs and the model from the attributes that Serialize writes. A missing or
        /// empty "statValues" returns at once and leaves the current state as it is.
        /// </summary>
        public static void Deserialize(StackBox s, XmlNode x)
        {
            try
            {
                //Deserialize values

                var statValues = x.Attributes?.GetNamedItem("statValues")?.Value;
                if (statValues == null || statValues.Length == 0)
                    return;

                // Existing pairs are discarded only once a non-empty attribute has been found.
                _values.Clear();

                foreach (var kvp in statValues.Split(';'))
                {
                    // A malformed entry, such as one without a comma or with text that isn't a
                    // number, is skipped, and the rest still load.
                    try
                    {
                        var nums = kvp.Split(',');
                        // nums[0] is x and nums[1] is y; any further comma-separated parts are
                        // ignored.
                        _values.Add(new KeyValuePair<double, double>(double.Parse(nums[0], CultureInfo.InvariantCulture),
                                                                     double.Parse(nums[1], CultureInfo.InvariantCulture)));
                    }
                    catch { }
                }

                // A missing attribute makes Parse throw, and the outer catch then ends the restore
                // with the pairs loaded, the remaining fields unchanged and no refit.
                _statLinRegA = double.Parse(x.Attributes?.GetNamedItem("statLinRegA")?.Value, CultureInfo.InvariantCulture);
                _statLinRegB = double.Parse(x.Attributes?.GetNamedItem("statLinRegB")?.Value, CultureInfo.InvariantCulture);
                _statLinRegR2 = double.Parse(x.Attributes?.GetNamedItem("statLinRegR2")?.Value, CultureInfo.InvariantCulture);
                _statRegMode = int.Parse(x.Attributes?.GetNamedItem("statRegMode")?.Value, CultureInfo.InvariantCulture);

                // The stored A, B and R2 are overwritten here, because the fit for the saved mode
                // is rerun from the loaded pairs. That also restores r, the variables and the
                // dispatch delegates. A mode outside 0–3 reruns nothing.
                if (_statRegMode == 0)
                    CalcLinearRegression(s);
                if (_statRegMode == 1)
                    CalcLogarithmicRegression(s);
                if (_statRegMode == 2)
                    CalcPowerRegression(s);
                if (_statRegMode == 3)
                    CalcExponentialRegression(s);

            }
            catch { }
        }

    }
}
