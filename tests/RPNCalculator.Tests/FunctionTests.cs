/*
 * Checks the calculator's functions in two ways: by pressing keys through App and reading X, and
 * by calling Irrational methods directly. Press turns each typed character into a digit key, Enter
 * or the decimal point, and then presses the given actions. Shown reads X's top line in the
 * current base. The tests cover exact trigonometry, number theory, rationalizing, refused
 * operands, integer modes with word sizes across a restart, and bitwise keys.
 */
using IrrationalNumber;
using Xunit;

namespace RPNCalculator.Tests
{
    public class FunctionTests
    {
        /// <summary>
        /// Indexed by digit value from 0 to F, so Press can look up a key from a parsed hex digit.
        /// </summary>
        static readonly StackBox.StackAction[] Digits = { StackBox.Digit0, StackBox.Digit1, StackBox.Digit2, StackBox.Digit3, StackBox.Digit4, StackBox.Digit5, StackBox.Digit6,
            StackBox.Digit7, StackBox.Digit8, StackBox.Digit9, StackBox.DigitA, StackBox.DigitB, StackBox.DigitC, StackBox.DigitD, StackBox.DigitE, StackBox.DigitF };
        static Irrational Int(long value) => IrrationalInteger.Create(value);
        static Irrational Pi(long numerator, long denominator) => IrrationalPI.Create(numerator, denominator);

        /// <summary>Types digits ('.' the decimal point, ' ' ENTER), presses the keys, and gives X as shown.</summary>
        static string Press(string typed, params StackBox.StackAction[] keys)
        {
            // Each character is parsed as a hex digit, so A to F work too; for example, "12 18"
            // presses 1, 2, Enter, 1, 8.
            foreach (char c in typed) App.Keys(c == ' ' ? StackBox.Enter : c == '.' ? StackBox.Decimal : Digits[Convert.ToInt32(c.ToString(), 16)]);
            App.Keys(keys);
            return App.X;
        }

        /// <summary>X's top line in the stack's current base.</summary>
        static string Shown => ((MathBox)((MathResult)App.Stack.Peek.Results).TopChild).Child.Last().ToString();

        [Fact]
        public void TrigonometryKeysGiveExactValuesInRadiansAndDegrees()
        {
            App.Start();
            // π is pushed first, so 6 ÷ then sin gives sin(π/6) = 1/2.
            App.Keys(MathPI.Action);
            Assert.Equal("1/2", Press("6", MathDivide.Action, MathSinR.Action));
            Assert.Equal("√3", Press("60", MathTanD.Action));
            // 1 Enter 2 ÷ gives 1/2, whose arcsine is exactly π/6.
            Assert.Equal("π/6", Press("1 2", MathDivide.Action, MathASinR.Action));
            Assert.Equal("60", Press("2", MathASecD.Action));
            // asinh of sinh 1 comes back only approximately, so it is checked to 12 places.
            Assert.Equal(1, double.Parse(Press("1", MathSinh.Action, MathASinh.Action)), 12);
            // tanh followed by atanh cancel out, leaving acosh 2 as an approximate value.
            Press("2", MathACosh.Action, MathTanh.Action, MathATanh.Action);
            Assert.Equal(Math.Acosh(2), App.Stack.Peek.Results.Value.approximate, 12);
        }

        [Fact]
        public void TrigTablesFollowQuadrantsAndPeriods()
        {
            // 7π/6 is in the third quadrant, where the sine is −1/2.
            Assert.True(Pi(7, 6).Sin() == IrrationalRational.Create(-1, 2));
            Assert.True(Pi(3, 4).Tan() == Int(-1));
            Assert.Equal("(√5+1)/4", Pi(1, 5).Cos().ToString());
            Assert.True(Pi(-1, 2).Tan().IsPositiveInfinity());
            // 390° is one full period past 30°, so its sine is 1/2.
            Assert.True(Int(390).Sin_d() == IrrationalRational.Create(1, 2));
            // π/7 has no tabled value, so its sine is approximate.
            Assert.IsType<IrrationalApproximate>(Pi(1, 7).Sin());
        }

        [Fact]
        public void InverseTrigIsExactOnlyForExactArguments()
        {
            Assert.True(Pi(1, 12).Tan().Atan() == Pi(1, 12));
            Assert.True(IrrationalRational.Create(-1, 2).Acos_d() == Int(120));
            Assert.IsType<IrrationalApproximate>(IrrationalApproximate.Create(0.5).Asin());
            // 2 lies outside [−1, 1], so its arcsine is complex.
            Assert.IsType<IrrationalComplex>(Int(2).Asin());
            // acosh(1/2) is iπ/3, printed as π/3i.
            Assert.Equal("π/3i", IrrationalRational.Create(1, 2).Acosh().ToString());
            Assert.Equal(Math.PI, Int(-2).Acosh().imaginary.approximate, 12);
            Assert.IsType<IrrationalComplex>(Int(2).Atanh());
        }

        [Fact]
        public void NumberTheoryAndCombinatoricsKeys()
        {
            App.Start();
            // Each case types its operands, presses one key and compares X. For example, 7!! =
            // 7·5·3·1 = 105, and rationalizing 0.75 with a bound of 100 gives 3/4.
            var cases = new (string typed, StackBox.StackAction key, string x)[] {
                ("12 18", MathGCD.Action, "6"), ("4 6", MathLCM.Action, "12"), ("17 5", MathMod.Action, "2"), ("0.75 100", MathRationalize.Action, "3/4"),
                ("5", MathFactorial.Action, "120"), ("7", MathDoubleFactorial.Action, "105"), ("5", MathSubFactorial.Action, "44"), ("5", MathGamma.Action, "24"),
                ("5 2", MathNCR.Action, "10"), ("5 2", MathNPR.Action, "20"), ("5 2", MathMultichoose.Action, "15"), ("10", MathPrime.Action, "29"),
                ("100", MathPrimePi.Action, "25"), ("12", MathDivisors.Action, "6"), ("12", MathSumDivisors.Action, "28"), ("12", MathEulerPhi.Action, "4"),
                ("30", MathMoebiusMu.Action, "-1"), ("360", MathFactor.Action, "360") };
            foreach (var c in cases) Assert.Equal(c.x, Press(c.typed, c.key));
            // Each case leaves exactly one result item on the stack.
            Assert.Equal(cases.Length, App.Stack.Count);
            // 360 = 2³·3²·5 has three distinct prime factors.
            Assert.Equal(3, ((IrrationalPrimeFactorization)App.Stack.Peek.Results.Value).Factors);
        }

        [Fact]
        public void RationalizeKeepsTheDenominatorWithinTheBound()
        {
            Irrational pi = Pi(1, 1);
            // With denominators up to 100, π is best approximated by 22/7; with a bound of 1 it is
            // 3.
            Assert.True(pi.Rationalize(Int(100)) == IrrationalRational.Create(22, 7));
            Assert.True(pi.Rationalize(Int(1)) == Int(3));
            Assert.True(IrrationalApproximate.Create(0.1).Rationalize(Int(1000000000)) == IrrationalRational.Create(1, 10));
        }

        [Fact]
        public void OperandsOutsideTheDomainAreRefusedOrGiveNaN()
        {
            App.Start();
            foreach (var (typed, key) in new (string, StackBox.StackAction)[] { ("1", MathFactor.Action), ("0", MathPrime.Action), ("2.5 5", MathGCD.Action),
                ("0.3 0.5", MathRationalize.Action), ("2.5", MathDoubleFactorial.Action), ("12 10", MathAnd.Action) })
            {
                App.Keys(StackBox.ClearStack);
                // The trailing space presses Enter, so the last operand is also in X when the key
                // is pressed.
                string x = Press(typed + " ", key);
                // A refused key leaves every operand on the stack, with the last one still in X.
                Assert.Equal(typed.Count(c => c == ' ') + 1, App.Stack.Count);
                Assert.Equal(typed.Split(' ').Last(), x);
            }
            // These operands are not refused but give NaN: C(2, 5) and 5 mod 0.
            Assert.Equal("NaN", Press("2 5", MathNCR.Action));
            Assert.Equal("NaN", Press("5 0", MathMod.Action));
        }

        [Fact]
        public void IntegerModesShowBasesWrapAtTheWordSizeAndSurviveARestart()
        {
            App.Start();
            App.Keys(StackBox.ModeHex);
            // In hex, FF AND F is F, which X shows as 15 while the top line shows 0xF.
            Assert.Equal("15", Press("FF F", MathAnd.Action));
            Assert.Equal("0xF", Shown);
            App.Keys(StackBox.ModeBin);
            Assert.Equal("0b1111", Shown);
            // 2 is not a binary digit and is ignored, so the keys enter binary 11, which is 3.
            Assert.Equal("3", Press("121 "));
            App.Keys(StackBox.ModeHex, StackBox.ModeByte);
            // In byte mode, FF + 1 = 256 wraps to 0.
            Assert.Equal("0", Press("FF 1", MathAdd.Action));
            // NOT 0 in a signed byte is −1, shown in hex as 0xFF.
            Assert.Equal("-1", Press("", MathNot.Action));
            Assert.Equal("0xFF", Shown);
            App.Run("restart");
            // The restart keeps the hex base and the 8-bit word size.
            Assert.False(App.Stack.IsScientific);
            Assert.Equal((16, 8), (App.Stack.ModeBase, App.Stack.ModeBits));
            Assert.Equal("0xFF", Shown);
        }

        [Fact]
        public void BitwiseKeysAndCasts()
        {
            App.Start();
            // Casting 300 to 8 bits wraps it: 300 − 256 = 44.
            Assert.Equal("44", Press("300", MathInt8.Action));
            Assert.Equal("4", Press("3.6", MathInt32.Action));
            Assert.Equal("True", Press("5", MathBool.Action));
            App.Keys(StackBox.ModeHex, StackBox.ModeDword);
            // With C = 12 and A = 10: OR is 14 and XOR is 6; NAND, NOR and XNOR are the
            // complements ~8, ~14 and ~6; 12 shifted left by 2 is 48 and right by 2 is 3.
            var cases = new (string typed, StackBox.StackAction key, string x)[] { ("C A", MathOr.Action, "14"), ("C A", MathXor.Action, "6"),
                ("C A", MathNand.Action, "-9"), ("C A", MathNor.Action, "-15"), ("C A", MathXnor.Action, "-7"), ("C 2", MathLShift.Action, "48"), ("C 2", MathRShift.Action, "3") };
            foreach (var c in cases) Assert.Equal(c.x, Press(c.typed, c.key));
            // AND followed by NOT is folded into a single MathNand equation.
            Assert.Equal("-9", Press("C A", MathAnd.Action, MathNot.Action));
            Assert.IsType<MathNand>(App.Stack.Peek.Equation);
            App.Keys(StackBox.ModeByte);
            // In byte mode, 0x81 shifted left by 1 gives 0x102, and dropping the top bit leaves 2.
            Assert.Equal("2", Press("81 1", MathLShift.Action));
            Press("80 1", MathRShift.Action);
            // 0x80 shifted right by 1 shows as 0xC0, so the shift copies the top bit.
            Assert.Equal("0xC0", Shown);
        }
    }
}
