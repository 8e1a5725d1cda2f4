/*
 * Traces the outline of a bitmap's visible pixels as a GraphicsPath, and makes grayscale bitmaps.
 * GetOpaqueBorder finds each row's leftmost and rightmost pixel at or above an alpha threshold. It
 * groups consecutive rows that have such pixels into blocks and turns each block into one polygon
 * figure, running down the left edges and back up the right edges. GetMiddleStabileRegion merges a
 * run of equal edge values around a block's middle into one vertical segment. GetGrayImage copies
 * the bitmap unless told to overwrite it, then replaces each visible pixel with its weighted
 * luminance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;

namespace ZenneVio.RenmeVex.Utils {
	/// <summary>
	/// 图形工具类
	/// </summary>
	public class ImageUtility {
		public ImageUtility () {}
		#region 私有方法
		/// <summary>
		/// 得到数组中最集中的稳定区域
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		/// <param name="length"></param>
		/// <param name="value"></param>
		/// <param name="startIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		private static bool GetMiddleStabileRegion ( int[] array, int index, int length, out int value, out int startIndex, out int endIndex ) {
			// The outputs are set first so that every early return leaves them at 0.
			value = 0;
			startIndex = 0;
			endIndex = 0;

			if ( array == null ) return false;
			if ( array.Length == 0 ) return false;
			if ( index < 0 || index >= array.Length ) return false;
			// Clamps length to the elements that remain. With 10 elements, index 7 and length 5,
			// length becomes 3.
			length = Math.Max ( 0, Math.Min ( array.Length - index, length ) );
			if ( length == 0 ) return false;

			int middleIndex = index + length / 2;
			value = array[middleIndex];
			// Walks outward from the middle while values match. For [3,5,5,5,4] with index 0 and
			// length 5, the middle is 2 and the value is 5; start stops at 0 and is stepped back
			// to 1, end stops at 4 and is stepped back to 3, so the run is 1..3.
			startIndex = middleIndex - 1;
			while ( startIndex >= index ) {
				if ( array[startIndex] != value ) break;
				startIndex--;
			}
			startIndex++;
			endIndex = middleIndex + 1;
			while ( endIndex < index + length ) {
				if ( array[endIndex] != value ) break;
				endIndex++;
			}
			endIndex--;

			// True only when the run covers at least two entries; a lone middle value gives false.
			return ( endIndex - startIndex > 0 );
		}
		/// <summary>
		/// 将图片置灰(转换为灰色图)
		/// </summary>
		/// <param name="image">原始图</param>
		private static void TransformGray ( System.Drawing.Bitmap image ) {
			if ( image == null ) return;
            Color oldPiexl = Color.Empty;
            
            for ( int i = 0; i < image.Width; i++ ) {
                for ( int j = 0; j < image.Height; j++ ) {
                    oldPiexl = image.GetPixel(i, j);
                    // Fully transparent pixels keep their colour.
                    if ( oldPiexl.A != 0 ) {
                        // The weights sum to 1, so c stays within 0..255. Pure red (255,0,0) gives
                        // 76.5, which Convert.ToInt32 rounds to even, giving 76.
                        int c = Convert.ToInt32 ( oldPiexl.R * 0.3f + oldPiexl.G * 0.59f + oldPiexl.B * 0.11f );
                        image.SetPixel ( i, j, Color.FromArgb ( oldPiexl.A, c, c, c ) );
                    }
                }
            }
		}
		#endregion

		/// <summary>
		/// 获取image中透明度大于等于alpha的外边框
		/// </summary>
		/// <param name="image"></param>
		/// <param name="alpha"></param>
		/// <returns></returns>
		public static GraphicsPath GetOpaqueBorder ( Bitmap image, int alpha ) {
			GraphicsPath path = new GraphicsPath();
			if ( image == null ) return path;
			if ( image.Width == 0 || image.Height == 0 ) return path;
			// An image without an alpha channel is treated as fully opaque, so its border is the
			// whole rectangle.
			if ( !Image.IsAlphaPixelFormat ( image.PixelFormat ) ) {
				path.AddRectangle ( new Rectangle ( 0, 0, image.Width, image.Height ) );
				return path;
			}
			alpha = Math.Max ( 0, Math.Min ( 255, alpha ) );

			#region 计算最左和最右的不透明点集合 ( 具有记录和行数一致的尺寸数组, 对于此两种不透明点集合 )

			// Rows with no qualifying pixel stay false, and their left and right entries stay 0
			// and are never read.
			bool[] rows = new bool[image.Height];	// 记录行是否存在不透明的点
			int[] leftPoints = new int[image.Height];	// 左边不透明的点
			int[] rightPoints = new int[image.Height];	// 右边不透明的点

			for ( int y = 0; y < image.Height; y++ ) {
				for ( int x = 0; x < image.Width; x++ ) {
					Color color = image.GetPixel ( x, y );
					if ( color.A >= alpha ) {
						rows[y] = true;
						leftPoints[y] = x;
						break;
					}
				}
			}
			for ( int y = 0; y < image.Height; y++ ) {
				if ( rows[y] ) {
					// This scan always finds a pixel, because the row passed the left scan.
					for ( int x = image.Width - 1; x >= 0; x-- ) {
						if ( image.GetPixel ( x, y ).A >= alpha ) {
							rightPoints[y] = x;
							break;
						}
					}
				}
			}
			#endregion

			#region 计算寻找到的不透明点中, 包含不透明点的行集合 ( 不一定行行都有点 )

			// 计算 边框点[包含不透明点的行] 的集合
			int startIndex = -1, endIndex = -1;
			IDictionary<int, int> yP = new Dictionary<int, int>();
			// Running i up to Height acts as a sentinel that closes a block ending on the last
			// row. For rows [F,T,T,F,T], this gives yP[1]=2 and yP[4]=4: each key is a block's
			// first row and each value its last row.
			for ( int i = 0; i <= image.Height; i++ ) {
				if ( i == image.Height || !rows[i] ) {
					endIndex = i;
					if ( endIndex - startIndex > 1 ) {
						// startIndex + 1:最基础点为全透明点(p:0,0)行,此行无点,所以直接就去除了
						// 为了边框更加与底图接近，选择的是 startIndex + 1 行的不透明点 作为顶端边框点
						yP[startIndex + 1] = endIndex - 1;
					}
					startIndex = endIndex;
				}
			}
			#endregion

			#region 计算包围图形容器
			int runX = 0, runStartY = 0, runEndY = 0;
			List<Point> polygonParts = new List<Point>();
			// 遍历包含不透明点的行集合, 按照顺时针的方向计算 不透明点 集合,
			//	取决于遍历得到的 行集合是从上往下遍历, 根据不透明点在某行中的位置进行定位将所有的点列表组装
			foreach ( KeyValuePair<int, int> row in yP ) {
				startIndex = row.Key;
				endIndex = row.Value;
				// A block one row high has no area: GDI+ takes no polygon of two points.
				if ( startIndex >= endIndex ) continue;
				// The list is reused, so it must be emptied before each block builds its own
				// figure.
				polygonParts.Clear();
                 
				// A run of equal left edges becomes one vertical segment at x = runX, not one point
				// per row.
				if ( GetMiddleStabileRegion ( leftPoints, startIndex, endIndex - startIndex + 1, out runX, out runStartY, out runEndY ) ) {
					// Rows above the run keep one point each; the run itself adds only its two
					// ends.
					for ( int i = startIndex; i < runStartY; i++ ) {
						polygonParts.Add ( new Point ( leftPoints[i], i ) );
					}
					polygonParts.Add ( new Point ( runX, runStartY ) );
					polygonParts.Add ( new Point ( runX, runEndY ) );
					for ( int i = runEndY + 1; i <= endIndex; i++ ) {
						polygonParts.Add ( new Point ( leftPoints[i], i ) );
					}
				} else {
					for ( int i = startIndex; i <= endIndex; i++ ) {
						polygonParts.Add ( new Point ( leftPoints[i], i ) );
					}
				}


				// The right edge is added bottom-up so that the points form a closed loop with the
				// left edge added top-down.
				if ( GetMiddleStabileRegion ( rightPoints, startIndex, endIndex - startIndex + 1, out runX, out runStartY, out runEndY ) ) {
					for ( int i = endIndex; i > runEndY; i-- ) {
						polygonParts.Add ( new Point ( rightPoints[i], i ) );
					}
					polygonParts.Add ( new Point ( runX, runEndY ) );
					polygonParts.Add ( new Point ( runX, runStartY ) );
					for ( int i = runStartY - 1; i >= startIndex; i-- ) {
						polygonParts.Add ( new Point ( rightPoints[i], i ) );
					}
				} else {
					for ( int i = endIndex; i >= startIndex; i-- ) {
						polygonParts.Add ( new Point ( rightPoints[i], i ) );
					}
				}

				// Each block becomes its own figure, so separate opaque areas are not joined.
				path.StartFigure ();
				path.AddPolygon ( polygonParts.ToArray () );
			}
			#endregion

			return path;
		}
		/// <summary>
		/// 获取image中不透明(alpha==255)的外边框
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public static GraphicsPath GetOpaqueBorder ( Bitmap image ) {
			// Threshold 255 counts only fully opaque pixels.
			return GetOpaqueBorder ( image, 255 );
		}
		/// <summary>
		/// 从Image获得一个灰色(去除感光度)的Image对象
		/// </summary>
		/// <param name="image">需要处理的Image</param>
		/// <param name="rewrite">是否重写原始图案, 否则返回一副拷贝图案</param>
		/// <returns>一个灰色的Image</returns>
		public static Bitmap GetGrayImage ( Bitmap image, bool rewrite ) {
			if ( image == null ) return image;
			// new Bitmap copies the pixels, so without rewrite the caller's bitmap is left
			// unchanged.
			image = rewrite ? image : new Bitmap ( image );
			TransformGray ( image );
			return image;
		}
		/// <summary>
		/// 从Image获得一个灰色(去除感光度)的Image对象,返回副本
		/// </summary>
		/// <param name="image">需要处理的Image</param>
		/// <returns>一个灰色的Image</returns>
		public static Bitmap GetGrayImage ( Bitmap image ) {
			// Always returns a copy; a null image comes back as null.
			return GetGrayImage ( image, false );
		}
	}
}
