/*
 * Checks layout documents in two ways. First, every public static stack or macro action in the
 * RPNCalculator namespace must be bound to a key of the shipped layout.xml. Second, a small custom
 * layout must install and work after a restart. Its drawing is checked by reading pixels, its keys
 * by tapping points and reading X, and its foldaway by writing the pane state as XML.
 */
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using SkiaSharp;
using Xunit;

namespace RPNCalculator.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void EveryActionOfTheCodeIsBoundToAKeyOfTheShippedLayout()
        {
            App.Start();
            var code = typeof(StackBox).Assembly;
            // Collects the objects named by each button's action and longPressAction of the form
            // Type.Field, resolved by reflection. Values without exactly one dot, such as ids of
            // functions defined in the document, are left out.
            var bound = XDocument.Load(Path.Combine(Host.AssetsPath, "layout.xml")).Descendants("button")
                .SelectMany(b => new[] { (string)b.Attribute("action"), (string)b.Attribute("longPressAction") })
                .Where(a => a != null && a.Count(c => c == '.') == 1)
                .Select(a => code.GetType("RPNCalculator." + a.Split('.')[0]).GetField(a.Split('.')[1]).GetValue(null)).ToHashSet();
            // Reports as Type.Field every public static action field declared in the namespace
            // whose value is not in that set.
            var unbound = code.GetTypes().Where(t => t.Namespace == "RPNCalculator")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(f => f.FieldType == typeof(StackBox.StackAction) || f.FieldType == typeof(MacroBox.MacroAction))
                .Where(f => !bound.Contains(f.GetValue(null))).Select(f => f.DeclaringType.Name + "." + f.Name);
            Assert.Empty(unbound);
        }

        /// <summary>
        /// A foldaway holds the stack and two power keys, above a panel with two pages of buttons.
        /// The behaviour shows page b when pane sq is expanded. The values define the constant two,
        /// the function twice (x² · 2) and the subroutine dbl (Enter, then add).
        /// </summary>
        const string Layout = @"<root><appearance>
<font ID='r' family='Roboto' style='regular' size='20'/>
<brush ID='b'><color value='FF000000'/></brush>
<pen ID='p' size='1'><color value='FFFFFFFF'/></pen>
<style ID='s' padding='2'><normalFont ref='r'/><forePen size='1'><color value='FFFFFFFF'/></forePen><backBrush ref='b'/><scale/></style>
<style ID='k' ref='s'><backBrush><color value='FF3C3C3C'/></backBrush></style>
</appearance>
<layout style='k'><array alignment='vertical'>
<foldaway ID='f' alignment='bottom' size='0.5'>
<stack equationStyle='s' resultsStyle='s' consoleStyle='s' highlightBrush='b' scrollbarBrush='b' highlightPen='p' dividerPen='p'/>
<button ID='sq' size='0.5' action='MathSquare.Action' label='x²'/>
<button ID='cu' size='0.5' action='MathCube.Action' label='x³'/>
</foldaway>
<panel ID='keys'>
<array ID='a' alignment='horizontal'>
<button action='twice' label='2x²'/>
<button action='dbl' label='dbl'/>
<button onFoldaway='f' togglePane='sq' label='fold'/>
<button onPanel='keys' activatePane='b' label='more'/>
</array>
<array ID='b' alignment='horizontal'>
<button constant_push='two' label='2'/>
<button onPanel='keys' activatePane='a' label='back'/>
</array>
</panel>
</array></layout>
<behavior><foldaway ref='f' event='expanded' pane='sq'><panel ref='keys' pane='b'/></foldaway></behavior>
<values>
<constant ID='two' label='2' integer='2'/>
<function ID='twice' label='f' parameters='1'><MathSquare.Action/><constant_push ref='two'/><MathMultiply.Action/></function>
<subroutine ID='dbl' parameters='1'><StackBox.Enter/><MathAdd.Action/></subroutine>
</values></root>";

        [Fact]
        public void ALayoutDocumentDefinesStylesPanelsFoldawaysBehavioursFunctionsAndSubroutines()
        {
            Host.Exit = status => { };
            App.Start();
            var doc = Path.Combine(Host.DataPath, "small.acronrpn");
            File.WriteAllText(doc, Layout);
            // The draw command renders the restarted screen to a PNG next to the document.
            App.Run("open " + doc, "dialog Yes", "dialog OK", "restart", "draw " + doc + ".png");
            using (var screen = SKBitmap.Decode(doc + ".png"))
            {
                // Black comes from brush b on the stack, and a green of 0x3C from the k style's
                // background.
                Assert.Equal(SKColors.Black, screen.GetPixel(540, 300));
                Assert.Equal(0x3C, screen.GetPixel(30, 1000).Green);
            }

            App.Keys(StackBox.Digit3);
            // Four buttons share the 1080-pixel width, so page a's centres are at 135, 405, 675
            // and 945; twice turns 3 into 3² · 2 = 18.
            App.Run("tap 135 1440");
            Assert.Equal("18", App.X);
            Assert.IsType<MathCustomFunction>(App.Stack.Peek.Equation);
            // dbl duplicates X and adds, giving 18 + 18 = 36 as a MathAdd equation.
            App.Run("tap 405 1440");
            Assert.Equal("36", App.X);
            Assert.IsType<MathAdd>(App.Stack.Peek.Equation);
            App.Run("tap 945 1440", "tap 135 1440", "tap 810 1440", "tap 540 600");
            Assert.Equal("2", App.X);
            App.Run("tap 675 1440", "tap 540 600");
            Assert.Equal("4", App.X);
            App.Run("tap 135 1440");
            Assert.Equal("2", App.X);
            Assert.Equal(3, App.Stack.Count);

            // Single also checks that the layout made exactly one foldaway.
            var fold = Boxes(App.Screen).OfType<FoldawayBox>().Single();
            string Panes()
            {
                var text = new System.Text.StringBuilder();
                // Write emits the state of every pane as attributes of one element named f.
                using (var writer = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true })) fold.Write("f", writer);
                return text.ToString();
            }
            // Collapsing first gives each toggle a known starting state.
            fold.CollapseAll();
            fold.TogglePane("sq");
            fold.TogglePane("cu");                                   // not stacking: a later pane shows alone
            Assert.Equal("<f sq=\"false\" cu=\"true\" />", Panes());
            // ToggleSolo shows sq alone and hides cu; a second call hides sq as well.
            fold.ToggleSolo("sq");
            Assert.Equal("<f sq=\"true\" cu=\"false\" />", Panes());
            fold.ToggleSolo("sq");
            Assert.Equal("<f sq=\"false\" cu=\"false\" />", Panes());
        }

        /// <summary>
        /// Walks depth-first, yielding each box before its descendants.
        /// </summary>
        static IEnumerable<Box> Boxes(Box b) => b.Child.Cast<Box>().SelectMany(Boxes).Prepend(b);
    }
}
