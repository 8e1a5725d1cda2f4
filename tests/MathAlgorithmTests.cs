/*
 * Checks the divisor and multiple helpers and the size fitting in MathAlgorithm, using small round
 * numbers whose results can be worked out by hand.
 */
using System.Drawing;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class MathAlgorithmTests
    {
        [Fact]
        public void DivisorMultipleAndFittedSizes()
        {
            int gcd, lcm;
            // gcd(18,12) = 6 and lcm(4,6) = 12, both returned through out parameters.
            MathAlgorithm.GreatestComDivisor(18, 12, out gcd);
            MathAlgorithm.LeastComMultiple(4, 6, out lcm);
            Assert.Equal(6, gcd);
            Assert.Equal(12, lcm);

            // 400 by 200 into 100 by 100 scales by 1/4 to 100 by 50. The rectangle form centres it
            // at y = (100 - 50) / 2 = 25; for the tall 200 by 400 the offset moves to x = 25.
            Assert.Equal(new SizeF(100, 50), MathAlgorithm.GetFitSize(new SizeF(400, 200), new SizeF(100, 100)));
            Assert.Equal(new RectangleF(0, 25, 100, 50), MathAlgorithm.GetFitSizeRectF(new SizeF(400, 200), new SizeF(100, 100)));
            Assert.Equal(new RectangleF(25, 0, 50, 100), MathAlgorithm.GetFitSizeRectF(new SizeF(200, 400), new SizeF(100, 100)));
            // Fixing the width at 100 gives 100 by 50, and fixing the height at 100 gives 200 by
            // 100; each keeps the 2:1 ratio.
            Assert.Equal(new SizeF(100, 50), MathAlgorithm.ConstrainProportions(new SizeF(400, 200), 100, MathAlgorithm.Dimensions.Width));
            Assert.Equal(new SizeF(200, 100), MathAlgorithm.ConstrainProportions(new SizeF(400, 200), 100, MathAlgorithm.Dimensions.Height));
        }

        [Fact]
        public void GetFewSizeKeepsTheRatioAboveOrWithinTheReference()
        {
            Size bigger, smaller;
            MathAlgorithm.GetFewSize(new Size(400, 300), out bigger, new Size(100, 100), true);
            MathAlgorithm.GetFewSize(new Size(400, 300), out smaller, new Size(100, 100), false);

            // Both results keep 4:3. With false, 100 by 75 fits inside the 100 by 100 reference;
            // with true, 136 by 102 goes beyond it on both sides (136 / 102 = 4 / 3).
            Assert.Equal(new Size(136, 102), bigger);
            Assert.Equal(new Size(100, 75), smaller);
        }
    }
}
