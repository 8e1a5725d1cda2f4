/*
 * Static helpers that turn image and video files into WPF BitmapSource thumbnails, place images
 * inside a default area, and render WPF visuals to files through an encoder the caller supplies.
 * Thumbnails start as GDI+ Bitmaps and are handed to SelfDefineConvert, which builds the
 * BitmapSource from a GDI bitmap handle. A missing file gives the ErrorThumbnail resource instead
 * of throwing. The two capture methods render at 96 DPI in Pbgra32, encode one frame, and catch
 * and log any failure with Trace.Warning instead of throwing.
 */
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Calvirel.BrabeLor.Utils.Properties;

namespace Calvirel.BrabeLor.Utils
{
    public class Images
    {
        /// <summary>
        /// DefaultWidth and DefaultHeight define the 320x240 area used for centering and for the
        /// blank thumbnail. THUMBNAILWIDTH and THUMBNAILHEIGHT fix every image thumbnail at
        /// 160x120.
        /// </summary>
        private const int DefaultHeight = 240;
        private const int DefaultWidth = 320;
        private const int THUMBNAILHEIGHT = 120;
        private const int THUMBNAILWIDTH = 160;    

        /// <summary>
        /// Loads the whole image through GDI+ only to read its pixel dimensions, then disposes it.
        /// A missing or unreadable file makes FromFile throw rather than return Size.Empty.
        /// </summary>
        public static System.Drawing.Size GetImageSize(string fullPath)
        {
            System.Drawing.Size imageSize = System.Drawing.Size.Empty;
            System.Drawing.Image image = System.Drawing.Image.FromFile(fullPath);
            imageSize.Width = image.Width;
            imageSize.Height = image.Height;
            image.Dispose();

            return imageSize;
        }

        /// <summary>
        /// Does the same measurement as the Size overload. It returns true whenever FromFile
        /// succeeds, because any failure comes out as an exception rather than false.
        /// </summary>
        public static bool GetImageSize(string fullPath, out int width, out int height)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(fullPath);
            width = image.Width;
            height = image.Height;
            image.Dispose();

            return true;
        }

        /// <summary>
        /// Centers an image inside the 320x240 default area. Any axis where the image does not fit
        /// falls back to 10.
        /// </summary>
        public static bool GetCenterPosition(int imageWidth, int imageHeight, out int imagePositionX, out int imagePositionY)
        {
            // Non-positive sizes return false with both coordinates set to 10.
            if (imageWidth <= 0 || imageHeight <= 0)
            {
                imagePositionX = imagePositionY = 10;
                return false;
            }

            // Integer division truncates. A 200x100 image gives X = (320-200)/2 = 60 and Y =
            // (240-100)/2 = 70. A 400-wide image gives -40, which the next check replaces with 10.
            imagePositionX = (DefaultWidth - imageWidth) / 2;
            imagePositionY = (DefaultHeight - imageHeight) / 2;
            
            if( imagePositionX < 0 )
            {
                imagePositionX = 10;
            }
            
            if( imagePositionY < 0 )
            {
                imagePositionY = 10;
            }
            
            return true;
        }

        /// <summary>
        /// Converts the object that DirectShowUtil.GetVideoThumbnail returns for startPosition,
        /// cast to Bitmap and disposed once converted. A missing file yields the ErrorThumbnail
        /// resource at its own size.
        /// </summary>
        public static BitmapSource GetVideoThumbnail(string fullPath, System.TimeSpan startPosition)
        {
            BitmapSource bitmapSource = null;
            if (File.Exists(fullPath))
            {
                using (Bitmap bitmap = (Bitmap)DirectShowUtil.GetVideoThumbnail(fullPath, startPosition))
                {
                    bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSource(bitmap);
                }
            }
            else
            {
                bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSource(Resources.ErrorThumbnail);
            }

            return bitmapSource;
        }

        public static BitmapSource GetImageThumbnail(string fullPath)
        {
            BitmapSource bitmapSource = null;
            if (File.Exists(fullPath))
            {
                using (Bitmap bitmap = (Bitmap)System.Drawing.Image.FromFile(fullPath))
                {
                    // Sources larger than 1000 pixels on either side are first resampled by GDI+
                    // to 160x120, so only the small copy goes to the handle conversion; smaller
                    // ones go there directly. Both branches output 160x120 whatever the aspect
                    // ratio, so an 800x800 image is stretched to 160x120.
                    if (bitmap.Width > 1000 || bitmap.Height > 1000)
                    {
                        using (Bitmap bitmapOutputBaby = new Bitmap(bitmap, THUMBNAILWIDTH, THUMBNAILHEIGHT))
                        {
                            bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSourceWithSpecifiedSize(bitmapOutputBaby, THUMBNAILWIDTH, THUMBNAILHEIGHT);
                        }
                    }
                    else
                    {
                        bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSourceWithSpecifiedSize(bitmap, THUMBNAILWIDTH, THUMBNAILHEIGHT);
                    }
                }
            }
            else
            {
                bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSource(Resources.ErrorThumbnail);
            }

            return bitmapSource;
        }

        public static BitmapSource GetMissingFileThumbnail()
        {
            return SelfDefineConvert.ConvertBitmapToBitmapSource(Resources.ErrorThumbnail);
        }

        public static BitmapSource CreateEmptyThumbnail()
        {
            BitmapSource bitmapSource = null;
            // Creates a blank bitmap at the 320x240 default size, converts it at its own
            // dimensions and disposes it after the conversion.
            using (var bitmap = new Bitmap(DefaultWidth, DefaultHeight))
            {
                bitmapSource = SelfDefineConvert.ConvertBitmapToBitmapSource(bitmap, bitmap.Width, bitmap.Height);
            }

            return bitmapSource;
        }

        /// <summary>
        /// Renders the element at ActualWidth x ActualHeight, truncated to int, and scales it by
        /// 640/actualRenderedWidth. It then draws the result one pixel in from the top-left of a
        /// visual and encodes that visual into file. An element with zero size is skipped and no
        /// file is written.
        /// </summary>
        public static void CaptureToImage(FrameworkElement element, double actualRenderedWidth, string file, BitmapEncoder encoder)
        {
            if (element.ActualHeight <= 0 || element.ActualWidth <= 0)
            {
                return;
            }
            
            //Create new drawing visual to give a boarder of 1 pixel upon every edge of captured image
            //     in order to make sure every line is rendered into captured image
            DrawingVisual drawingVisual = new DrawingVisual();
            //need two transformed bitmap to fix two issues:
            //1. to adjust the target area to be 1 pixel smaller than the whole bitmap,
            //2. to adjust the bitmap to be shrunk smaller size when the actual view port size is smaller than the output size,
            //   the image content will keep the same according to the actual bitmap size but the bounding of the real
            //   output image will be smaller (smaller than 640*480)
            TransformedBitmap transformedBitmap = null;

            try
            {
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int) element.ActualWidth,
                       (int) element.ActualHeight, 96.0d, 96.0d, PixelFormats.Pbgra32);
                    renderBitmap.Render(element);

                    transformedBitmap = new TransformedBitmap();
                    transformedBitmap.BeginInit();
                    transformedBitmap.Source = renderBitmap;
                    const double OutputScreenWidth = 640.0d;
                    // With actualRenderedWidth 320 the scale is 2.0; with 1280 it is 0.5. The
                    // rectangle passed to DrawImage below, not this scale, sets the drawn size.
                    double scale = OutputScreenWidth / actualRenderedWidth;
                    transformedBitmap.Transform = new ScaleTransform(scale, scale);
                    transformedBitmap.EndInit();

                    drawingContext.DrawImage(transformedBitmap, new Rect(1, 1, element.ActualWidth, element.ActualHeight));
                }

                // The target is one pixel wider and taller than the element so the image drawn at
                // offset (1,1) fits. The visual is rendered only after the DrawingContext using
                // block has closed, since drawing content is committed on close.
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap((int)element.ActualWidth + 1,
                    (int)element.ActualHeight + 1, 96.0d, 96.0d, PixelFormats.Pbgra32);
                targetBitmap.Render(drawingVisual);

                // This second TransformedBitmap has no Transform, so it wraps targetBitmap
                // unchanged before becoming the encoder's frame.
                transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = targetBitmap;
                transformedBitmap.EndInit();

                encoder.Frames.Add(BitmapFrame.Create(transformedBitmap));

                // File.Create overwrites an existing file. Any failure from rendering through
                // saving is caught below and only logged, so the caller gets no exception.
                using (Stream stream = File.Create(file))
                {
                    encoder.Save(stream);
                }
            }
            catch (System.Exception e)
            {
                Trace.Warning("Images, failed to save the captured image...", e);
            }
        }

        /// <summary>
        /// Handles a ready-made DrawingVisual. It renders the visual at actualWidth x actualHeight,
        /// truncated to int, with no border offset or scaling, and saves one frame.
        /// </summary>
        public static void CaptureToImage(DrawingVisual drawingVisual, double actualHeight, double actualWidth, double actualRenderedWidth, string file, BitmapEncoder encoder)
        {
            if (actualHeight <= 0 || actualWidth <= 0)
            {
                return;
            }

            try
            {
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96.0d, 96.0d, PixelFormats.Pbgra32);
                renderBitmap.Render(drawingVisual);

                TransformedBitmap transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = renderBitmap;
                transformedBitmap.EndInit();

                encoder.Frames.Add(BitmapFrame.Create(transformedBitmap));

                using (Stream stream = File.Create(file))
                {
                    encoder.Save(stream);
                }
            }
            catch (System.Exception e)
            {
                Trace.Warning("Images, failed to save the captured image...", e);
            }
        }
    }
}
