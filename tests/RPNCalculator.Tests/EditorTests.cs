/*
 * Drives the macro and edit editor and the screen keys by tapping points worked out from the
 * layout's key positions. It then checks the editor's result, the selected atom, the console text
 * and the stack. Tap turns key names into tap commands, and small helpers read the editor result,
 * the selected value and the displayed line of a stack item. The tests cover linking, cancel,
 * update and push, frozen atoms, recall, solving, selecting by tap, number formats and whether a
 * key is enabled.
 */
using Android.App;
using Xunit;

namespace RPNCalculator.Tests
{
    public class EditorTests
    {
        // Where layout.xml puts the keys on the 1080x1920 screen: the macro pad (6 x 5), its nav bar, MACRO and EDIT on the 123 page
        static readonly string[] Pad = { "A B C D E F", "7 8 9 DEL CLR SPLIT", "4 5 6 EE RCL FRZ", "1 2 3 ± PUSH ZOOM", "0 . PREV NEXT PUSHx SOLVE" };

        /// <summary>
        /// Taps each space-separated name in turn. The five fixed names have their own points; any
        /// other name is looked up in Pad, and column c of row r is tapped at (90 + 180c, 917 +
        /// 223r). For example, 3 is column 2 of row 3, so it is tapped at 450 1586. A name found in
        /// neither set gives row -1, and indexing Pad then throws.
        /// </summary>
        static void Tap(string keys)
        {
            foreach (var k in keys.Split(' '))
            {
                var at = k switch { "MACRO" => "108 899", "EDIT" => "324 899", "ESC" => "180 748", "UPD" => "540 748", "OK" => "900 748", _ => null };
                int row = Array.FindIndex(Pad, r => r.Split(' ').Contains(k));
                App.Run("tap " + (at ?? $"{90 + 180 * Array.IndexOf(Pad[row].Split(' '), k)} {917 + 223 * row}"));
            }
        }

        static string Result => App.Macro.Result.Value.ToString();
        /// <summary>
        /// Null when the selection is not a MathValue.
        /// </summary>
        static string Selected => (MathBox.GetSelected() as MathValue)?.Value.ToString();
        /// <summary>
        /// The second child of the result's top line, which is the text the stack shows for the
        /// item.
        /// </summary>
        static string Shown(StackItem item) => ((MathResult)item.Results).TopChild.Child[1].ToString();
        /// <summary>
        /// Walks depth-first, yielding each box before its descendants.
        /// </summary>
        static IEnumerable<Box> All(Box b) => b.Child.Cast<Box>().SelectMany(All).Prepend(b);

        [Fact]
        public void MacroKeyEditsLinkedAtomsAndOkPushesTheNewEquation()
        {
            App.Start();
            App.Keys(StackBox.Digit2, StackBox.Enter, StackBox.Digit2, MathMultiply.Action);
            // In macro mode the two 2s are linked, so typing 3 replaces both and the result is 3 ×
            // 3 = 9.
            Tap("MACRO 3 NEXT");
            Assert.True(App.Macro.MacroMode);
            Assert.Equal("9", Result);
            // OK pushes the edited equation as a new item and keeps the original 4 below it.
            Tap("OK");
            Assert.False(App.Macro.MacroMode);
            Assert.Equal(2, App.Stack.Count);
            Assert.Equal("9", App.X);
        }

        [Fact]
        public void EditDoesNotLinkCancelDiscardsSplitUnlinksAndUpdateReplacesTheItem()
        {
            App.Start();
            App.Keys(StackBox.Digit2, StackBox.Enter, StackBox.Digit2, MathMultiply.Action);
            // EDIT does not link the atoms, so only the selected 2 becomes 3 and the result is 3 ×
            // 2 = 6.
            Tap("EDIT 3 NEXT");
            Assert.Equal("6", Result);
            // ESC drops the edit and leaves the original 4 in X.
            Tap("ESC");
            Assert.Equal("4", App.X);
            // SPLIT unlinks the 2s in macro mode, so again only one of them becomes 3. UPD
            // replaces the item instead of pushing a new one, so the count stays at 1.
            Tap("MACRO SPLIT 3 NEXT UPD");
            Assert.Equal(1, App.Stack.Count);
            Assert.Equal("6", App.X);
            // The enabled-key test below shows that this point types a 7; here the 7 lands in the
            // stack's console after the update.
            App.Run("tap 108 1084");
            Assert.Equal("7", App.Stack.Console.Text);
        }

        [Fact]
        public void FrozenAtomsAreSkippedTheLastCannotFreezeAndPushesStayInTheEditor()
        {
            App.Start();
            App.Keys(StackBox.Digit1, StackBox.Enter, StackBox.Digit4, MathAdd.Action, StackBox.Digit7, MathAdd.Action);
            // Three FRZ presses try to freeze all three atoms; the last one cannot freeze, so the
            // selection is left on the 7.
            Tap("EDIT FRZ FRZ FRZ");
            Assert.Equal("7", Selected);
            // Typing 0 over the 7 gives 1 + 4 + 0 = 5, and NEXT skips the frozen atoms and returns
            // to the 0.
            Tap("0 NEXT");
            Assert.Equal("0", Selected);
            Assert.Equal("5", Result);
            // After PUSH and then PUSHx, Y holds the result 5 and X holds the selected 0, while
            // macro mode stays on.
            Tap("PUSH PUSHx");
            Assert.True(App.Macro.MacroMode);
            Assert.Equal(new[] { "0", "5" }, new[] { App.X, App.Stack.PeekY.Results.Value.ToString() });
            // ESC leaves both pushed values above the original sum, so there are three items.
            Tap("ESC");
            Assert.Equal(3, App.Stack.Count);
        }

        [Fact]
        public void RecallFillsTheConsoleInItsOwnModeAndBasedAtomsTakeBasedDigits()
        {
            App.Start();
            App.Keys(StackBox.Digit7, StackBox.Enter, MathMemoryStore.MemoryStore, StackBox.Digit2, StackBox.Enter, StackBox.Digit3, MathAdd.Action);
            // RCL fills the console, NEXT commits it to the selected atom, and UPD then replaces
            // the item, giving 10.
            Tap("EDIT RCL NEXT UPD");
            Assert.Equal("10", App.X);
            App.Keys(StackBox.ModeHex, StackBox.DigitA, StackBox.Enter, StackBox.Digit5, MathAdd.Action);
            // The console draws the recalled value with the 0x prefix of hex mode.
            Tap("EDIT RCL");
            Assert.Equal("0xA", App.Macro.Console.DrawnText);
            // F replaces A, and ± makes the next atom -5, so F + -5 = 15 − 5 = 10.
            Tap("F NEXT ± NEXT UPD");
            Assert.Equal("10", App.X);
            // On a based atom, E is the hex digit rather than an exponent key, so E then 0 types
            // E0.
            Tap("EDIT E 0");
            Assert.Equal("E0", App.Macro.Console.Text);
        }

        [Fact]
        public void SolveFindsTheSelectedVariablesRootAndBeepsWithoutAVariable()
        {
            App.Start();
            App.Run("tap 1020 748", "tap 270 1363", "tap 60 748");
            App.Keys(MathSquare.Action, StackBox.Digit2, MathSubtract.Action);
            // SOLVE leaves the root in the console, which must equal √2 to nine decimal places.
            Tap("MACRO 1 NEXT SOLVE");
            Assert.Equal(Math.Sqrt(2), double.Parse(App.Macro.Console.Text), 9);
            Tap("OK");
            App.Keys(StackBox.Digit3, StackBox.Enter, StackBox.Digit4, MathAdd.Action);
            // 3 + 4 holds no variable, so the solve does not run and the console still shows 3.
            Tap("MACRO SOLVE");
            Assert.Equal("3", App.Macro.Console.Text);
            Tap("OK");
            // Builds x² − 2 together with x = √3 using MathWhere.
            App.Keys(MathVariable.ActionMaker("x"), MathSquare.Action, StackBox.Digit2, MathSubtract.Action, MathVariable.ActionMaker("x"), StackBox.Digit3, MathSqrt.Action, MathWhere.Action);
            Tap("MACRO");
            MacroBox.MacroSolve(App.Macro);                          // the 3 of x = √3 is no variable
            Assert.Equal("3", App.Macro.Console.Text);
        }

        [Fact]
        public void ATapOnAnExponentSelectsItsAtom()
        {
            // Repeats with 2^x, 10^x and e^x, each applied to 3 + 4, so that the 4 is drawn inside
            // an exponent.
            foreach (var power in new[] { Math2x.Action, Math10x.Action, MathExp.Action })
            {
                App.Start();
                App.Keys(StackBox.Digit3, StackBox.Enter, StackBox.Digit4, MathAdd.Action, power);
                Tap("MACRO NEXT");
                var four = MathBox.GetSelected();
                Tap("PREV");
                Assert.Equal("3", Selected);
                // Takes the centre of the 4's bounds in its own coordinates; the parents'
                // accumulated transform maps it to a screen point.
                float[] at = { four.Bounds.Location.X + four.Bounds.Width / 2, four.Bounds.Location.Y + four.Bounds.Height / 2 };
                four.AccumulateParentTransform()._matrix.MapPoints(at);
                // Invariant formatting keeps a decimal point in the tap command whatever the
                // current culture is.
                App.Run(FormattableString.Invariant($"tap {at[0]} {at[1]}"));
                Assert.Equal("4", Selected);
            }
        }

        [Fact]
        public void AnInstalledLayoutsNumberFormatShowsResultsAndSurvivesARestart()
        {
            Host.Exit = _ => { };
            App.Start();
            App.Keys(StackBox.Digit1, StackBox.Enter, StackBox.Digit3, MathDivide.Action);
            Assert.Equal("1/3", Shown(App.Stack.Peek));
            var doc = Path.Combine(Host.DataPath, "fix2.acronrpn");
            // Swaps the shipped numberFormat value for another one. After the install and restart,
            // 1/3 shows as 0.33 and √2 as 1.41.
            File.WriteAllText(doc, File.ReadAllText(Path.Combine(Host.AssetsPath, "layout.xml")).Replace("numberFormat=\"2063\"", "numberFormat=\"258\""));
            App.Run("open " + doc, "dialog Yes", "dialog OK", "restart");
            Assert.Equal("0.33", Shown(App.Stack.Peek));
            App.Keys(StackBox.Digit2, MathSqrt.Action);
            Assert.Equal("1.41", Shown(App.Stack.Peek));
        }

        [Fact]
        public void NumberFormatRedrawsResultsButNotBasedIntegersAndRaisesItsEvents()
        {
            App.Start();
            App.Keys(StackBox.Digit5, StackBox.Enter, StackBox.ModeHex, StackBox.DigitA, StackBox.Enter, StackBox.ModeScientific, StackBox.Digit2, MathSqrt.Action);
            // Z holds 5, Y the 10 entered in hex as A, and X holds √2.
            var (five, hex, root) = (App.Stack.PeekZ, App.Stack.PeekY, App.Stack.PeekX);
            Assert.Equal(new[] { "5", "√2" }, new[] { Shown(five), Shown(root) });
            var raised = "";
            App.Stack.DispFix += () => raised += "fix ";
            App.Stack.DispApprox += () => raised += "approx ";
            App.Stack.DispSigFig3 += () => raised += "3 ";
            App.Stack.DispEng += () => raised += "eng ";
            // Fixed with 3 redraws 5 as 5.000 and √2 as 1.414, but the hex-based integer keeps
            // showing 10.
            App.Stack.NumberFormat = MathResult.NumberFormat.Fixed | (MathResult.NumberFormat)3;
            Assert.Equal(new[] { "5.000", "10", "1.414" }, new[] { Shown(five), Shown(hex), Shown(root) });
            App.Stack.NumberFormat = MathResult.NumberFormat.Engineering | (MathResult.NumberFormat)3;
            Assert.IsType<MathEngAtom>(((MathResult)root.Results).TopChild.Child[1]);
            // Setting Fixed raised fix, approx and 3; setting Engineering then raised eng, approx
            // and 3, in that order.
            Assert.Equal("fix approx 3 eng approx 3 ", raised);
            App.Keys(StackBox.Digit1, StackBox.Decimal, StackBox.Digit0, StackBox.Enter, StackBox.Digit7, MathDivide.Action);
            // 1.0 is typed with a decimal point before dividing by 7, and Perfect with 4 shows the
            // quotient as 0.1429.
            App.Stack.NumberFormat = MathResult.NumberFormat.Perfect | (MathResult.NumberFormat)4;
            Assert.Equal("0.1429", Shown(App.Stack.Peek));
        }

        [Fact]
        public void AKeyRunsItsActionOnlyWhileEnabled()
        {
            App.Start();
            // Finds every button whose label is 7 by walking the whole screen.
            var sevens = All(App.Screen).OfType<ButtonBox>().Where(b => b.Child[0] is LabelBox l && l.Child[0].ToString() == "7").ToList();
            sevens.ForEach(b => b.Enabled = false);
            // With every 7 button disabled, the tap at the 7 key types nothing.
            App.Run("tap 108 1084");
            Assert.Equal("", App.Stack.Console.Text);
            sevens.ForEach(b => b.Enabled = true);
            App.Run("tap 108 1084");
            Assert.Equal("7", App.Stack.Console.Text);
        }
    }
}
