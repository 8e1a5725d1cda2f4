/*
 * Integer and floating-point sizing helpers built on Euclid's algorithm and on scale factors.
 * GreatestComDivisor and LeastComMultiple return their results through out parameters. GetFewSize
 * reduces a size by its GCD to the smallest whole-number aspect ratio, then picks a whole multiple
 * that reaches or fits a reference size. GetFitSize and GetFitSizeRectF scale by the smaller of
 * the two axis ratios so the result fits inside the reference, and the rectangle version also
 * centers it. ConstrainProportions scales both sides by one chosen dimension.
 */
using System;
using System.Drawing;

namespace ZenneVio.RenmeVex.Utils
{
    public class MathAlgorithm
    {
        public enum Dimensions
        {
            Width,
            Height
        }

        /// <summary>
        /// 求最大公约数
        /// </summary>
        /// <param name="num1"></param>
        /// <param name="num2"></param>
        /// <param name="GCD"></param>
        public static void GreatestComDivisor(int num1, int num2, out int GCD)
        {
            int big, small;
            int num;

            // After the swap, the first loop pass exchanges the values anyway, so argument order
            // does not change the result. For 12 and 18: 12%18=12, 18%12=6, 12%6=0, so GCD is 6.
            // GCD of 0 and n is n.
            if (num1 > num2)
            {
                num = num1;
                num1 = num2;
                num2 = num;
            }

            big = num1;
            small = num2;
            while (small != 0)
            {
                num = big % small;
                big = small;
                small = num;
            }
            GCD = big;

        }

        /// <summary>
        /// 求最小公倍数
        /// <remarks>由最大公约数算出</remarks>
        /// </summary>
        /// <param name="num1"></param>
        /// <param name="num2"></param>
        /// <param name="LCM"></param>
        public static void LeastComMultiple(int num1, int num2, out int LCM)
        {
            int big, small;
            int num;

            if (num1 > num2)
            {
                num = num1;
                num1 = num2;
                num2 = num;
            }

            big = num1;
            small = num2;
            while (small != 0)
            {
                num = big % small;
                big = small;
                small = num;
            }

            // Product divided by the GCD; for 4 and 6, 24/2 = 12.
            LCM = (num1 * num2) / big;
        }

        /// <summary>
        /// Takes 1920x1080 to 16x9 (GCD 120). With isBigger and a 100x100 reference, it picks the
        /// smallest multiple reaching both sides, 12, giving 192x108. Otherwise it starts at the
        /// larger of the ceiling ratios and steps down until both sides fit, giving 96x54 at
        /// multiple 6.
        /// </summary>
        public static void GetFewSize(Size originalSize, out Size desSize, Size referenceSize, bool isBigger)
        {
            int multiple = 1;

            int gcd = 0;
            GreatestComDivisor(originalSize.Height, originalSize.Width, out gcd);

            int height = originalSize.Height / gcd;
            int width = originalSize.Width / gcd;

            if (isBigger)
            {
                for (; (width * multiple) < referenceSize.Width || (height * multiple) < referenceSize.Height; multiple++)
                {
                }
            }
            else
            {
                // Decimal division keeps the ceiling exact. These are the smallest multiples that
                // reach each reference side.
                int min1 = (int)Math.Ceiling(referenceSize.Width * 1.0m / width);
                int min2 = (int)Math.Ceiling(referenceSize.Height * 1.0m / height);
                multiple = Math.Max(min1, min2);
                for (; (width * multiple) > referenceSize.Width || (height * multiple) > referenceSize.Height; multiple--)
                {
                    // The multiple does not go below 1, so the result can still be larger than the
                    // reference.
                    if (multiple == 1)
                    {
                        break;
                    }
                }
            }

            desSize = new Size(width * multiple, height * multiple);
        }

        public static SizeF GetFitSize(SizeF originalSize, SizeF referenceSize)
        {
            float originalWidth = originalSize.Width;
            float originalHeight = originalSize.Height;

            float scale = 0;
            float scaleWidth = 0;
            float scaleHeight = 0;

            // For a 200x100 original and a 100x100 reference, the ratios are 0.5 and 1; the
            // smaller, 0.5, gives 100x50.
            scaleWidth = referenceSize.Width / originalWidth;
            scaleHeight = referenceSize.Height / originalHeight;
            if (scaleHeight < scaleWidth)
            {
                scale = scaleHeight;
            }
            else
            {
                scale = scaleWidth;
            }

            float thumbnailWidth = originalWidth * scale;
            float thumbnailHeight = originalHeight * scale;

            SizeF desSize = new SizeF(thumbnailWidth, thumbnailHeight);
            return desSize;
        }

        public static RectangleF GetFitSizeRectF(SizeF originalSize, SizeF referenceSize)
        {
            float originalWidth = originalSize.Width;
            float originalHeight = originalSize.Height;
            float x = 0.0f;
            float y = 0.0f;

            float scale = 0.0f;
            float scaleWidth = 0.0f;
            float scaleHeight = 0.0f;

            scaleWidth = referenceSize.Width / originalWidth;
            scaleHeight = referenceSize.Height / originalHeight;
            // Whichever axis is not limiting gets the centering offset. With the same 200x100 into
            // 100x100, the width limits, so y = (100-50)/2 = 25 and the result is (0, 25, 100,
            // 50).
            if (scaleHeight < scaleWidth)
            {
                scale = scaleHeight;

                x = (referenceSize.Width - originalWidth * scale) / 2;

            }
            else
            {
                scale = scaleWidth;
                y = (referenceSize.Height - originalHeight * scale) / 2;
            }

            float thumbnailWidth = originalWidth * scale;
            float thumbnailHeight = originalHeight * scale;

            return new RectangleF(x, y, thumbnailWidth, thumbnailHeight);
        }

        /// <summary>
        /// 会等比例的改变图片的大小
        /// </summary>
        public static SizeF ConstrainProportions(SizeF originalSize, float Size, Dimensions Dimension)
        {
            float originalWidth = originalSize.Width;
            float originalHeight = originalSize.Height;
            float scale = 0;

            // Every value other than Width scales by height.
            switch (Dimension)
            {
                case Dimensions.Width:
                    scale = Size / originalWidth;
                    break;
                default:
                    scale = Size / originalHeight;
                    break;
            }

            float thumbnailWidth = originalWidth * scale;
            float thumbnailHeight = originalHeight * scale;

            return new SizeF(thumbnailWidth, thumbnailHeight);
        }
    }
}
