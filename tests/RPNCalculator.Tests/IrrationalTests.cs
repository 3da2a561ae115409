using IrrationalNumber;
using Xunit;

namespace RPNCalculator.Tests
{
    public class IrrationalTests
    {
        static Irrational Int(long value) => IrrationalInteger.Create(value);

        [Fact]
        public void FractionsAddExactly()
        {
            var sum = IrrationalRational.Create(1, 3) + IrrationalRational.Create(1, 6);
            Assert.True(sum == IrrationalRational.Create(1, 2));
            Assert.IsNotType<IrrationalApproximate>(sum);
        }

        [Fact]
        public void SquareRootsSimplify()
        {
            Assert.True(Int(8).Sqrt() == IrrationalSqrt.Create(2, 1, 2));
            Assert.True(Int(-4).Sqrt() == IrrationalComplex.Create(Irrational.Zero, Int(2)));
        }
    }
}
