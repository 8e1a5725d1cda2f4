/*
 * Pixel and GDI+ helpers for bitmaps: recoloring, circular erasing, alpha masking, rotation,
 * resizing, cropping, letterboxing and orientation checks. ChangeBrush, EraseBitmap and
 * CombinateImage lock the bits as 32bppArgb and walk each row with byte pointers, four bytes per
 * pixel in B,G,R,A memory order. They skip the stride padding at each row end, then unlock. The
 * drawing methods create a new Bitmap and render the source through a Graphics object, using
 * transforms or source and destination rectangles. All methods are static; the only shared value
 * is the FIX_SIZE pixel budget read by AutoResize7MP.
 */
using System;
using System.Drawing;
using ZenneVio.RenmeVex.LogHandler;

namespace ZenneVio.RenmeVex.Utils
{
    unsafe public class BitmapHelper
    {
        /// <summary>
        /// Pixel-count budget for AutoResize7MP: an image with more pixels than this is scaled so
        /// that width times height lands at about this value.
        /// </summary>
        private const double FIX_SIZE = 3000000;

        /// <summary>
        /// 通过画刷标记的颜色进行替换
        /// </summary>
        /// <param name="org">需要进行填充的图</param>
        /// <param name="color">填充色</param>
        /// <returns>标记颜色填充背景的图</returns>
        public static Bitmap ChangeBrush(Bitmap org, Color color)
        {
            // The output starts as a blank bitmap of the same size, and the loop writes every one
            // of its pixels, so it needs no clearing.
            Bitmap brush = new Bitmap(org.Width, org.Height);
            //按照背景图得大小声明位图对象
            int width = org.Width;
            int height = org.Height;
            //获得mask//(操作前)切片//此执行一次Bitmap.Scan0相对消耗性能的操作
            System.Drawing.Imaging.BitmapData bmDataMask = org.LockBits(new Rectangle(0, 0, width, height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            //目标//，因为需要操作里面得background，所以重新定义word//(操作前)的切片//此执行一次Bitmap.Scan0在.net上消耗效率很高
            System.Drawing.Imaging.BitmapData bmDataTmp = brush.LockBits(new Rectangle(0, 0, width, height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr iOrgDataMask = bmDataMask.Scan0;
            IntPtr iDataTmp = bmDataTmp.Scan0;
            int alignment = bmDataMask.Stride;
            // Bytes of padding after the last pixel of each row, taken from the source lock and
            // added to both pointers. With 4-byte pixels each row is already 4-byte aligned, so
            // this is usually 0.
            int align = alignment - width * 4;
            byte* pOrgDataMask = (byte*)iOrgDataMask;
            byte* pDataTmp = (byte*)iDataTmp;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Format32bppArgb is stored little-endian, so blue is at offset 0 and alpha at
                    // offset 3.
                    byte alpha = *(pOrgDataMask + 3);
                    byte red = *(pOrgDataMask + 2);
                    byte green = *(pOrgDataMask + 1);
                    byte blue = *(pOrgDataMask + 0);
                    // Gray pixels (R = G = B, including black and white) are replaced outright by
                    // the fill color. Colored pixels are averaged with it, e.g. red 200 with
                    // color.R 100 gives (200 + 100) >> 1 = 150. Alpha is copied in both branches,
                    // so the source's transparency is kept.
                    if (green == blue && blue == red)
                    {
                        *(pDataTmp + 3) = alpha;
                        *(pDataTmp + 2) = color.R;
                        *(pDataTmp + 1) = color.G;
                       * pDataTmp = color.B;
                    }
                    else
                    {
                        *(pDataTmp + 3) = alpha;
                        *(pDataTmp + 2) = (byte)((red + color.R) >> 1);
                        *(pDataTmp + 1) = (byte)((green + color.G) >> 1);
                        *(pDataTmp + 0) = (byte)((blue + color.B) >> 1);
                    }
                    pOrgDataMask += 4;
                    pDataTmp += 4;
                }
                // Step over the row padding so the next row starts at the correct address.
                pOrgDataMask += align;
                pDataTmp += align;
            }
            // Both locks must be released before the bitmaps can be drawn or saved elsewhere.
            org.UnlockBits(bmDataMask);
            brush.UnlockBits(bmDataTmp);
            return brush;
        }


        /// <summary>
        /// Erase the bitmap specifically
        /// </summary>
        /// <param name="org">Original editing bitmap</param>
        /// <param name="rect"></param>
        /// <param name="eraseRect"></param>
        public static void EraseBitmap(Bitmap org, Rectangle rect, Rectangle eraseRect)
        {
            // An empty rect means there is nothing to erase.
            if (rect.IsEmpty)
            {
                return;
            }
            
            //锁定原始bitmap的rect
            System.Drawing.Imaging.BitmapData bmpData = org.LockBits(rect,
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr curPoint = bmpData.Scan0;
            int byteStride = bmpData.Stride;
            int width = rect.Width;
            int height = rect.Height;
            // These offsets turn a pixel's position inside the locked rect into a position
            // relative to eraseRect's origin, so that the distance below is measured from
            // eraseRect's centre.
            int offsetX = rect.X - eraseRect.X;
            int offsetY = rect.Y - eraseRect.Y;
            int align = byteStride - width * 4;

            byte* point = (byte*)curPoint;

            int half_H = eraseRect.Height / 2;
            int half_W = eraseRect.Width / 2;

            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Distance from the pixel to eraseRect's centre. Example: with eraseRect
                    // (10,10,20,20) and rect (15,15,10,10), pixel i=0, j=0 sits at (15,15), the
                    // offsets are 5 and 5 and both halves are 10, so the distance is sqrt(25+25) ≈
                    // 7.07 and the pixel is erased.
                    double lenth = Math.Sqrt(Math.Pow(Math.Abs(j - half_H + offsetY), 2) + Math.Pow(Math.Abs(i - half_W + offsetX), 2));
                    // The radius is half of eraseRect.Width (integer division), so eraseRect's
                    // height only shifts the centre. Only the alpha byte is zeroed, and the RGB
                    // values stay in memory.
                    if (lenth - eraseRect.Width / 2 < 0)
                    {
                        //擦除点置空
                        *(point + 3) = 0;
                    }
                    point += 4;
                }
                point += align;
            }
            // Unlocking writes the changes back into org in place; the method returns nothing.
            org.UnlockBits(bmpData);
        }


        /// <summary>
        /// 两张图的融合算法
        /// </summary>
        /// <param name="orignal">原图,不包含任何不透明区域</param>
        /// <param name="background">背景图，有不透明区域</param>
        /// <returns>效果图</returns>
        public static Bitmap CombinateImage(Bitmap orignal, Bitmap background)
        {
            // If either input is null, the method returns orignal unchanged instead of throwing,
            // and that value may itself be null.
            if (orignal == null || background == null)
            {
                return orignal;
            }
            // The loop walks both bitmaps with one width and height, so mismatched sizes are
            // logged and the original is returned untouched.
            if (!orignal.Size.Equals(background.Size))
            {
                Trace.Warning("The image size does not match {0}");
                return orignal;
            }

            //copy original image
            Bitmap copy = new Bitmap(orignal);
            
            //按照背景图得大小声明位图对象
            int width = background.Width;
            int height = background.Height;
            //获得mask//(操作前)切片//此执行一次Bitmap.Scan0相对消耗性能的操作
            System.Drawing.Imaging.BitmapData bmDataMask = background.LockBits(new Rectangle(0, 0, width, height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            //目标//，因为需要操作里面得background，所以重新定义word//(操作前)的切片//此执行一次Bitmap.Scan0在.net上消耗效率很高
            System.Drawing.Imaging.BitmapData bmDataTmp = copy.LockBits(new Rectangle(0, 0, width, height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr iOrgDataMask = bmDataMask.Scan0;
            IntPtr iDataTmp = bmDataTmp.Scan0;
            int alignment = bmDataMask.Stride;
            int align = alignment - width * 4;
            byte* pOrgDataMask = (byte*)iOrgDataMask;
            byte* pDataTmp = (byte*)iDataTmp;
            int i, j;
            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j++)
                {
                    // Only the first byte of each background pixel is tested, which is blue in
                    // B,G,R,A order. Where it is 0, the copy's pixel becomes fully transparent
                    // black; otherwise the original pixel is kept.
                    if (*pOrgDataMask == 0)
                    {
                        *pDataTmp = 0;
                        *(pDataTmp + 1) = 0;
                        *(pDataTmp + 2) = 0;
                        *(pDataTmp + 3) = 0;
                    }
                    pOrgDataMask += 4;
                    pDataTmp += 4;
                }
                pOrgDataMask += align;
                pDataTmp += align;
            }
            background.UnlockBits(bmDataMask);
            copy.UnlockBits(bmDataTmp);
            return copy;

        }

        /// <summary>
        /// Rotate Image
        /// </summary>
        /// <param name="b">Image</param>
        /// <param name="angle">rotate angle</param>
        /// <returns>Rotate Image</returns>
        public static Bitmap RotateImage(Image b, float angle)
        {
            // A NaN or zero angle returns the input itself, cast to Bitmap, with no copy. An Image
            // that is not a Bitmap throws InvalidCastException here.
            if (angle.Equals(float.NaN) || angle == 0)
            {
                return (Bitmap)b;
            }

            //create a bitmap that is twise as big as the original, to fit the rotation
            int maxSide = (int)(Math.Sqrt((b.Width / 2) * (b.Width / 2) + (b.Height / 2) * (b.Height / 2)));
            maxSide *= 2;

            Bitmap returnBitmap = new Bitmap(maxSide, maxSide);

            //make sure the resolution is the same, otherwise it will be inconsistent
            returnBitmap.SetResolution(b.HorizontalResolution, b.VerticalResolution);
            // Translate to the centre, rotate, then translate back: this order makes the rotation
            // pivot on the centre of the new bitmap.
            using (Graphics g = Graphics.FromImage(returnBitmap))
            {
                //goto center of new bitmap
                g.TranslateTransform(maxSide / 2f, maxSide / 2f);

                //rotate
                g.RotateTransform(angle);

                //move back
                g.TranslateTransform(-(float)maxSide / 2, -(float)maxSide / 2);
                // The image is drawn centred in the square, e.g. a 100x50 image in a 110 square
                // lands at (5,30), and the transform rotates it about that centre.
                g.DrawImage(b, new Point(maxSide / 2 - b.Width / 2, maxSide / 2 - b.Height / 2));
            }
            return returnBitmap;
        }

        /// <summary>
        /// Resize image to 7m pixels 
        /// use when take photo
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Bitmap AutoResize7MP(string path)
        {
            Bitmap resizedImg = null;
            Image img = null;
            try
            {
                img = Image.FromFile(path);
                // The image is scaled only when its pixel count exceeds FIX_SIZE. Both sides get
                // the square root of the ratio, so the aspect ratio is kept: 4000x3000 =
                // 12,000,000 pixels gives a ratio of 0.25, sqrt 0.5, and so 2000x1500 = 3,000,000.
                if (img.Width * img.Height > FIX_SIZE)
                {
                    double ratio = FIX_SIZE / (img.Width * img.Height);
                    double sqrt = Math.Sqrt(ratio);
                    int fixHeight = (int)(img.Height * sqrt);
                    int fixWidth = (int)(img.Width * sqrt);

                    resizedImg = new Bitmap(img, new Size(fixWidth, fixHeight));
                    // The source is disposed before saving because Image.FromFile keeps the file
                    // locked until disposal, and the lock would block overwriting path.
                    img.Dispose();
                    // The resized image overwrites the file at path as JPEG, whatever format the
                    // file had before.
                    resizedImg.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else
                {
                    // A small enough image is returned as loaded; the caller owns it, and its file
                    // stays locked until it is disposed.
                    resizedImg = (Bitmap)img;
                }
            }
            catch(Exception e)
            {
                // The error is logged and the loaded image disposed. resizedImg stays null unless
                // the failure came from Save, in which case the resized bitmap is still returned.
                Trace.Error("Can not resize photo {0} {1}", path, e.Message);
                if (img != null)
                {
                    img.Dispose();
                }
            }
            return resizedImg;
        }

        /// <summary>
        /// Copies a targetSize region starting at (x, y) in the source, pixel for pixel, into a new
        /// bitmap of that size. On any exception it logs and returns null.
        /// </summary>
        public static Bitmap Crop(Image image, Size targetSize, int x, int y)
        {
            //get image
            try
            {
                Bitmap cropped = new Bitmap(targetSize.Width, targetSize.Height);

                // Copying the DPI keeps the crop's resolution metadata equal to the source's.
                cropped.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                Graphics g = Graphics.FromImage(cropped);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(image, new Rectangle(0, 0, targetSize.Width, targetSize.Height), x, y, targetSize.Width, targetSize.Height, GraphicsUnit.Pixel);
                g.Dispose();
                return cropped;
            }
            catch (Exception e)
            {
                Trace.Error(" image Crop", e);
                return null;
            }
        }

        /// <summary>
        /// Letterboxes imgPhoto into a Width x Height 24-bit canvas. It scales by the smaller of
        /// the two ratios so that the whole image fits, centres it along the other axis, and leaves
        /// the side bands unpainted.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int Width, int Height)
        {
            // Get image information
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            //Caculate the ratio
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // Example: fitting 400x200 into 100x100 gives nPercentW 0.25 and nPercentH 0.5. The
            // width ratio is smaller, so nPercent = 0.25 and destY = (100 - 50) / 2 = 25, and the
            // image is drawn as 100x50 at (0,25).
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                //Use the height ratio if height ratio is lower than width ratio
                destX = (int)((Width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                //Or, Use the width ratio if the height ratio is greater than width ratio
                destY = (int)((Height - (sourceHeight * nPercent)) / 2);
            }
            // The int casts truncate, so the drawn area can fall up to one pixel short of the
            // canvas edge.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            Bitmap bmPhoto = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);
            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            grPhoto.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);
            grPhoto.Dispose();

            return bmPhoto;
        }

        /// <summary>
        /// Returns a <see cref="ImageOrientation"/> 
        /// with a <see cref="ImageOrientation.Landscape"/>
        /// or <see cref="ImageOrientation.Portrait"/> value. 
        /// </summary>
        /// <param name="fileName"><paramref name="fileName"/> is the path location of the image</param>
        /// <returns>Landscape or Portrait value</returns>
        public static ImageOrientation PicturesOrientation(string fileName)
        {
            // The file is loaded only to read its size and is disposed after the check. An image
            // that is not a Bitmap becomes null through the as-cast, and the overload then throws.
            using (Image image = Image.FromFile(fileName))
            {
                return PicturesOrientation(image as Bitmap);
            }
        }

        /// <summary>
        /// Returns a <see cref="ImageOrientation"/> 
        /// with a <see cref="ImageOrientation.Landscape"/>
        /// or <see cref="ImageOrientation.Portrait"/> value. 
        /// </summary>
        /// <param name="img"><paramref name="img"/> is a <see cref="Bitmap"/> object</param>
        /// <returns>Landscape or Portrait value</returns>
        public static ImageOrientation PicturesOrientation(Bitmap img)
        {
            if (img == null)
            {
                // Null is reported explicitly as a NullReferenceException with a message.
                throw new NullReferenceException("Bitmap is null.");
            }

            // portrait
            if (img.Height > img.Width)
            {
                return ImageOrientation.Portrait;
            }

            //landscape
            return ImageOrientation.Landscape;
        }
    }
}
