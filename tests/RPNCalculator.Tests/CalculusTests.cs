/*
 * Builds calculus expressions from the variable actions X and Y and from numbers set straight into
 * the console. It compares approximate values within 1e-6 or to 9 places, and checks equation
 * types. The tests cover survival across a restart, feeding one result into the next operation,
 * refused operands, and a key press that must finish within a minute.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace RPNCalculator.Tests
{
    public class CalculusTests
    {
        static readonly StackBox.StackAction X = MathVariable.ActionMaker("x"), Y = MathVariable.ActionMaker("y"), E = StackBox.Enter;
        /// <summary>
        /// Setting the console text directly lets multi-character numbers such as "2.5" be typed
        /// without digit keys. The next action picks the text up as its operand.
        /// </summary>
        static StackBox.StackAction N(string text) => s => s.Console.Text = text;
        /// <summary>
        /// The approximate value of every stack item, in stack-child order.
        /// </summary>
        static double[] Values => App.Stack.Child.OfType<StackItem>().Select(i => i.Results.Value.approximate).ToArray();
        /// <summary>
        /// Searches depth-first for a ButtonBox whose first child's text ends in "(label)". It
        /// returns the first match in child order, or null if there is none.
        /// </summary>
        static ButtonBox Key(Box b, string label) => b is ButtonBox k && k.Child[0].ToString().EndsWith("(" + label + ")") ? k : b.Child.Select(c => Key(c, label)).FirstOrDefault(k => k != null);

        [Fact]
        public void CalculusKeysComputeAndSurviveARestart()
        {
            App.Start();
            // x² where x = 3 gives 9.
            App.Keys(X, MathSquare.Action, X, N("3"), MathWhere.Action);
            // The zero of x² - 2 from 1 gives √2.
            App.Keys(X, MathSquare.Action, N("2"), MathSubtract.Action, X, N("1"), MathZero.Action);
            App.Keys(X, MathSquare.Action, N("4"), X, MathSubtract.Action, X, N("1"), MathCritical.Action);
            // The derivative of x³ at 2 is 12, and ∫₀³ x² is 9.
            App.Keys(X, MathCube.Action, X, N("2"), MathDerivative.Action);
            App.Keys(X, MathSquare.Action, X, N("0"), E, N("3"), MathIntegral.Action);
            // Integrating x·y over x from 0 to 1 and then over y from 0 to 2 gives 1, stored as a
            // MathDoubleIntegral.
            App.Keys(X, Y, MathMultiply.Action, X, N("0"), E, N("1"), MathIntegral.Action, Y, N("0"), E, N("2"), MathIntegral.Action);
            // Σ of x² for x from 1 to 4 gives 30, and Π of x for x from 1 to 5 gives 120.
            App.Keys(X, MathSquare.Action, X, N("1"), E, N("4"), MathSummation.Action);
            App.Keys(X, X, N("1"), E, N("5"), MathProduct.Action);
            double[] expected = { 9, System.Math.Sqrt(2), 2, 12, 9, 1, 30, 120 };
            Assert.Equal(expected, Values, (a, b) => System.Math.Abs(a - b) < 1e-6);
            // After the restart, the same values and equation types must come back from saved
            // state.
            App.Run("restart");
            Assert.Equal(expected, Values, (a, b) => System.Math.Abs(a - b) < 1e-6);
            Assert.Equal(new[] { "MathWhere", "MathZero", "MathCritical", "MathDerivative", "MathIntegral", "MathDoubleIntegral", "MathSummation", "MathProduct" },
                App.Stack.Child.OfType<StackItem>().Select(i => i.Equation.GetType().Name));
        }

        [Fact]
        public void ResultsFeedFurtherCalculusAndWhereConstraints()
        {
            App.Start();
            // x² - 2 where x = 1 gives -1.
            App.Keys(X, MathSquare.Action, N("2"), MathSubtract.Action, X, N("1"), MathWhere.Action);
            Assert.Equal("-1", App.X);
            // √2 is the positive root reached from 3.
            App.Keys(N("3"), MathZero.Action);                      // zero of the where's function from 3
            Assert.Equal(System.Math.Sqrt(2), App.Stack.Peek.Results.Value.approximate, 9);
            App.Keys(MathWhere.Action);                              // where at the zero found
            Assert.Equal(0, App.Stack.Peek.Results.Value.approximate, 9);
            // ∫₀³ (x² - 2) is 9 - 6 = 3.
            App.Keys(N("0"), E, N("3"), MathIntegral.Action);        // ∫ of that where's function
            Assert.Equal(3, App.Stack.Peek.Results.Value.approximate, 9);
            App.Keys(StackBox.ClearStack, X, Y, MathMultiply.Action, X, N("2"), MathWhere.Action, X, N("5"), MathWhere.Action, Y, N("3"), MathWhere.Action);
            Assert.Equal("15", App.X);                               // x replaced, y added
            Assert.True(((MathWhere)App.Stack.Peek.Equation).Multivariable);
            // x² + 1 has no real root.
            App.Keys(StackBox.ClearStack, X, MathSquare.Action, N("1"), MathAdd.Action, X, N("1"), MathZero.Action);
            Assert.IsType<MathWhere>(App.Stack.Peek.Equation);       // no root: where at the critical point
            Assert.Equal(1, App.Stack.Peek.Results.Value.approximate, 9);
            App.Keys(StackBox.ClearStack, X, MathSquare.Action, X, N("1"), E, N("2.5"), MathSummation.Action);
            // The refused Σ leaves all four operands: x², x, 1 and 2.5.
            Assert.Equal(4, App.Stack.Count);                        // Σ needs integer bounds
            App.Keys(StackBox.ClearStack, X, Y, MathMultiply.Action, X, N("0"), E, N("1"), MathIntegral.Action, N("5"), MathVariableStore.ActionMaker("y"), StackBox.Backspace);
            App.Keys(N("3"), MathWhere.Action);                      // a where around an ∫ takes no new value: the 3 stays
            Assert.Equal(new[] { "MathWhere", "MathAtom" }, App.Stack.Child.OfType<StackItem>().Select(i => i.Equation.GetType().Name));
        }

        [Fact]
        public void FunctionsKeepTheirArgumentAndTypedNumbersAreAtoms()
        {
            App.Start();
            // Typed numbers stay atoms, and 42 is held as an exact integer.
            App.Keys(N("42"), E, N("2.5"), E);
            Assert.Equal(new[] { 42, 2.5 }, App.Stack.Child.OfType<StackItem>().Select(i => ((MathAtom)i.Equation).Value.approximate));
            Assert.IsType<IrrationalNumber.IrrationalInteger>(App.Stack.PeekY.Equation.Value);
            // ln at 1 is 0, the derivative of ln at 2 is 0.5, and ∛8 is 2.
            App.Keys(StackBox.ClearStack, X, MathLn.Action, X, N("1"), MathWhere.Action, X, MathLn.Action, X, N("2"), MathDerivative.Action);
            App.Keys(X, MathCubeRoot.Action, X, N("8"), MathWhere.Action);
            Assert.Equal(new[] { 0, 0.5, 2 }, Values, (a, b) => System.Math.Abs(a - b) < 1e-6);
        }

        [Fact]
        public void AnEndlessIntegralStopsAfterTheKeysTimeout()
        {
            App.Start();
            App.Keys(X, MathDivInvert.Action, X, N("0"), E, N("1"));
            // The ∫ key is clicked on a worker task so that Wait can bound it at 60 seconds. The
            // integral must still be pushed, flagged as of questionable accuracy.
            Assert.True(System.Threading.Tasks.Task.Run(() => Key(App.Screen, "∫").MouseClick(new PointF())).Wait(60000));
            Assert.IsType<MathIntegral>(App.Stack.Peek.Equation);
            Assert.Equal("(questionable accuracy)", App.Stack.Peek.Results.Child.Last().ToString());
        }
    }
}
