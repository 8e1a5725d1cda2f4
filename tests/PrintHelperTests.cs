/*
 * Checks where the photo printing helper puts photos on a page. Each test draws solid or
 * two-colour bitmaps through Print onto a white page, then reads single pixels to find where
 * colour starts and stops. Print sets ImageSize before any drawing. It then picks one of four
 * overloads by the shrink-fit and margin flags, so the same photo can be checked cropped to fill a
 * slot or shrunk whole into it. Other tests cover the error event raised when drawing fails, and
 * reading frames from a multi-page TIFF built byte by byte in memory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    /// <summary>
    /// Lays photos out on a white US-letter page at 100 units per inch, with half-inch margins.
    /// </summary>
    public class PrintHelperTests
    {
        private static readonly RectangleF PageBound = new RectangleF(0, 0, 850, 1100);
        /// <summary>
        /// Its right and bottom edges fall at 800 and 1050, so points such as 40 or 810 across lie
        /// in the white border.
        /// </summary>
        private static readonly Rectangle MarginBound = new Rectangle(50, 50, 750, 1000);

        /// <summary>
        /// Draws the photos, from the one at nextPhotoIndex, on a white page of pageBound's size
        /// through the overload with or without the margin bound.
        /// </summary>
        private static Bitmap Print(PrintHelper helper, PrintSize size, RectangleF pageBound, bool shrinkFit, bool withMargin, int nextPhotoIndex, params Image[] photos)
        {
            // Because the page starts white, any pixel the helper does not paint reads as White in
            // the checks.
            Bitmap page = BitmapHelperTests.Filled((int)pageBound.Width, (int)pageBound.Height, Color.White);
            helper.ImageSize = size;
            // The Graphics is disposed before the page is returned, so all drawing is done before
            // pixels are read.
            using (Graphics g = Graphics.FromImage(page))
            {
                if (shrinkFit && withMargin)
                {
                    helper.PrintImageBySizeShrinkFit(photos, g, pageBound, MarginBound, nextPhotoIndex);
                }
                else if (shrinkFit)
                {
                    helper.PrintImageBySizeShrinkFit(photos, g, pageBound, nextPhotoIndex);
                }
                else if (withMargin)
                {
                    helper.PrintImageBySize(photos, g, pageBound, MarginBound, nextPhotoIndex);
                }
                else
                {
                    helper.PrintImageBySize(photos, g, pageBound, nextPhotoIndex);
                }
            }
            return page;
        }

        private static void AssertColor(Color expected, Bitmap page, int x, int y)
        {
            // Comparing ARGB values rather than Color objects lets a named colour such as
            // Color.Red match the unnamed colour GetPixel returns.
            Assert.Equal(expected.ToArgb(), page.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void A5X7PhotoIsCentredOnThePage()
        {
            // A 5X7 slot is 500 by 700 units, so centred on the 850 by 1100 page it spans x 175 to
            // 675 and y 200 to 900. The white points sit just outside those edges, and the 50 by
            // 70 photo, of the same shape, fills the slot.
            Bitmap page = Print(new PrintHelper(), PrintSize.Size5X7, PageBound, false, false, 0, BitmapHelperTests.Filled(50, 70, Color.Red));

            AssertColor(Color.Red, page, 200, 225);
            AssertColor(Color.Red, page, 650, 875);
            AssertColor(Color.White, page, 170, 205);
            AssertColor(Color.White, page, 180, 195);
            AssertColor(Color.White, page, 680, 905);
        }

        [Fact]
        public void FullPageFillsTheMarginsAndACropKeepsTheMiddleOfTheScene()
        {
            Bitmap scene = BitmapHelperTests.Filled(300, 200, Color.Blue);
            using (Graphics g = Graphics.FromImage(scene))
            {
                g.FillRectangle(Brushes.Red, 70, 0, 160, 200);
            }

            // The margin is 750 by 1000, a 3 to 4 shape, so the 300 by 200 scene is cropped to 150
            // by 200. Taken from the middle, that crop runs from x 75 to 225, inside the red band
            // from 70 to 230, so any blue on the page would mean the crop was off centre.
            Bitmap page = Print(new PrintHelper(), PrintSize.FullPage, PageBound, false, true, 0, scene);

            AssertColor(Color.Red, page, 60, 60);
            AssertColor(Color.Red, page, 790, 1040);
            AssertColor(Color.White, page, 40, 40);
            AssertColor(Color.White, page, 810, 1060);
        }

        [Fact]
        public void SmallSizesFollowThePhotosShape()
        {
            Bitmap page = Print(new PrintHelper(), PrintSize.Size4X6, PageBound, false, true, 0, BitmapHelperTests.Filled(60, 40, Color.Red));
            // The wide 60 by 40 photo gets a wide 600 by 400 slot centred at 425, 550, with its
            // top edge at y 350. A tall slot would start at x 225 and leave x 130 white.
            AssertColor(Color.Red, page, 130, 355);
            AssertColor(Color.White, page, 130, 345);

            page = Print(new PrintHelper(), PrintSize.Size2X3, PageBound, false, true, 0, BitmapHelperTests.Filled(40, 60, Color.Red));
            // The tall photo gets a 200 by 300 slot running from x 325 to 525.
            AssertColor(Color.Red, page, 330, 405);
            AssertColor(Color.White, page, 320, 405);

            page = Print(new PrintHelper(), PrintSize.Size8X10, PageBound, false, true, 0, BitmapHelperTests.Filled(100, 80, Color.Red));
            // A 1000 by 800 slot centred at x 425 starts at x -75. Red at x 10, outside the
            // margin, shows the slot is not held inside the margin bound; its top edge is y 150.
            AssertColor(Color.Red, page, 10, 155);
            AssertColor(Color.White, page, 10, 145);

            // Photo 1, the tall one, gets a tall 5X7 slot, 500 by 700 cropped or 500 by 667 shrunk.
            foreach (bool shrinkFit in new[] { false, true })
            {
                // A nextPhotoIndex of 1 skips the red photo. The shrunk green photo spans y 217 to
                // 883, so the checks at 225 and 875 fall inside both the cropped and the shrunk
                // result.
                page = Print(new PrintHelper(), PrintSize.Size5X7, PageBound, shrinkFit, true, 1,
                    BitmapHelperTests.Filled(400, 300, Color.Red), BitmapHelperTests.Filled(300, 400, Color.Green));
                AssertColor(Color.Green, page, 200, 225);
                AssertColor(Color.Green, page, 650, 875);
                AssertColor(Color.White, page, 100, 550);
            }
        }

        [Fact]
        public void ShrinkFitDrawsTheWholePhotoInsideTheSize()
        {
            Bitmap page = Print(new PrintHelper(), PrintSize.Size4X6, PageBound, true, false, 0, BitmapHelperTests.Filled(200, 100, Color.Red));

            // The 4X6 slot here is 600 by 400, from y 350 to 750. The 2 to 1 photo shrinks to 600
            // by 300, centred from y 400 to 700, so the points at 395 and 705 are white though
            // still inside the slot.
            AssertColor(Color.Red, page, 130, 405);
            AssertColor(Color.Red, page, 720, 695);
            AssertColor(Color.White, page, 130, 395);
            AssertColor(Color.White, page, 130, 705);
        }

        [Fact]
        public void WalletRepeatsThePhotoInEightCells()
        {
            Bitmap page = Print(new PrintHelper(), PrintSize.Wallet, PageBound, true, true, 0, BitmapHelperTests.Filled(30, 20, Color.Red));

            // The cells form two columns, centred at x 266 and 583 and 317 apart, and four rows,
            // centred 217 apart from y 224. The two columns are centred on the page, so x 425 lies
            // in the white gap between them.
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 2; column++)
                {
                    AssertColor(Color.Red, page, 266 + column * 317, 224 + row * 217);
                }
                AssertColor(Color.White, page, 425, 224 + row * 217);
            }
            // Points left of the first column and above the first row stay white, so the cells
            // stop short of the margin there.
            AssertColor(Color.White, page, 110, 224);
            AssertColor(Color.White, page, 266, 118);
        }

        [Fact]
        public void LandscapeWalletLaysFourAcrossAndTwoDown()
        {
            // On the 1100 by 850 page the grid turns to four columns 217 apart from x 215 and two
            // rows at y 266 and 583. These are the portrait grid's pitches with the axes swapped.
            Bitmap page = Print(new PrintHelper(true, 100), PrintSize.Wallet, new RectangleF(0, 0, 1100, 850), false, false, 0, BitmapHelperTests.Filled(20, 30, Color.Red));

            for (int column = 0; column < 4; column++)
            {
                AssertColor(Color.Red, page, 215 + column * 217, 266);
                AssertColor(Color.Red, page, 215 + column * 217, 583);
            }
            // x 108 lies left of the first column, and y 425 falls between the two rows.
            AssertColor(Color.White, page, 108, 266);
            AssertColor(Color.White, page, 215, 425);
        }

        [Fact]
        public void CardsFillEachSlotWithItsPhotoAndLeaveThePhotosAsTheyWere()
        {
            Color[] colors = { Color.Red, Color.Green, Color.Blue, Color.Yellow };
            Image[] photos = new Image[4];
            // Slot centres, row by row: top-left, top-right, bottom-left, bottom-right. Each slot is 350 by 500.
            Point[] slots = { new Point(241, 291), new Point(608, 291), new Point(241, 808), new Point(608, 808) };
            // Photo i goes to slot verCardSlots[i], so the order runs top-left, bottom-left,
            // bottom-right, top-right.
            int[] verCardSlots = { 0, 2, 3, 1 };
            Bitmap page;

            // A photo wider than its slot loses strips from its sides, a narrower one from top and bottom.
            foreach (Size shape in new[] { new Size(40, 30), new Size(20, 50) })
            {
                for (int i = 0; i < 4; i++)
                {
                    photos[i] = BitmapHelperTests.Filled(shape.Width, shape.Height, colors[i]);
                }

                page = Print(new PrintHelper(), PrintSize.VerCard, PageBound, false, true, 0, photos);
                for (int i = 0; i < 4; i++)
                {
                    Point centre = slots[verCardSlots[i]];
                    // Points 230 above and below and 155 either side of the centre lie near the
                    // edges of the 350 by 500 slot. They carry the photo's colour only if the crop
                    // fills the slot for both photo shapes.
                    AssertColor(colors[i], page, centre.X, centre.Y - 230);
                    AssertColor(colors[i], page, centre.X, centre.Y + 230);
                    AssertColor(colors[i], page, centre.X - 155, centre.Y);
                    AssertColor(colors[i], page, centre.X + 155, centre.Y);
                }
            }

            // Shrunk, each photo of one shape but its own pixel size shows whole: its colour on the
            // left and black on the right, near the bottom of its slot. Photo 0 is turned upside down.
            Size[] pixelSizes = { new Size(30, 40), new Size(60, 80), new Size(15, 20), new Size(30, 40) };
            for (int i = 0; i < 4; i++)
            {
                Bitmap photo = BitmapHelperTests.Filled(pixelSizes[i].Width, pixelSizes[i].Height, Color.Black);
                using (Graphics g = Graphics.FromImage(photo))
                {
                    g.FillRectangle(new SolidBrush(colors[i]), 0, 0, photo.Width / 2, photo.Height);
                }
                photos[i] = photo;
            }
            page = Print(new PrintHelper(), PrintSize.HorCard, PageBound, true, true, 0, photos);
            // For HorCard the order runs top-right, bottom-right, bottom-left, top-left.
            int[] horCardSlots = { 1, 3, 2, 0 };
            for (int i = 0; i < 4; i++)
            {
                Point centre = slots[horCardSlots[i]];
                // Shrunk to 350 by about 467, each 3 to 4 photo puts the points 95 units either
                // side of centre in its two halves, and y plus 170 stays inside its height.
                AssertColor(i == 0 ? Color.Black : colors[i], page, centre.X - 95, centre.Y + 170);
                AssertColor(i == 0 ? colors[i] : Color.Black, page, centre.X + 95, centre.Y + 170);
                // Pixel 0, 0 of the caller's bitmap shows photo 0, though drawn turned over, is
                // still the right way up in the array.
                AssertColor(colors[i], (Bitmap)photos[i], 0, 0);
            }
            // The top slots span x 66 to 416 and 433 to 783, which leaves x 425 white.
            AssertColor(Color.White, page, 425, 291);
        }

        [Fact]
        public void AFailedDrawRaisesThePrintErrorEvent()
        {
            int errors = 0;
            PrintHelper helper = new PrintHelper();
            helper.PrintErrorEventHanlder += (sender, e) => errors++;
            helper.ImageSize = PrintSize.Wallet;
            // Disposing the Graphics before the call makes every draw on it fail.
            Graphics closed = Graphics.FromImage(new Bitmap(850, 1100));
            closed.Dispose();

            helper.PrintImageBySize(new Image[] { BitmapHelperTests.Filled(30, 20, Color.Red) }, closed, PageBound, 0);

            // The count is one per wallet cell, so each of the eight draws fails on its own and
            // raises the event. The call also returns without throwing, since this line is
            // reached.
            Assert.Equal(8, errors);
        }

        /// <summary>
        /// An uncompressed RGB TIFF with one 4 by 2 page of each colour, since libgdiplus cannot
        /// save more than one frame.
        /// </summary>
        private static Image MultiPageTiff(params Color[] colors)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(new byte[] { 0x49, 0x49, 42, 0 });
            // The first page directory starts at byte 8, right after the four header bytes and
            // this four-byte offset.
            writer.Write(8);
            for (int page = 0; page < colors.Length; page++)
            {
                // The bits-per-sample values follow the directory: its 2-byte entry count, nine
                // 12-byte entries of two ushorts and two ints each, and the 4-byte next-directory
                // offset.
                int bitsStart = (int)ms.Position + 2 + 9 * 12 + 4;
                // Pixel data follows the six bytes of three ushort sample sizes.
                int pixelsStart = bitsStart + 6;
                // Tag, type, count and value: width, height, bits per sample, no compression, RGB,
                // strip offset, samples per pixel, rows per strip, strip bytes.
                int[,] entries = { { 256, 3, 1, 4 }, { 257, 3, 1, 2 }, { 258, 3, 3, bitsStart }, { 259, 3, 1, 1 }, { 262, 3, 1, 2 },
                    { 273, 4, 1, pixelsStart }, { 277, 3, 1, 3 }, { 278, 3, 1, 2 }, { 279, 4, 1, 24 } };
                writer.Write((ushort)9);
                for (int i = 0; i < 9; i++)
                {
                    writer.Write((ushort)entries[i, 0]);
                    writer.Write((ushort)entries[i, 1]);
                    writer.Write(entries[i, 2]);
                    writer.Write(entries[i, 3]);
                }
                // Each page points to the next directory, which starts right after its 24 pixel
                // bytes; the last page writes 0 to end the chain.
                writer.Write(page == colors.Length - 1 ? 0 : pixelsStart + 24);
                writer.Write(new byte[] { 8, 0, 8, 0, 8, 0 });
                // Eight pixels of three bytes each make the 24 strip bytes declared for a 4 by 2
                // image.
                for (int i = 0; i < 8; i++)
                {
                    writer.Write(new byte[] { colors[page].R, colors[page].G, colors[page].B });
                }
            }
            writer.Flush();
            // Rewinding lets Image.FromStream read the header from byte 0.
            ms.Position = 0;
            return Image.FromStream(ms);
        }

        /// <summary>
        /// libgdiplus writes a multi-page image into a memory stream wrongly, so the frame is
        /// taken out of a one-page image here.
        /// </summary>
        [Fact]
        public void FramesOfAMultiPageImageAreCountedAndTakenOut()
        {
            // Three colours give three chained directories, counted as three pages.
            Assert.Equal(3, PrintHelper.GetMultiFramePicPageNumber(MultiPageTiff(Color.Red, Color.Blue, Color.Green)));

            Image frame;
            PrintHelper.GetImageFromMultiFramePic(MultiPageTiff(Color.Blue), out frame, 0);
            AssertColor(Color.Blue, (Bitmap)frame, 3, 1);
            Assert.Equal(new Size(4, 2), frame.Size);

            Image big, small;
            // This overload also returns a second image, 240 by 180, whose centre shows the page's
            // colour.
            PrintHelper.GetImageFromMultiFramePic(MultiPageTiff(Color.Red), out big, out small, 0);
            AssertColor(Color.Red, (Bitmap)big, 1, 1);
            Assert.Equal(new Size(240, 180), small.Size);
            AssertColor(Color.Red, (Bitmap)small, 120, 90);
        }
    }
}
