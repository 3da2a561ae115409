/*
 * Exercises saving, sharing and opening calculator documents through the App test driver. Keys and
 * scripted commands such as open, dialog, pick and restart drive the program, and the tests read
 * back the stack, variables, dialogs and host hooks. The pause test zeroes the variables after
 * saving, so its checks only pass if a new start restores them. The share test captures intents
 * through Host.ActivityStarted, and the layout test records exit codes through Host.Exit. The last
 * test opens unreadable documents and checks that the stack is left as it was.
 */
using Android.App;
using Android.Content;
using IrrationalNumber;
using RPNCalculatorHost;
using Xunit;

namespace RPNCalculator.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void PauseSavesAndANewStartRestoresStackFormatAndVariables()
        {
            App.Start();
            App.Keys(StackBox.Digit7, MathVariableStore.ActionMaker("x"), StackBox.Digit1, StackBox.Enter, StackBox.Digit3, MathDivide.Action, MathVariableStore.ActionMaker("y"), StackBox.Digit5, StackBox.Enter);
            // Sets a format other than the default, so the check after the new start shows it came
            // from the saved state; it is expected back as 0x203.
            App.Stack.NumberFormat = MathResult.NumberFormat.Scientific | (MathResult.NumberFormat)3;
            App.Run("pause");
            // Zeroing both variables after the pause means the later checks of 7 and 1/3 can only
            // pass if Program.Start reloads the saved values.
            MathVariable.UpdateVariable("x", IrrationalInteger.Create(0));
            MathVariable.UpdateVariable("y", IrrationalInteger.Create(0));
            Program.Start(null);

            // The keys entered three items, 7, 1 ÷ 3 and 5, with 5 entered last and so in X.
            Assert.Equal(3, App.Stack.Count);
            Assert.Equal("5", App.X);
            Assert.Equal((MathResult.NumberFormat)0x203, App.Stack.NumberFormat);
            Assert.Equal("7", MathVariable.GetValue("x").ToString());
            Assert.Equal("1/3", MathVariable.GetValue("y").ToString());
        }

        [Fact]
        public void ShareSendsTheStackAsADocumentThatOpensMergedDiscardedOrCancelled()
        {
            Intent chooser = null;
            // Keeps the last intent handed to the host, so both the share chooser and, later, the
            // open-document picker can be inspected.
            Host.ActivityStarted += (intent, request) => chooser = intent;
            App.Start();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // dates as 11.12.2026
            // The culture is restored in finally, so a failing share cannot leave de-DE set for
            // other tests.
            try { App.Keys(StackBox.Digit4, StackBox.Enter, StackBox.Share); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            // Single() also checks that the share wrote exactly one .acronrpn file into the cache
            // directory.
            var doc = Directory.GetFiles(Path.Combine(Host.DataPath, "cache"), "*.acronrpn").Single();
            var send = (Intent)chooser.Extras.Get(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionSend, send.Action);
            Assert.Equal(doc, ((Android.Net.Uri)send.Extras.Get(Intent.ExtraStream)).Path);

            // The stack is not empty, so opening asks whether to merge; Merge adds the document's
            // one item to the current one, giving two.
            App.Run("open " + doc);
            Assert.Equal("Merge?", Program.OpenDialog.Title);
            App.Run("dialog Merge");
            Assert.Equal(2, App.Stack.Count);
            App.Run("open " + doc, "dialog Cancel");
            Assert.Equal(2, App.Stack.Count);
            App.Keys(StackBox.OpenFile);
            Assert.Equal(Intent.ActionOpenDocument, chooser.Action);
            // Discard replaces the stack with the document's contents, leaving its single item.
            App.Run("pick " + doc, "dialog Discard");
            Assert.Equal(1, App.Stack.Count);
        }

        [Fact]
        public void ALayoutDocumentIsInstalledAfterAskingAndTheAppExitsToUseItNextStart()
        {
            var exits = new List<int>();
            Host.Exit = exits.Add;
            App.Start();
            var doc = Path.Combine(Host.DataPath, "layout.acronrpn");
            // Builds a layout document from the shipped layout with the ClearStack key's action
            // replaced by squaring, so a later tap can prove that the new layout is in use.
            File.WriteAllText(doc, File.ReadAllText(Path.Combine(Host.AssetsPath, "layout.xml")).Replace("StackBox.ClearStack", "MathSquare.Action"));
            App.Run("open " + doc);
            Assert.Equal("Change Layouts?", Program.OpenDialog.Title);
            App.Run("dialog No", "open " + doc, "key Back");       // the back key answers No
            Assert.True(App.View.Loaded);
            Assert.Null(Program.OpenDialog);
            // Yes installs the layout but does not exit yet; the exit with status 0 comes only
            // once the Success dialog is dismissed with OK.
            App.Run("open " + doc, "dialog Yes");
            Assert.Empty(exits);
            Assert.Equal("Success", Program.OpenDialog.Title);
            App.Run("dialog OK");
            Assert.Equal(new[] { 0 }, exits);

            App.Run("restart");
            App.Keys(StackBox.Digit4);
            // After the restart, this point must hit the key that now squares, so 4 becomes 16.
            App.Run("tap 750 1820");
            Assert.Equal("16", App.X);
        }

        /// <summary>
        /// Each case gives the document text and the start of the expected message: text that is
        /// not XML, a version newer than supported, and an old deprecated version.
        /// </summary>
        [Theory]
        [InlineData("not xml", "Failed to open document\n\n")]
        [InlineData("<root version=\"9\" backwardCompatible=\"9\"><stack/></root>", "Document version is newer")]
        [InlineData("<root version=\"2\"><stack/></root>", "Document version has been deprecated")]
        public void ADocumentThatCannotBeReadFailsToOpenAndKeepsTheStack(string text, string message)
        {
            App.Start();
            App.Keys(StackBox.Digit4, StackBox.Enter);
            var doc = Path.Combine(Host.DataPath, "bad.acronrpn");
            File.WriteAllText(doc, text);
            App.Run("open " + doc);
            // A document that parses may first ask to merge, because the stack holds the 4;
            // Discard lets the open go on to its failure.
            if (Program.OpenDialog.Title == "Merge?") App.Run("dialog Discard");
            Assert.Equal("Failed to open document", Program.OpenDialog.Title);
            Assert.StartsWith(message, Program.OpenDialog.Message);
            App.Run("dialog OK");
            Assert.Equal("4", App.X);
        }
    }
}
