/*
 * Drives a fresh app through arithmetic, either by tapping screen points taken from At or by
 * running StackBox digit actions and operator Action fields found by reflection. It checks that
 * results keep their exact types (rational, square root, exp, integer). It also checks the
 * rounding operations on -7/2, refused operands, infinities and NaN, the fallback to an
 * approximate value on a huge product, and the random key. Each test begins with App.Start, so no
 * stack or preferences carry over.
 */
using IrrationalNumber;
using Xunit;

namespace RPNCalculator.Tests
{
    public class ArithmeticTests
    {
        // Key centres on the 1080x1920 screen of Assets/layout.xml: tabs, the 123 page (5 columns) and the f(x) page (7 columns).
        static readonly Dictionary<string, string> At = new()
        {
            ["123"] = "60 749", ["f(x)"] = "180 749", ["1"] = "108 1456", ["3"] = "540 1456", ["6"] = "540 1270",
            ["÷"] = "756 1085", ["×"] = "756 1270", ["−"] = "756 1456", ["+"] = "756 1642", ["±"] = "972 1642", ["ENTER"] = "972 1827",
            ["x²"] = "77 945", ["x³"] = "231 945", ["yˣ"] = "386 945", ["xʸ"] = "540 945", ["10ˣ"] = "694 945", ["2ˣ"] = "849 945", ["eˣ"] = "1003 945",
            ["√x"] = "77 1223", ["³√x"] = "231 1223", ["ˣ√y"] = "386 1223", ["ln"] = "540 1223", ["log"] = "694 1223", ["log₂"] = "849 1223", ["logₓy"] = "1003 1223",
            ["|x|"] = "386 1502", ["1/x"] = "540 1502", ["round"] = "77 1780",
        };

        /// <summary>Taps the named keys; a digit not on the open page is typed with its stack action.</summary>
        static void Press(string keys)
        {
            // Keys are split on single spaces. A key missing from At is read as StackBox's static
            // field "Digit" + key, so "8" runs StackBox.Digit8. Any other unknown name makes
            // GetField return null and throws.
            foreach (var key in keys.Split(' '))
                if (At.TryGetValue(key, out var at)) App.Run("tap " + at);
                else App.Keys((StackBox.StackAction)typeof(StackBox).GetField("Digit" + key).GetValue(null));
        }

        /// <summary>
        /// For example, "MathFloor" loads the type RPNCalculator.MathFloor and returns its static
        /// Action field.
        /// </summary>
        static StackBox.StackAction Op(string name) => (StackBox.StackAction)typeof(StackBox).Assembly.GetType("RPNCalculator." + name).GetField("Action").GetValue(null);

        static Irrational X => App.Stack.Peek.Results.Value;

        [Fact]
        public void ArithmeticKeysGiveExactResults()
        {
            App.Start();
            // 1 ENTER 3 ÷ gives 1/3, and 1 ENTER 6 ÷ gives 1/6. Adding them gives 1/2, kept as a
            // rational.
            Press("1 ENTER 3 ÷ 1 ENTER 6 ÷ +");
            Assert.IsType<IrrationalRational>(X);
            Assert.Equal("1/2", App.X);
            Assert.IsType<MathAdd>(App.Stack.Peek.Equation);
            // 3 ± gives -3, and × gives -3/2. 1 − gives -5/2. The 1 is tapped before switching to
            // the f(x) page, where 1/x gives -2/5.
            Press("3 ± × 1 − f(x) 1/x");
            Assert.Equal("-2/5", App.X);
            Press("|x|");
            Assert.Equal("2/5", App.X);
            Assert.Equal(1, App.Stack.Count);
        }

        [Fact]
        public void PowerRootAndLogKeysStayExact()
        {
            App.Start();
            // The f(x) page has no 8 in At, so 8 is typed through StackBox.Digit8. √8 is kept
            // exact as 2·√2.
            Press("f(x) 8 √x");
            Assert.IsType<IrrationalSqrt>(X);
            Assert.Equal("2*√2", App.X);
            // Traced, the chain is 8, then log base 2 of 8 = 3, 2³ = 8, ∛8 = 2, 2³ = 8, log₂ 8 =
            // 3, 10³, log 1000 = 3, and finally e³, an exp value.
            Press("x² 2 logₓy 2ˣ ³√x x³ log₂ 10ˣ log eˣ");
            Assert.IsType<IrrationalExp>(X);
            // ln e³ gives 3. 3² gives 9, √9 gives 3, and 2³ gives 8, an exact integer.
            Press("ln 2 yˣ 2 ˣ√y 2 xʸ");
            Assert.IsType<IrrationalInteger>(X);
            Assert.Equal("8", App.X);
        }

        [Theory]
        [InlineData("MathFloor", "-4")]
        [InlineData("MathCeiling", "-3")]
        [InlineData("MathIPart", "-3")]
        [InlineData("MathFPart", "-1/2")]
        [InlineData("MathRound", "-4")]
        [InlineData("MathSign", "-1")]
        [InlineData("MathMin", "-7/2")]
        [InlineData("MathMax", "3")]
        public void RoundingSignAndMinMaxOfAFraction(string op, string expected)
        {
            App.Start();
            // This builds -7/2. Floor gives -4, ceiling -3, IPart -3, FPart -1/2 and round -4.
            App.Keys(StackBox.Digit7, MathNegation.Action, StackBox.Enter, StackBox.Digit2, MathDivide.Action);
            // Only MathMin and MathMax start with "MathM" here. They get 3 as a second operand, so
            // min(-7/2, 3) is -7/2 and max is 3.
            if (op.StartsWith("MathM")) App.Keys(StackBox.Digit3);
            App.Keys(Op(op));
            Assert.Equal(expected, App.X);
            Assert.Equal(1, App.Stack.Count);
        }

        [Fact]
        public void BadOperandsAreRefusedAndEdgeValuesFallBack()
        {
            App.Start();
            // √-4 gives the complex 2i. MathMin with 2 is refused, so both items stay on the
            // stack.
            App.Keys(StackBox.Digit4, MathNegation.Action, MathSqrt.Action, StackBox.Digit2, MathMin.Action);
            Assert.Equal(2, App.Stack.Count);
            App.Keys(StackBox.Backspace, MathAdd.Action);
            Assert.Equal(1, App.Stack.Count);
            Assert.IsType<IrrationalComplex>(X);
            Assert.Equal("2i", App.X);
            // ln(-1) gives πi.
            App.Keys(StackBox.Digit1, MathNegation.Action, MathLn.Action);
            Assert.Equal("πi", App.X);
            // 1/0 gives +∞, ln 0 gives -∞, and 0/0 gives NaN.
            App.Keys(StackBox.Digit1, StackBox.Enter, StackBox.Digit0, MathDivide.Action);
            Assert.True(X.IsPositiveInfinity());
            App.Keys(StackBox.Digit0, MathLn.Action);
            Assert.True(X.IsNegativeInfinity());
            App.Keys(StackBox.Digit0, StackBox.Enter, StackBox.Digit0, MathDivide.Action);
            Assert.True(X.IsNaN());
            // Ten 9s type 9999999999, and the two ENTERs square it. The product, about 1.0e20,
            // comes out as an approximate value equal to the double product.
            for (int i = 0; i < 10; i++) App.Keys(StackBox.Digit9);
            App.Keys(StackBox.Enter, StackBox.Enter, MathMultiply.Action);
            Assert.IsType<IrrationalApproximate>(X);
            Assert.Equal(9999999999.0 * 9999999999.0, X.approximate);
        }

        [Fact]
        public void RandomTypesANumberIntoTheConsole()
        {
            App.Start();
            // With an empty console, random types a value in [0, 1] into the console without
            // pushing it. With 6 typed, it types an integer from 0 to 6.
            App.Keys(MathRandom.Action);
            var r = double.Parse(App.Stack.Console.Text);
            Assert.InRange(r, 0, 1);
            Assert.Equal(0, App.Stack.Count);
            App.Keys(StackBox.Clear, StackBox.Digit6, MathRandom.Action);
            Assert.InRange(long.Parse(App.Stack.Console.Text), 0, 6);
        }
    }
}
