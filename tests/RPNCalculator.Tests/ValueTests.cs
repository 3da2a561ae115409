/*
 * Tests the complex, percent, DMS, comparison, memory, variable and constant keys by tapping the
 * cplx and calc pages of the layout. Press turns each space-separated name into a tap from the At
 * table, a run of Digit keys, or a StackBox field found by reflection. Tests that restart the app
 * check that stack items and memory come back, and the last test loads a changed layout through
 * the preferences.
 */
using RPNCalculatorHost;
using Xunit;

namespace RPNCalculator.Tests
{
    /// <summary>Jobs 8-10: complex numbers; percent, DMS and comparisons; memory, variables and constants.</summary>
    public class ValueTests
    {
        // Key centres on the 1080x1920 screen of Assets/layout.xml: the cplx page (6, 6, 7, 7 columns) and the calc page (6 columns).
        static readonly Dictionary<string, string> At = new()
        {
            ["cplx"] = "660 749", ["calc"] = "1020 749",
            ["a+bi"] = "270 946", ["conj"] = "810 946", ["|z|"] = "990 946", ["i"] = "90 946",
            ["r,θ"] = "90 1224", ["r,θ°"] = "270 1224", ["arg°"] = "630 1224", ["›r,θ"] = "810 1224",
            ["%"] = "77 1502", ["Δ%"] = "231 1502", ["+%"] = "540 1502", ["DMS"] = "849 1502", ["<"] = "386 1781", ["if"] = "1003 1781",
            ["x"] = "270 1363", ["›x"] = "630 1363", ["c"] = "990 1363",
            ["÷c"] = "270 1734", ["STO"] = "450 1734", ["RCL"] = "630 1734", ["MC"] = "810 1734", ["LASTx"] = "990 1734",
        };

        /// <summary>Taps the named keys; a number is typed digit by digit, any other name is a StackBox action run as its key does.</summary>
        static void Press(string keys)
        {
            // A name in At wins over the other cases, so "c" and "x" tap keys; a name starting
            // with a digit is typed digit by digit, so 45 is Digit4 then Digit5.
            foreach (var key in keys.Split(' '))
                if (At.TryGetValue(key, out var at)) App.Run("tap " + at);
                else if (char.IsDigit(key[0])) foreach (var digit in key) App.Keys(Key("Digit" + digit));
                else App.Keys(Key(key));
        }

        /// <summary>
        /// Reads the public static StackBox field of that name; for an unknown name GetField
        /// returns null and the GetValue call throws.
        /// </summary>
        static StackBox.StackAction Key(string name) => (StackBox.StackAction)typeof(StackBox).GetField(name).GetValue(null);

        [Fact]
        public void ComplexKeysEnterComputeAndShowPolarForm()
        {
            App.Start();
            // a+bi combines Y 3 and X 4 into 3+4i.
            Press("cplx 3 Enter 4 a+bi");
            Assert.Equal("3+4i", App.X);
            Press("Enter conj");
            Assert.Equal("3-4i", App.X);
            // (3+4i)(3−4i) = 9 + 16 = 25.
            App.Keys(MathMultiply.Action);
            Assert.Equal("25", App.X);
            // |3+4i| = √(9+16) = 5.
            Press("3 Enter 4 a+bi |z|");
            Assert.Equal("5", App.X);
            // i turns 4 into 4i, whose argument is 90 degrees.
            Press("4 i arg°");
            Assert.Equal("90", App.X);
            // r = 2 at 45°: 2·cos 45° and 2·sin 45° are both √2.
            Press("2 Enter 45 r,θ°");
            Assert.Equal("√2+√2i", App.X);
            Press("›r,θ");
            // ›r,θ makes a MathMagnitudePhase with magnitude 2 and the angle in radians, π/4.
            var polar = Assert.IsType<MathMagnitudePhase>(((MathResult)App.Stack.Peek.Results).TopChild.Child[1]);
            Assert.Equal("2", polar.LHS.Value.ToString());
            Assert.Equal("π/4", polar.RHS.Value.ToString());
        }

        [Fact]
        public void PolarEntryTakesDmsAnglesInDegreesAndRefusesComplexParts()
        {
            App.Start();
            // 45 marked as DMS is read in degrees by r,θ, giving the same √2+√2i as r,θ° does.
            Press("cplx 2 Enter 45 DMS r,θ");
            Assert.Equal("√2+√2i", App.X);
            // r,θ with the complex √2+√2i as Y is refused; the 1 is pushed and the stack holds two
            // items.
            Press("1 r,θ");
            Assert.Equal(2, App.Stack.Count);
        }

        [Fact]
        public void PercentDmsAndComparisonKeys()
        {
            App.Start();
            // 15 % becomes 15 percent; added to 200 it gives 200 + 30 = 230.
            Press("cplx 200 Enter 15 %");
            App.Keys(MathAdd.Action);
            Assert.Equal("230", App.X);
            // Δ% from 20 to 25 is (25 − 20)/20 = 25%.
            Press("20 Enter 25 Δ%");
            Assert.Equal("25%", App.X);
            // 12°30'15" = 12 + 30/60 + 15/3600 = 3001/240.
            Press("12 DMS 30 DMS 15 DMS");
            Assert.IsType<MathDMS>(App.Stack.Peek.Equation);
            Assert.Equal("3001/240", App.X);
            Press("2 Enter 3 <");
            // 2 < 3 is True, and if with 7 and 8 gives 7.
            Assert.Equal("True", App.X);
            Press("7 Enter 8 if");
            Assert.Equal("7", App.X);
        }

        [Fact]
        public void PercentOperationsTakeAnyPercentageAndRefuseOthers()
        {
            App.Start();
            // Δ% from 20 to 15 is −25%, and 200 plus −25% of itself is 150.
            Press("cplx 200 Enter 20 Enter 15 Δ%");
            App.Keys(MathAdd.Action);
            Assert.Equal("150", App.X);
            // 150 minus −25% of itself is 150·1.25 = 375/2.
            Press("20 Enter 15 Δ%");
            App.Keys(MathSubtract.Action);
            Assert.Equal("375/2", App.X);
            // A second % on 15% is refused, so the stack holds 375/2 and 15%.
            Press("15 % %");
            Assert.Equal(2, App.Stack.Count);
            // +% with the plain 3 as X is refused, so the ENTER copy and the 3 both stay: four
            // items.
            Press("Enter 3 +%");
            Assert.Equal(4, App.Stack.Count);
        }

        [Fact]
        public void ComparisonsCompareExactApproximateAndComplexValues()
        {
            App.Start();
            // The exact 1/2 and the approximate 0.5 compare equal.
            App.Keys(StackBox.Digit1, StackBox.Enter, StackBox.Digit2, MathDivide.Action, StackBox.Decimal, StackBox.Digit5, MathEquals.Action);
            Assert.Equal("True", App.X);
            Press("cplx 1 Enter 1 a+bi 1 Enter 2 a+bi");
            App.Keys(MathNotEqual.Action);
            Assert.Equal("True", App.X);
            Press("3 Enter 3");
            // 3 > 3 is False.
            App.Keys(MathGreaterThan.Action);
            Assert.Equal("False", App.X);
        }

        [Fact]
        public void MemoryVariablesAndConstantKeys()
        {
            App.Start();
            // 3 + 4 gives 7, STO stores it, and LASTx puts 4, the X of the addition, in the
            // console.
            Press("calc 3 Enter 4");
            App.Keys(MathAdd.Action);
            Press("STO LASTx");
            Assert.Equal("4", App.Stack.Console.Text);
            // RCL replaces the console's 4 with the stored 7; after ENTER the item STO wrapped in
            // MathMemoryStore is Y.
            Press("RCL Enter");
            Assert.Equal("7", App.X);
            Assert.IsType<MathMemoryStore>(App.Stack.PeekY.Equation);
            // ›x stores 5 in x, and the x key then pushes a MathVariable worth 5.
            Press("5 ›x x");
            Assert.IsType<MathVariable>(App.Stack.Peek.Equation);
            Assert.Equal("5", App.X);
            // c pushes the speed of light in m/s.
            Press("c");
            Assert.Equal("299792458", App.X);
            App.Keys(StackBox.Digit2, MathPI.Action);
            Assert.Equal("2π", App.X);
        }

        [Fact]
        public void MemoryFollowsTheSelectionSurvivesRestartAndClears()
        {
            App.Start();
            // Memory follows the selection: after two UpArrows STO stores the selected 8, and the
            // 9 at X is no longer a MathMemoryStore.
            Press("calc 7 Enter 8 Enter 9 STO UpArrow UpArrow STO");
            Assert.IsType<MathMemoryStore>(App.Stack.PeekY.Equation);
            Assert.IsNotType<MathMemoryStore>(App.Stack.Peek.Equation);
            // After restart RCL still gives 8; MC clears memory, so RCL then gives 0.
            App.Run("restart");
            Press("RCL");
            Assert.Equal("8", App.Stack.Console.Text);
            Press("MC RCL");
            Assert.Equal("0", App.Stack.Console.Text);
        }

        [Fact]
        public void DivideByConstantStaysADivisionWhenNegatedOrFrozenByAStore()
        {
            App.Start();
            // ÷c keeps the division, shown with ÷; negating gives −2/299792458 = −1/149896229.
            Press("calc 2 Enter c ÷c");
            Assert.Equal("÷", App.Stack.Peek.Equation.Child[1].ToString());
            App.Keys(MathNegation.Action);
            Assert.Equal("-1/149896229", App.X);
            // Storing 7 in x after x ÷ c turns that item into a MathWhere that keeps the value
            // 5/299792458 computed with x = 5.
            Press("5 ›x x c ÷c 7 ›x");
            Assert.IsType<MathWhere>(App.Stack.PeekY.Equation);
            Assert.Equal("5/299792458", App.Stack.PeekY.Results.Value.ToString());
        }

        [Fact]
        public void SubscriptedFunctionRestoresAndExplodesToItsArgumentOnly()
        {
            App.Start();
            // arg° of 1+1i is 45; after restart the one item still shows 45, and Explode gives
            // back only its argument 1+1i.
            Press("cplx 1 Enter 1 a+bi arg°");
            App.Run("restart");
            Assert.Equal(1, App.Stack.Count);
            Assert.Equal("45", App.X);
            Press("Explode");
            Assert.Equal(1, App.Stack.Count);
            Assert.Equal("1+1i", App.X);
        }

        [Fact]
        public void LayoutConstantMultiplyAndInverseButtons()
        {
            App.Start();
            // Swaps the two constant-multiply actions in the layout for constant_inverse and
            // constant_multiply attributes with c0, saves it as the Layout preference and restarts
            // so it is loaded.
            var layout = File.ReadAllText(Path.Combine(Android.App.Host.AssetsPath, "layout.xml"))
                .Replace("action=\"MathMultiplyConstant.Action2\"", "constant_inverse=\"c0\"").Replace("action=\"MathMultiplyConstant.Action\"", "constant_multiply=\"c0\"");
            Program.Activity.GetPreferences(Android.Content.FileCreationMode.Private).Edit().PutString("Layout", layout).Commit();
            App.Run("restart");
            // 2 ÷c gives 1/149896229; the key at 90 1734 multiplies it by c, bringing back 2 as a
            // MathMultiplyConstant.
            Press("calc 2 ÷c");
            Assert.Equal("1/149896229", App.X);
            App.Run("tap 90 1734");
            Assert.Equal("2", App.X);
            Assert.IsType<MathMultiplyConstant>(App.Stack.Peek.Equation);
        }
    }
}
