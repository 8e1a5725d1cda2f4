/*
 * Provides conversions in three areas. Durations convert to and from widths using the shared Scale
 * state. GDI+ Bitmaps convert to WPF BitmapSources through a GDI bitmap handle that is released
 * with gdi32 DeleteObject. BitmapSources convert to and from Base64 PNG text, so a thumbnail can
 * be stored as a string and rebuilt; Base64 decoding failures return null, while encoding failures
 * are logged and rethrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calvirel.BrabeLor.Utils;
using ZenneVio.RenmeVex.LogHandler;

namespace Calvirel.BrabeLor.Utils
{
    public class SelfDefineConvert
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Divides by 10^10 and treats the result as an OLE Automation date in days, so d = 1.5e10
        /// becomes day 1.5.
        /// </summary>
        public static DateTime ConvertDoubleToDateTime(double d)
        {
            return DateTime.FromOADate(d / 10000000000);
        }

        /// <summary>
        /// Seconds times OneUnit over CurrentUnit gives scale units, and multiplying by the current
        /// scale width gives the width. For example, 10 s at the starting unit (2*OneUnit, width
        /// 14) gives 10/2*14 = 70.
        /// </summary>
        public static double ConvertTimeSpanToDouble(TimeSpan duration)
        {
            double temp = Scale.OneUnit * duration.TotalSeconds;
            return temp / Scale.CurrentUnit * Scale.GetScaleWidth();
        }

        /// <summary>
        /// Inverts ConvertTimeSpanToDouble under the same Scale state: 70/14 = 5 units, and 5 times
        /// 2*OneUnit over OneUnit = 10 s. A width converted before a zoom change maps to a
        /// different time after it.
        /// </summary>
        public static TimeSpan ConvertDoubleToTimeSpan(double marginLeft)
        {
            double number = marginLeft / Scale.GetScaleWidth();
            double secondNumber = number * Scale.CurrentUnit;
            double seconds = secondNumber / Scale.OneUnit;

            return TimeSpan.FromSeconds(seconds);
        }
        /// <summary>
        /// Truncates, without rounding, the part after the first dot to digits characters, and
        /// drops the dot when digits is 0: "00:01:02.1234567" with 2 gives "00:01:02.12". A string
        /// with no dot, or with the dot at index 0, comes back unchanged. Asking for more digits
        /// than follow the dot makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string FormatString(string timeSpan, int digits)
        {
            if(digits<0)
            {
                return timeSpan;
            }

            int dotIndex = timeSpan.IndexOf(".");
            if(dotIndex>0)
            {
                timeSpan = timeSpan.Substring(0, digits > 0 ? dotIndex + digits + 1 : dotIndex);
            }
            return timeSpan;
        } 
        /// <summary>
        /// Builds from a GDI bitmap handle, which is deleted afterwards. The output is scaled to
        /// width by height regardless of the source size.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap, int width, int height)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(width, height));
            }
            finally
            {
                // Releases the handle GetHbitmap created, even when creation throws; without this,
                // each conversion would leak one GDI object.
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Keeps the source's own pixel size.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            return ConvertBitmapToBitmapSource(bitmap, bitmap.Width, bitmap.Height);
        }

        public static BitmapSource ConvertBitmapToBitmapSourceWithSpecifiedSize(Bitmap bitmap, int width, int height)
        {
            return ConvertBitmapToBitmapSource(bitmap, width, height);
        }

        /// <summary>
        /// Null or empty input and invalid Base64 both return null. Data that decodes but is not a
        /// readable image makes FromStream throw, and that exception is not caught here.
        /// </summary>
        public static BitmapSource ConvertStringToBitmapSource(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            BitmapSource bitmapSource = null;
            try
            {
                byte[] bytes = Convert.FromBase64String(str);
                using (var ms = new MemoryStream())
                {
                    ms.Write(bytes, 0, bytes.Length);
                    using (var bitmap = (Bitmap)System.Drawing.Image.FromStream(ms))
                    {
                        bitmapSource = ConvertBitmapToBitmapSource(bitmap);
                    }
                }
            }
            catch (FormatException e)
            {
                Trace.Error("Invalid string for thumbnail. {0}", e);
                return null;
            }

            return bitmapSource;
        }

        /// <summary>
        /// Round-trips through PNG Base64 text to get a GDI+ Image. The MemoryStream is not
        /// disposed because an Image made by FromStream needs its stream open while in use. A null
        /// source yields an empty string and so an empty stream, which FromStream rejects with
        /// ArgumentException.
        /// </summary>
        public static System.Drawing.Image ConvertBitmapSourceToImage(BitmapSource bitmapSource)
        {
            string str = ConvertBitmapSourceToString(bitmapSource);
            byte[] bytes = Convert.FromBase64String(str);

            MemoryStream ms = new MemoryStream(bytes);
            System.Drawing.Image image = System.Drawing.Image.FromStream(ms);

            return image;
        }

        public static string ConvertBitmapSourceToString(BitmapSource bitmapSource)
        {
            if (bitmapSource == null)
            {
                return string.Empty;
            }

            string str = string.Empty;
            try
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    // Checked before the buffer is copied out, so output over int.MaxValue bytes
                    // fails with NotSupportedException, which the catch below logs and rethrows.
                    if (ms.Length > int.MaxValue)
                    {
                        throw new NotSupportedException("The buffer of the thumbnail is too large.");
                    }

                    byte[] bytes = ms.ToArray();
                    str = Convert.ToBase64String(bytes);
                }
            }
            catch (Exception e)
            {
                Trace.Error("Invalid string for thumbnail. {0}", e);
                throw;
            }

            return str;
        }

        /// <summary>
        /// Puts the duration first using TimeSpan.ToString: 1 min 30 s and "clip" give "Duration:
        /// 00:01:30 \r\nName: clip".
        /// </summary>
        public static string ConstructItemDescription(string name, TimeSpan duration)
        {
            string format = "Duration: {0} \r\nName: {1}";
            return string.Format(format, duration.ToString(), name);
        }

        /// <summary>
        /// Packs alpha into the high byte, then red, green and blue, so opaque red becomes
        /// 0xFFFF0000, which is -65536 as an int.
        /// </summary>
        public static int ConvertColorToAGRB(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).ToArgb();
        }
    }
}
