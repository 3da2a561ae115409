/*
 * Drives the app with the App.Run commands tap, hold, drag and key, which take screen coordinates
 * or hardware key names with optional shift or ctrl, and checks the console, stack, scroll offset
 * and selection they leave.
 */
using Xunit;

namespace RPNCalculator.Tests
{
    // Screen 1080x1920: tabs at y 748 (int at x 540); the 123 page has 6 rows of 5 keys, rows at y 899, 1085, 1270, 1456, 1641, 1827.
    public class TouchAndKeyTests
    {
        [Fact]
        public void TapsRunKeysAndAHoldRunsOnlyTheLongPressAction()
        {
            App.Start();
            // The two taps on the second row type 7 and 8; holding the first key again runs only
            // its long-press action, so the console still reads 78.
            App.Run("tap 108 1085", "tap 324 1085", "hold 108 1085");
            Assert.Equal("78", App.Stack.Console.Text);
            // The bottom-right key pushes the console, making 78 X.
            App.Run("tap 972 1827");
            Assert.Equal("78", App.X);
            // A hold on the right key of the second row empties the stack.
            App.Run("hold 972 1085");
            Assert.Equal(0, App.Stack.Count);
        }

        [Fact]
        public void DragScrollsTheStackAndTapSelectsAnItem()
        {
            App.Start();
            for (int i = 0; i < 12; i++) App.Keys(StackBox.Digit7, StackBox.Enter);
            // Dragging down 300 pixels scrolls the twelve items by 300, and a drag selects
            // nothing.
            App.Run("drag 540 200 540 500");
            Assert.Equal(300, App.Stack.ScrollOffset);
            Assert.Null(StackItem.GetSelected());
            // A tap near the left edge selects the item under y 300; a tap in the middle then
            // clears the selection.
            App.Run("tap 30 300");
            var selected = StackItem.GetSelected();
            Assert.InRange(300, selected.Top, selected.Bottom);
            App.Run("tap 540 300");
            Assert.Null(StackItem.GetSelected());
            // Dragging up 400 from offset 300 would give −100, so the offset stops at 0.
            App.Run("drag 540 500 540 100");
            Assert.Equal(0, App.Stack.ScrollOffset);
        }

        [Fact]
        public void HardwareKeysAsOnKeyUpMapsThem()
        {
            App.Start();
            // 1.5E2 ENTER 4 × gives 150·4 = 600.
            App.Run("key Num1", "key Period", "key Num5", "key E", "key Num2", "key Enter", "key Num4", "key NumpadMultiply");
            Assert.Equal(600, App.Stack.Peek.Results.Value.approximate);
            // Shift+Minus negates the 8 and Shift+Equals adds: 600 − (−8) = 608, 608/2 = 304, 304
            // + 6 = 310.
            App.Run("key Num8", "key Minus shift", "key Minus", "key Num2", "key Slash", "key Num6", "key Equals shift");
            Assert.Equal(310, App.Stack.Peek.Results.Value.approximate);
            // Ctrl+Z takes the stack back to the two items before the addition, and DpadUp selects
            // X.
            App.Run("key Z ctrl", "key DpadUp");
            Assert.Equal(2, App.Stack.Count);
            Assert.Same(App.Stack.Peek, StackItem.GetSelected());
            // Del removes the last typed 9.
            App.Run("key Num9", "key Num9", "key Del");
            Assert.Equal("9", App.Stack.Console.Text);
            // ForwardDel empties the console and Ctrl+Del empties the stack.
            App.Run("key ForwardDel", "key Del ctrl");
            Assert.Equal("", App.Stack.Console.Text);
            Assert.Equal(0, App.Stack.Count);
        }
    }
}
