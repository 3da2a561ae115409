/*
 * Tests the statistics keys: pairs go into a statistics store with Σ+, each stat key pushes a
 * value onto the stack, and the regression keys compute a fit that the LinReg and prediction keys
 * then read. N makes an action that sets the console text, so several-digit numbers go in as one
 * step, and Stat presses a key and returns X's approximate value. The expected numbers are worked
 * out in the comments from the pairs (1,3) (2,5) (4,9) (5,12).
 */
using System.Linq;
using Xunit;

namespace RPNCalculator.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// Returns a StackAction that writes the text straight into the console instead of typing
        /// digits.
        /// </summary>
        static StackBox.StackAction N(string text) => s => s.Console.Text = text;
        static double XValue => App.Stack.Peek.Results.Value.approximate;

        /// <summary>A fresh start with cleared statistics and the pairs (1,3) (2,5) (4,9) (5,12) entered with Σ+ (y, ENTER, x, Σ+).</summary>
        static void StartWithPairs()
        {
            App.Start();
            AppendPairs((1, 3), (2, 5), (4, 9), (5, 12));
            // ClearStack empties only the stack; the pairs stay in the statistics store for the
            // stat keys.
            App.Keys(StackBox.ClearStack);
        }

        /// <summary>Clears the statistics and enters the pairs with Σ+ (y, ENTER, x, Σ+).</summary>
        static void AppendPairs(params (int x, int y)[] pairs)
        {
            App.Keys(MathStatistics.ClearStatistics);
            foreach (var (x, y) in pairs)
                App.Keys(N(y.ToString()), StackBox.Enter, N(x.ToString()), MathStatistics.AppendXY);
        }

        static double Stat(StackBox.StackAction action)
        {
            App.Keys(action);
            return XValue;
        }

        [Fact]
        public void PairsGiveCountsMeansMediansDeviationsAndALinearFitThatSurviveARestart()
        {
            StartWithPairs();
            // Reading the results after a restart checks that the pairs are kept across it.
            App.Run("restart");
            Assert.Equal(4, Stat(MathStatistics.StatCount));
            // Σxy = 1·3 + 2·5 + 4·9 + 5·12 = 3 + 10 + 36 + 60 = 109.
            Assert.Equal(109, Stat(MathStatistics.StatSumXY));
            // Mean y = (3+5+9+12)/4 = 29/4 = 7.25; the median of x values 1, 2, 4, 5 is (2+4)/2 =
            // 3.
            Assert.Equal(7.25, Stat(MathStatistics.StatMeanY), 12);
            Assert.Equal(3, Stat(MathStatistics.StatMedianX), 12);
            // Mean x is 3 and the squared deviations sum to 4+1+1+4 = 10, so the population
            // deviation is √(10/4) = √2.5 and the sample deviation √(10/3).
            Assert.Equal(System.Math.Sqrt(2.5), Stat(MathStatistics.StatStandardDevX), 12);
            Assert.Equal(System.Math.Sqrt(10 / 3.0), Stat(MathStatistics.StatSampleStandardDevX), 12);
            // Weighted mean is Σxy/Σy = 109/29, x weighted by y.
            Assert.Equal(109 / 29.0, Stat(MathStatistics.StatWeightedMean), 12);
            Assert.Equal(12, Stat(MathStatistics.StatMaxY));
            App.Keys(MathStatistics.CalcLinearRegression);
            // With Sxy = 22 and Sxx = 10 the slope B is 2.2, and the intercept A is 7.25 − 2.2·3 =
            // 0.65.
            Assert.Equal(0.65, Stat(MathStatistics.StatLinRegA), 12);
            Assert.Equal(2.2, Stat(MathStatistics.StatLinRegB), 12);
            // R² = Sxy²/(Sxx·Syy) = 484/(10·48.75) = 48.4/48.75.
            Assert.Equal(48.4 / 48.75, Stat(MathStatistics.StatLinRegRSquared), 12);
            // Prediction at x = 3 gives 0.65 + 2.2·3 = 7.25; the inverse at y = 7 gives (7 −
            // 0.65)/2.2 = 6.35/2.2.
            Assert.Equal(7.25, Stat(s => { s.Console.Text = "3"; MathStatistics.StatRegressionWhere(s); }), 12);
            Assert.Equal(6.35 / 2.2, Stat(s => { s.Console.Text = "7"; MathStatistics.StatRegressionWhereInverse(s); }), 12);
            // AppendPairs clears first, so only these three pairs on a line of slope −1 remain and
            // r is exactly −1.
            AppendPairs((1, 3), (2, 2), (3, 1));
            App.Keys(MathStatistics.CalcLinearRegression);
            Assert.Equal(-1, Stat(MathStatistics.StatLinRegR), 12);
            // The exponential fit of the same falling data also gives a negative r.
            App.Keys(MathStatistics.CalcExponentialRegression);
            Assert.True(Stat(MathStatistics.StatLinRegR) < 0);
        }

        [Fact]
        public void RemovingAndClearingDataFreezesOlderResults()
        {
            StartWithPairs();
            // StatCount pushes 4 before (1,3) is removed; RemoveXY leaves its operands on the
            // stack.
            App.Keys(MathStatistics.StatCount, N("3"), StackBox.Enter, N("1"), MathStatistics.RemoveXY);
            App.Keys(MathStatistics.StatCount, N("4"), StackBox.Enter, N("1"), MathStatistics.RemoveXY);   // (1,4) is no pair
            // Removing (1,4), which is not stored, leaves the count at 3.
            Assert.Equal(3, Stat(MathStatistics.StatCount));
            App.Keys(MathStatistics.ClearStatistics);
            Assert.Equal(0, Stat(MathStatistics.StatCount));
            // The stack reads count 4, the pair 3 and 1, count 3, the pair 4 and 1, count 3, count
            // 0; later removals and the clear leave older results unchanged.
            Assert.Equal(new double[] { 4, 3, 1, 3, 4, 1, 3, 0 }, App.Stack.Child.OfType<StackItem>().Select(i => i.Results.Value.approximate));
        }

        [Fact]
        public void FitsOfASinglePairGiveNaN()
        {
            StartWithPairs();
            AppendPairs((1, 3));
            // With one pair the spread is zero, so r comes out NaN for each of the four fits.
            foreach (var fit in new[] { MathStatistics.CalcLinearRegression, MathStatistics.CalcLogarithmicRegression, MathStatistics.CalcPowerRegression, MathStatistics.CalcExponentialRegression })
            {
                App.Keys(fit);
                Assert.True(double.IsNaN(Stat(MathStatistics.StatLinRegR)));
            }
        }

        [Fact]
        public void StackDataRunsFromXUpToTheSelectedItem()
        {
            StartWithPairs();
            App.Keys(N("1"), StackBox.Enter, N("3"), StackBox.Enter, N("8"), StackBox.Enter, N("20"), StackBox.Enter);
            // Three UpArrows select the third item from X, so CalculateStatistics takes 20, 8 and
            // 3 and leaves out 1: count 3, sum 31, median 8.
            App.Keys(StackBox.UpArrow, StackBox.UpArrow, StackBox.UpArrow, MathStatistics.CalculateStatistics);
            Assert.Equal(3, Stat(MathStatistics.StatCount));
            Assert.Equal(31, Stat(MathStatistics.StatSumX));
            Assert.Equal(8, Stat(MathStatistics.StatMedianX));
        }

        [Fact]
        public void CurvedFitsPredictBothWays()
        {
            StartWithPairs();
            // Runs the fit, puts x (or y for the inverse) in the console, runs the prediction and
            // returns X.
            double Predict(StackBox.StackAction fit, string x, bool inverse)
            {
                App.Keys(fit, N(x), inverse ? MathStatistics.StatRegressionWhereInverse : MathStatistics.StatRegressionWhere);
                return XValue;
            }
            Assert.Equal(6.344227580643, Predict(MathStatistics.CalcExponentialRegression, "3", false), 9);
            Assert.Equal(3.292719653807, Predict(MathStatistics.CalcExponentialRegression, "7", true), 9);
            Assert.Equal(7.365140490033, Predict(MathStatistics.CalcPowerRegression, "3", false), 9);
            Assert.Equal(2.824982488702, Predict(MathStatistics.CalcPowerRegression, "7", true), 9);
            Assert.Equal(8.193873264524, Predict(MathStatistics.CalcLogarithmicRegression, "3", false), 9);
            Assert.Equal(2.400073820701, Predict(MathStatistics.CalcLogarithmicRegression, "7", true), 9);
        }
    }
}
