/*
 * xUnit tests that drive the calculator through App.Start and App.Keys, pressing StackBox actions
 * as a user would, then read back the console text, the stack count, X and the selected item. Each
 * test calls App.Start first, so it does not depend on the stack left by another test. The two
 * helpers read the console text and the shown form of an item's result, which the mode test
 * compares across display modes.
 */
using Xunit;
using static RPNCalculator.StackBox;

namespace RPNCalculator.Tests
{
    public class StackTests
    {
        static string Console => App.Stack.Console.Text;
        /// <summary>
        /// Casts the item's Results to MathResult and takes the second child of its top child; an
        /// item whose Results is another type makes the cast throw.
        /// </summary>
        static string Shown(StackItem item) => ((MathResult)item.Results).TopChild.Child[1].ToString();

        [Fact]
        public void EntryAndStackJob()
        {
            App.Start();
            // 12 ENTER 3 + ENTER: the sum 15 is pushed and the last ENTER duplicates it, so two
            // items remain with X equal to 15.
            App.Keys(Digit1, Digit2, Enter, Digit3, MathAdd.Action, Enter);
            Assert.Equal(2, App.Stack.Count);
            Assert.Equal("15", App.X);
            // Backspace removes the copy, and Explode splits the sum back into its operands 12 and
            // 3, in stack child order.
            App.Keys(Backspace, Explode);
            Assert.Equal(new[] { "12", "3" }, App.Stack.Child.OfType<StackItem>().Select(i => i.Results.Value.ToString()));
            // Two UpArrow presses select an item; ClearStack then empties the stack and leaves
            // nothing selected.
            App.Keys(UpArrow, UpArrow, ClearStack);
            Assert.Equal(0, App.Stack.Count);
            Assert.Null(StackItem.GetSelected());
        }

        [Fact]
        public void ConsoleDigitsDecimalEEAndBackspace()
        {
            App.Start();
            // Leading zeros are dropped and the second Decimal is ignored, so 0 0 5 . . 2 shows as
            // 5.2.
            App.Keys(Digit0, Digit0, Digit5, StackBox.Decimal, StackBox.Decimal, Digit2);
            Assert.Equal("5.2", Console);
            // A second EE is ignored too, and negation while the exponent is being typed flips the
            // exponent's sign, not the mantissa's.
            App.Keys(EE, EE, Digit0, Digit3, MathNegation.Action);
            Assert.Equal("5.2E-3", Console);
            // Clear empties the console, and a Decimal typed first gets a leading 0, giving 0.5.
            App.Keys(Backspace, Backspace, Clear, StackBox.Decimal, Digit5);
            Assert.Equal("0.5", Console);
            // EE on an empty console starts from a mantissa of 1, so EE 2 ENTER pushes 1E2,
            // approximately 100.
            App.Keys(Clear, EE, Digit2, Enter);
            Assert.Equal(100, App.Stack.Peek.Results.Value.approximate);
            App.Keys(Digit1, Digit2, EE);
            // EE after 12 adds .0 to the mantissa before the exponent marker.
            Assert.Equal("12.0E", Console);
            // After ENTER on the empty exponent the count is still one, the same as after the
            // earlier push of 100.
            App.Keys(Enter);
            Assert.Equal(1, App.Stack.Count);
        }

        [Fact]
        public void EnsureParametersRefusesTooFewOrWrongItems()
        {
            App.Start();
            int failures = 0;
            // Counts each time EnsureParametersFailure is raised.
            App.Stack.EnsureParametersFailure += () => failures++;
            // With only 7 in the console, add lacks a second operand: the 7 is pushed, the console
            // cleared and one failure counted.
            App.Keys(Digit7, MathAdd.Action);
            Assert.Equal(1, App.Stack.Count);
            Assert.Equal("", Console);
            // MathAddPercentage refuses the plain numbers 7 and 2; the 2 is pushed and a second
            // failure counted.
            App.Keys(Digit2, MathAddPercentage.Action);
            Assert.Equal(2, App.Stack.Count);
            Assert.Equal("2", App.X);
            Assert.Equal(2, failures);
            // Called directly with 3 and a final true, it returns false without raising the event,
            // so failures stays at 2.
            Assert.False(App.Stack.EnsureParameters(3, null, true));
            Assert.Equal(2, failures);
        }

        [Fact]
        public void PopSetsLastXAndPopFalseDoesNot()
        {
            App.Start();
            App.Keys(Digit1, Enter, Digit2, Enter, Digit3);
            // The 3 still in the console is what Pop returns, and it becomes LastX.
            var x = App.Stack.Pop();
            Assert.Equal("3", x.Results.Value.ToString());
            Assert.Same(x, App.Stack.LastX);
            // Pop(false) removes the next item but leaves LastX as it was.
            App.Stack.Pop(false);
            Assert.Same(x, App.Stack.LastX);
        }

        [Fact]
        public void ModeSwitchChangesHowAnIntegerShows()
        {
            App.Start();
            // In Dec mode the item shows only 10; the A key and the trailing Decimal and EE leave
            // no trace in what Shown reads.
            App.Keys(ModeDec, DigitA, Digit1, Digit0, StackBox.Decimal, EE, Enter);
            Assert.Equal("10", Shown(App.Stack.Peek));
            // Switching to Hex and then Scientific leaves the earlier integer shown as 10, while
            // the 1 typed in Hex becomes X.
            App.Keys(ModeHex, Digit1, ModeScientific);
            Assert.Equal("10", Shown(App.Stack.PeekY));
            Assert.Equal("1", App.X);
        }

        [Fact]
        public void ArrowsMoveTheSelectionAndEnterDuplicates()
        {
            App.Start();
            // UpArrow on an empty stack selects nothing.
            App.Keys(UpArrow);
            Assert.Null(StackItem.GetSelected());
            App.Keys(Digit1, Enter, Digit2, Enter, Enter);
            Assert.Equal(3, App.Stack.Count);
            // The first UpArrow selects X and the second Y; RightArrow picks the item's Result
            // part.
            App.Keys(UpArrow, UpArrow, RightArrow);
            Assert.Same(App.Stack.PeekY, StackItem.GetSelected());
            Assert.Equal(StackItem.SelectedSubItemTypeEnum.Result, StackItem.GetSelected().SelectedSubItemType);
            // After up, up, down the selection is back on Y, and LeftArrow switches its part to
            // Equation.
            App.Keys(UpArrow, UpArrow, DownArrow, LeftArrow);
            Assert.Same(App.Stack.PeekY, StackItem.GetSelected());
            Assert.Equal(StackItem.SelectedSubItemTypeEnum.Equation, StackItem.GetSelected().SelectedSubItemType);
            // Typing a digit drops the selection.
            App.Keys(Digit4);
            Assert.Null(StackItem.GetSelected());
        }
    }
}
