/*
 * Checks the outline of opaque pixels from ImageUtility, through the bounds and point count of the
 * returned path, and checks its grey conversion. Both run on small bitmaps painted pixel by pixel.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class ImageUtilityTests
    {
        [Fact]
        public void GetOpaqueBorderOutlinesTheOpaquePixels()
        {
            Bitmap image = new Bitmap(12, 12, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(image))
            {
                // Fills pixels 2 to 7 across and 3 to 8 down. The expected bounds run from the
                // first to the last of them: 5 wide and 5 tall.
                g.FillRectangle(Brushes.Red, 2, 3, 6, 6);
            }

            Assert.Equal(new RectangleF(2, 3, 5, 5), ImageUtility.GetOpaqueBorder(image).GetBounds());
            // A new ARGB bitmap is fully transparent, so the outline has no points.
            Assert.Equal(0, ImageUtility.GetOpaqueBorder(new Bitmap(5, 5, PixelFormat.Format32bppArgb)).PointCount);
            // GetPixel reports alpha 255 on a 24-bit image, so with threshold 255 the whole 5 by 4
            // image is expected in the bounds.
            Assert.Equal(new RectangleF(0, 0, 5, 4), ImageUtility.GetOpaqueBorder(new Bitmap(5, 4, PixelFormat.Format24bppRgb), 255).GetBounds());
        }

        [Fact]
        public void GetOpaqueBorderTakesEachBlockOfRowsAsAFigure()
        {
            Bitmap image = new Bitmap(10, 10, PixelFormat.Format32bppArgb);
            // Alpha 100 at (1,1) and (1,2); opaque red at (2,5), (6,6) and (4,8).
            image.SetPixel(1, 1, Color.FromArgb(100, 0, 0, 0));
            image.SetPixel(1, 2, Color.FromArgb(100, 0, 0, 0));
            image.SetPixel(2, 5, Color.Red);
            image.SetPixel(6, 6, Color.Red);
            image.SetPixel(4, 8, Color.Red);

            // Under the default threshold the alpha-100 pixels are left out, and the bounds span x
            // 2 to 6 over rows 5 and 6. (4,8), below the empty row 7, falls outside them.
            Assert.Equal(new RectangleF(2, 5, 4, 1), ImageUtility.GetOpaqueBorder(image).GetBounds());
            // With threshold 100 the faint pixels count, which widens the bounds to start at
            // (1,1).
            Assert.Equal(new RectangleF(1, 1, 5, 5), ImageUtility.GetOpaqueBorder(image, 100).GetBounds());
        }

        [Fact]
        public void GetGrayImageGreysACopyOrTheImageItself()
        {
            Bitmap image = new Bitmap(3, 1, PixelFormat.Format32bppArgb);
            image.SetPixel(0, 0, Color.FromArgb(255, 200, 100, 0));
            image.SetPixel(2, 0, Color.FromArgb(100, 200, 100, 0));

            Bitmap grey = ImageUtility.GetGrayImage(image);

            // Opaque (200,100,0) becomes grey 119 on all three channels.
            Assert.Equal(Color.FromArgb(255, 119, 119, 119), grey.GetPixel(0, 0));
            // A pixel that was never set stays transparent, and the alpha-100 pixel keeps its
            // alpha.
            Assert.Equal(0, grey.GetPixel(1, 0).A);
            Assert.Equal(100, grey.GetPixel(2, 0).A);
            // Without the second argument the input is left as it was.
            Assert.Equal(Color.FromArgb(255, 200, 100, 0), image.GetPixel(0, 0));

            // Passing true greys the input itself and returns that same instance.
            Assert.Same(image, ImageUtility.GetGrayImage(image, true));
            Assert.Equal(Color.FromArgb(255, 119, 119, 119), image.GetPixel(0, 0));
        }
    }
}
