/*
 * Checks BitmapHelper's pixel operations on small solid bitmaps made by Filled, whose colours make
 * each expected pixel easy to work out by hand. Tests that need a file save one under a fresh temp
 * name from TempFile and pass the path, so the file-reading overloads are covered beside the
 * Bitmap ones. Each test builds its own images, so the tests share no state and can run in any
 * order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class BitmapHelperTests
    {
        /// <summary>
        /// Returns a new one-colour ARGB bitmap that the caller owns.
        /// </summary>
        internal static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            // Gives every test image the same 96 dpi, whatever the machine's default resolution.
            bitmap.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }

        /// <summary>
        /// Builds a path in the temp folder from a GUID in N form (32 hex digits), so runs don't
        /// collide. No file is created, so a path that is never saved to stands for a missing file.
        /// </summary>
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void ChangeBrushPaintsGreyPixelsAndAveragesColouredOnes()
        {
            // Half-transparent mid-grey everywhere except one fully opaque coloured pixel at
            // (1,1).
            Bitmap org = Filled(3, 2, Color.FromArgb(128, 90, 90, 90));
            org.SetPixel(1, 1, Color.FromArgb(255, 200, 40, 0));

            Bitmap brush = BitmapHelper.ChangeBrush(org, Color.FromArgb(255, 100, 60, 20));

            // The grey pixel takes the brush colour but keeps its alpha of 128.
            Assert.Equal(Color.FromArgb(128, 100, 60, 20), brush.GetPixel(0, 0));
            // The coloured pixel is expected to be the channel average of pixel and brush:
            // (200+100)/2 = 150, (40+60)/2 = 50 and (0+20)/2 = 10.
            Assert.Equal(Color.FromArgb(255, 150, 50, 10), brush.GetPixel(1, 1));
            Assert.Equal(org.Size, brush.Size);
        }

        [Fact]
        public void EraseBitmapClearsACircleInsideTheEraseRectangle()
        {
            Bitmap org = Filled(20, 20, Color.Red);

            // The erase rectangle and the clip rectangle both cover the whole 20 by 20 image.
            BitmapHelper.EraseBitmap(org, new Rectangle(0, 0, 20, 20), new Rectangle(0, 0, 20, 20));

            // The centre (10,10) and (10,2), near the top on the centre line, fall inside the
            // circle and become transparent. The corners (0,0) and (19,19) lie outside it and stay
            // opaque.
            Assert.Equal(0, org.GetPixel(10, 10).A);
            Assert.Equal(0, org.GetPixel(10, 2).A);
            Assert.Equal(255, org.GetPixel(0, 0).A);
            Assert.Equal(255, org.GetPixel(19, 19).A);

            // An empty erase rectangle is expected to leave the image as it was.
            BitmapHelper.EraseBitmap(org, Rectangle.Empty, new Rectangle(0, 0, 20, 20));
            Assert.Equal(255, org.GetPixel(0, 0).A);

            // Format24bppRgb has no alpha channel; the test expects the call to go through and the
            // corner to stay red.
            Bitmap photo = new Bitmap(20, 20, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(photo))
            {
                g.Clear(Color.Red);
            }
            BitmapHelper.EraseBitmap(photo, new Rectangle(0, 0, 20, 20), new Rectangle(0, 0, 20, 20));
            Assert.Equal(Color.Red.ToArgb(), photo.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void CombinateImageMasksWhereTheBackgroundIsBlack()
        {
            Bitmap orignal = Filled(4, 4, Color.Red);
            Bitmap background = Filled(4, 4, Color.White);
            // A single black pixel in an otherwise white background marks the only spot to be
            // masked.
            background.SetPixel(2, 1, Color.Black);

            Bitmap result = BitmapHelper.CombinateImage(orignal, background);

            // Where the background is black, the result is fully transparent black; elsewhere it
            // keeps the original's red.
            Assert.Equal(Color.FromArgb(0, 0, 0, 0), result.GetPixel(2, 1));
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(0, 0).ToArgb());
            // The input still holds red at (2,1), so the masking is expected to work on a new
            // bitmap.
            Assert.Equal(Color.Red.ToArgb(), orignal.GetPixel(2, 1).ToArgb());
        }

        [Fact]
        public void CombinateImageReturnsTheOriginalForAMissingOrMismatchedBackground()
        {
            Bitmap orignal = Filled(4, 4, Color.Red);

            // A background one pixel wider than the original, or no background at all, gives back
            // the same original instance. A null original gives null.
            Assert.Same(orignal, BitmapHelper.CombinateImage(orignal, Filled(5, 4, Color.Black)));
            Assert.Same(orignal, BitmapHelper.CombinateImage(orignal, null));
            Assert.Null(BitmapHelper.CombinateImage(null, orignal));
        }

        [Fact]
        public void RotateCropAndFixedSizeReshapeAPhoto()
        {
            Bitmap photo = Filled(100, 50, Color.Blue);
            // The red marker lets the crop check show where the cut starts.
            photo.SetPixel(7, 6, Color.Red);

            // A zero angle returns the very same instance, not a copy.
            Assert.Same(photo, BitmapHelper.RotateImage(photo, 0));
            Bitmap rotated = BitmapHelper.RotateImage(photo, 90);
            // Turning 100 by 50 by 90 degrees is expected to give a 110 by 110 canvas. The turned
            // photo is 50 wide and 100 tall, so (55,20) lands on it while (20,55), left of that
            // band, stays transparent.
            Assert.Equal(new Size(110, 110), rotated.Size);
            Assert.Equal(Color.Blue.ToArgb(), rotated.GetPixel(55, 20).ToArgb());
            Assert.Equal(0, rotated.GetPixel(20, 55).A);

            // Cropping 10 by 10 at offset (5,5) moves the marker from (7,6) to (7-5, 6-5) = (2,1).
            Bitmap cropped = BitmapHelper.Crop(photo, new Size(10, 10), 5, 5);
            Assert.Equal(new Size(10, 10), cropped.Size);
            Assert.Equal(Color.Red.ToArgb(), cropped.GetPixel(2, 1).ToArgb());

            // Fitting 400 by 200 into 100 by 100 scales it by a quarter to 100 by 50, with black
            // bands above and below, so (50,10) is black and the centre is red. For 200 by 400 the
            // bands are at the sides instead, so (10,50) is black.
            Bitmap fixedSize = (Bitmap)BitmapHelper.FixedSize(Filled(400, 200, Color.Red), 100, 100);
            Assert.Equal(new Size(100, 100), fixedSize.Size);
            Assert.Equal(Color.Black.ToArgb(), fixedSize.GetPixel(50, 10).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), fixedSize.GetPixel(50, 50).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), ((Bitmap)BitmapHelper.FixedSize(Filled(200, 400, Color.Red), 100, 100)).GetPixel(10, 50).ToArgb());
        }

        [Fact]
        public void AutoResize7MPShrinksALargePhotoInPlaceAndKeepsASmallOne()
        {
            string large = TempFile(".png");
            Filled(2400, 1500, Color.Green).Save(large, ImageFormat.Png);

            // The 2400 by 1500 file is expected to shrink to 2190 by 1369, keeping the 1.6 aspect
            // ratio, and to be rewritten at the same path as a JPEG even though the name ends in
            // .png.
            Bitmap resized = BitmapHelper.AutoResize7MP(large);

            Assert.Equal(new Size(2190, 1369), resized.Size);
            using (Image saved = Image.FromFile(large))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
                Assert.Equal(new Size(2190, 1369), saved.Size);
            }

            string small = TempFile(".png");
            Filled(300, 200, Color.Green).Save(small, ImageFormat.Png);
            // A 300 by 200 photo keeps its size.
            Assert.Equal(new Size(300, 200), BitmapHelper.AutoResize7MP(small).Size);

            // A path with no file behind it gives null rather than an exception.
            Assert.Null(BitmapHelper.AutoResize7MP(TempFile(".jpg")));
        }

        [Fact]
        public void PicturesOrientationTellsPortraitFromLandscape()
        {
            string tall = TempFile(".png");
            Filled(10, 20, Color.Green).Save(tall, ImageFormat.Png);

            // A 10 by 20 photo read from a file is portrait.
            Assert.Equal(ImageOrientation.Portrait, BitmapHelper.PicturesOrientation(tall));
            Assert.Equal(ImageOrientation.Landscape, BitmapHelper.PicturesOrientation(Filled(20, 10, Color.Green)));
            // A square counts as landscape, and a null bitmap throws NullReferenceException.
            Assert.Equal(ImageOrientation.Landscape, BitmapHelper.PicturesOrientation(Filled(10, 10, Color.Green)));
            Assert.Throws<NullReferenceException>(() => BitmapHelper.PicturesOrientation((Bitmap)null));
        }
    }
}
