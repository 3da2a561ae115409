/*
 * Starts the app, pushes 42, has the app draw its screen to a PNG in the host's data folder, and
 * checks the picture is not blank.
 */
using SkiaSharp;
using Xunit;

namespace RPNCalculator.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheScreenAndDrawsKeypadAndStack()
        {
            App.Start();
            Assert.True(App.View.Loaded);
            App.Keys(StackBox.Digit4, StackBox.Digit2, StackBox.Enter);
            var png = Path.Combine(Android.App.Host.DataPath, "screen.png");
            App.Run("draw " + png);

            using var bitmap = SKBitmap.Decode(png);
            var colours = new HashSet<SKColor>();
            // Sampling every seventh pixel keeps the loop short; more than 10 distinct colours
            // means keypad and stack were drawn, not a plain fill.
            for (int y = 0; y < bitmap.Height; y += 7)
                for (int x = 0; x < bitmap.Width; x += 7) colours.Add(bitmap.GetPixel(x, y));
            Assert.True(colours.Count > 10);
            Assert.Equal("42", App.X);
        }
    }
}
