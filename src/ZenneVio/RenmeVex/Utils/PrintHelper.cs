/*
 * Lays out one or more photos on a printed page, draws them into a Graphics, and queries the
 * printer through native handles and WMI. A print call stores the images and bounds in fields,
 * takes a slot size from ImageSize and the scale factor, builds one, four or eight slot corners,
 * then either centre-crops each photo to its slot or draws the whole photo into a fitted size. The
 * layout helpers read only those fields, so ImageSize must be set first, and each print call
 * overwrites what the previous one stored. Printer problems and draw failures are reported by
 * raising PrintErrorEventHanlder.
 */
namespace ZenneVio.RenmeVex.Utils
{
	using System;
	using System.Management;
	using System.Drawing;
	using System.Drawing.Imaging;
	using ZenneVio.RenmeVex.LogHandler;

	/// <summary>
	/// Print Helper Class
	/// </summary>
	public class PrintHelper
	{
		/// <summary>
		/// The caller's array, kept by reference; card layouts read entries 0 to 3 and turn some of
		/// them 180 degrees in place while drawing.
		/// </summary>
		private System.Drawing.Image[] m_images;
		private System.Drawing.Graphics m_graphic;
		/// <summary>
		/// Page rectangle, used to centre slots and to derive the gap between grid slots.
		/// </summary>
		private System.Drawing.RectangleF m_pageBound;
		/// <summary>
		/// Set only by the overloads that take a margin rectangle; FullPage sizing and placement
		/// read it.
		/// </summary>
		private System.Drawing.RectangleF m_marginBound;
		/// <summary>
		/// Layout selector read by every size, start-point and draw helper; set through ImageSize.
		/// </summary>
		private PrintSize m_imageSize;
		/// <summary>
		/// Swaps grid shape, slot orientation and card slot order throughout the layout helpers.
		/// </summary>
		private bool m_isLandScape;
		/// <summary>
		/// Multiplier applied to each nominal slot dimension: with the default 100, a 4X6 slot
		/// becomes 400 by 600 units.
		/// </summary>
		private float m_scaleFactor;
		/// <summary>
		/// Raised by the printer checks and by any failed DrawImage in the draw helpers.
		/// </summary>
		public event EventHandler PrintErrorEventHanlder;

		/// <summary>
		/// Constructor.
		/// </summary>
		public PrintHelper()
		{
			// Defaults to portrait with a scale of 100 units per nominal size unit.
			this.m_isLandScape = false;
			this.m_scaleFactor = 100;
		}

		/// <summary>
		/// The caller supplies orientation and the multiplier that GetDestSizeForCroppedImage
		/// applies to every slot size.
		/// </summary>
		public PrintHelper(bool isLandScape,float scaleFactor)
		{
			this.m_isLandScape = isLandScape;
			this.m_scaleFactor = scaleFactor;
		}

		/// <summary>
		/// Print image to graphic by size.
		/// </summary>
		/// <param name="images">source images.</param>
		/// <param name="graphic">graphic to receive images.</param>
		/// <param name="pageBound">Page bound.</param>
		/// <param name="nextPhotoIndex">point to image content in the images.</param>
		public void PrintImageBySize(	System.Drawing.Image[] images,
										System.Drawing.Graphics graphic,
										System.Drawing.RectangleF pageBound,
										int nextPhotoIndex)
		{
			// Save input parametes
			this.m_images = images;
			// Only images and page bound are stored here, so a FullPage layout uses whatever
			// margin rectangle an earlier margin overload stored.
			this.m_pageBound = pageBound;
			

			// Obtain dest size for printing the cropped iamge
			// m_imageSize comes from the ImageSize property and must be set before this call.
			// Otherwise the enum's default value chooses the layout.
			SizeF destSize = GetDestSizeForCroppedImage(this.m_imageSize,nextPhotoIndex);
			
			// Obtain the start point for printing the cropped image
			PointF[] startPoints= GetStartPointForCroppedImage(this.m_imageSize,destSize);

			// Print cropped iamge
			this.PrintCroppedImage(nextPhotoIndex,startPoints,destSize,graphic);
		}

		/// <summary>
		/// Shrink-fit variant: takes the nominal slot size, passes the photo size and that slot
		/// size to MathAlgorithm.GetFitSize, then places and draws the whole photo at the returned
		/// size without cropping.
		/// </summary>
		public void PrintImageBySizeShrinkFit(	System.Drawing.Image[] images,
			System.Drawing.Graphics graphic,
			System.Drawing.RectangleF pageBound,
			int nextPhotoIndex)
		{
			// Save input parametes
			this.m_images = images;
			this.m_pageBound = pageBound;
			

			// Obtain dest size for printing the cropped iamge
			SizeF destSize = this.GetDestSizeForCroppedImage(this.m_imageSize,nextPhotoIndex);

			// Calculate dest image size 				
			destSize = MathAlgorithm.GetFitSize(this.m_images[nextPhotoIndex].Size,destSize);
			
			// Obtain the start point for printing the cropped image
			PointF[] startPoints= GetStartPointForCroppedImage(this.m_imageSize,destSize);

			// Print cropped iamge
			this.PrintShrink2FitImage(nextPhotoIndex,startPoints,destSize,graphic);
		}



		/// <summary>
		/// Overload that also stores the Graphics and the margin rectangle, which the FullPage
		/// layout needs for its size and top-left corner.
		/// </summary>
		public void PrintImageBySize(System.Drawing.Image[] images,
			System.Drawing.Graphics graphic,
			System.Drawing.RectangleF pageBound,
			System.Drawing.Rectangle marginBound,
			int nextPhotoIndex)
		{
			// Save input parametes
			this.m_images = images;
			this.m_graphic = graphic;
			this.m_pageBound = pageBound;
			// The integer Rectangle converts implicitly to the RectangleF field.
			this.m_marginBound = marginBound;

			// Obtain dest size for printing the cropped iamge
			SizeF destSize = this.GetDestSizeForCroppedImage(this.m_imageSize,nextPhotoIndex);
			
			// Obtain the start point for printing the cropped image
			PointF[] startPoints= GetStartPointForCroppedImage(this.m_imageSize,destSize);

			// Print cropped iamge
			this.PrintCroppedImage(nextPhotoIndex,startPoints,destSize,graphic);
		}

		/// <summary>
		/// Shrink-fit overload that stores the margin rectangle, so FullPage uses the margin passed
		/// here.
		/// </summary>
		public void PrintImageBySizeShrinkFit(System.Drawing.Image[] images,
			System.Drawing.Graphics graphic,
			System.Drawing.RectangleF pageBound,
			System.Drawing.Rectangle marginBound,
			int nextPhotoIndex)
		{
			// Save input parametes
			this.m_images = images;
			this.m_graphic = graphic;
			this.m_pageBound = pageBound;
			this.m_marginBound = marginBound;

			// Obtain dest size for printing the cropped iamge
			SizeF destSize = this.GetDestSizeForCroppedImage(this.m_imageSize,nextPhotoIndex);

			// Calculate dest image size 				
			destSize = MathAlgorithm.GetFitSize(this.m_images[nextPhotoIndex].Size,destSize);
			
			// Obtain the start point for printing the cropped image
			PointF[] startPoints= GetStartPointForCroppedImage(this.m_imageSize,destSize);

			// Print cropped iamge
			this.PrintShrink2FitImage(nextPhotoIndex,startPoints,destSize,graphic);
		}

		/// <summary>
		/// 檢查印表機是否有錯誤
		/// </summary>
		public void CheckPrinterStatus(string defaultPrinter)
		{
			IntPtr	hPrinter = IntPtr.Zero;
			// When the printer cannot be opened nothing is raised; only an open handle that
			// reports an error fires the event.
			if(Native.OpenPrinter(defaultPrinter,out hPrinter,IntPtr.Zero))
			{
				if(Native.IsPrinterError(hPrinter))
				{
					OnPrintErrorEventHandler(this,new System.EventArgs());	
				}
				// The handle is closed whether or not the event fired, after any handlers have
				// run.
				Native.ClosePrinter(hPrinter);
			}
		}
		/// <summary>
		/// 檢查印表機是否為彩色
		/// </summary>
		public PrintColor CheckPrinterColor(string defaultPrinter)
		{
			IntPtr	hPrinter = IntPtr.Zero;
			if(Native.OpenPrinter(defaultPrinter,out hPrinter,IntPtr.Zero))
			{
				// The native result is cast straight to PrintColor, so its integer values must
				// match that enum.
				int ret = Native.GetPrinterColor(hPrinter,defaultPrinter);
				// Closed before returning so the handle is released on the success path.
				Native.ClosePrinter(hPrinter);
				return (PrintColor) ret;

			}
			// Falls back to monochrome when the printer cannot be opened.
			return PrintColor.MONOCHROME;
		}


		/// <summary>
		/// 印表機的狀態是否是否有錯誤
		/// </summary>
		public bool CheckPrinterError(string defaultPrinter)
		{
			// Returns true both when the printer cannot be opened and when it reports an error,
			// but raises the event only in the second case.
			IntPtr	hPrinter = IntPtr.Zero;
			if(Native.OpenPrinter(defaultPrinter,out hPrinter,IntPtr.Zero))
			{
				if (Native.IsPrinterError(hPrinter))
				{
					OnPrintErrorEventHandler(this,new System.EventArgs());	
					// Each exit path that opened the handle closes it before returning.
					Native.ClosePrinter(hPrinter);
					return true;
				}
				Native.ClosePrinter(hPrinter);
			}
			else return true;
			return false;
		}

		public void OnPrintErrorEventHandler(object sender, System.EventArgs ea)
		{
			// The null check lets this be called when nobody has subscribed; it is public, so
			// other classes can raise the same event.
			if(PrintErrorEventHanlder != null)
			{
				PrintErrorEventHanlder(sender, ea);
			}
		}

		/// <summary>
		/// 取得圖檔中的總頁數
		/// </summary>
		/// <param name="image">要取得的圖檔</param>
		public static int GetMultiFramePicPageNumber(System.Drawing.Image image)
		{
			// Counts frames along the image's first frame dimension, which for a multi-page file
			// gives its page count.
			System.Guid objGuid = image.FrameDimensionsList[0];
			FrameDimension frameDimension = new FrameDimension(objGuid);
			return image.GetFrameCount(frameDimension);
		}

		/// <summary>
		/// 由圖檔中取得相對的圖片
		/// </summary>
		/// <param name="image">圖檔</param>
		/// <param name="returnImage">圖檔中的影像內容</param>
		/// <param name="pageNumber">圖檔中第幾張適用的影像內容</param>
		public static void GetImageFromMultiFramePic(System.Drawing.Image image, out System.Drawing.Image returnImage, int pageNumber)
		{
			
			// The stream is not disposed because an Image built with FromStream needs its stream
			// to stay open for the image's lifetime.
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.Guid objGuid = image.FrameDimensionsList[0];
			FrameDimension frameDimension = new FrameDimension(objGuid);
			// Changes the active frame of the source image itself, so later reads of it see this
			// page; pageNumber is zero-based.
			image.SelectActiveFrame(frameDimension, pageNumber);			
			image.Save(ms, ImageFormat.Tiff);
			// Saving the active frame as TIFF and reading it back gives the caller a separate
			// Image object built from the stream.
			returnImage = System.Drawing.Image.FromStream(ms);
		}

		/// <summary>
		/// 由圖檔中取得相對的圖片
		/// </summary>
		/// <param name="image">圖檔</param>
		/// <param name="outBigImage">圖檔中的影像內容</param>
		/// <param name="pageNumber">圖檔中第幾張適用的影像內容</param>
		public static void GetImageFromMultiFramePic(System.Drawing.Image image, out System.Drawing.Image outBigImage, out System.Drawing.Image outSmallImage, int pageNumber)
		{
			// Thumbnail is 240 by 180, or 180 by 240 when the image is taller than wide; a square
			// image gets 240 by 180.
			int newWidth = 240;
			int newHeight = 180;
			if(image.Width < image.Height)
			{
				newWidth = 180;
				newHeight = 240;
			}
			// The thumbnail is taken before SelectActiveFrame, so it shows whichever frame was
			// active on entry, not pageNumber.
			Bitmap b = new System.Drawing.Bitmap((Bitmap)image,newWidth,newHeight);
			outSmallImage = b;


			// Same frame extraction as the single-output overload, with the stream left open for
			// the returned image.
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.Guid objGuid = image.FrameDimensionsList[0];
			FrameDimension frameDimension = new FrameDimension(objGuid);
			image.SelectActiveFrame(frameDimension, pageNumber);			
			image.Save(ms, ImageFormat.Tiff);
			outBigImage = System.Drawing.Image.FromStream(ms);
		}

		public static bool GetDefaultPrinter()
		{
			int cchBuffer;
			char[] buffer;
			
			// The first call passes no buffer only to learn the required length in cchBuffer.
			Native.GetDefaultPrinter(null,out cchBuffer);
			
			buffer = new char[cchBuffer];
			// The result reports only whether the second call succeeded; the name read into the
			// buffer is not returned.
			if(!Native.GetDefaultPrinter(buffer, out cchBuffer))
				return false;

			return true;
		}

		/// <summary>
		/// Must be set before any print call, because every layout helper switches on this value.
		/// </summary>
		public PrintSize ImageSize
		{
			get{return(this.m_imageSize);}
			set{this.m_imageSize = value;}
		}

		/// <summary>
		/// Get Printer status
		/// </summary>
		public PrinterStatus GetPrinterStatus()
		{
			// Stays Other when no printer is marked default or no status property is found.
			PrinterStatus printerStatus=PrinterStatus.Other;

			// Queries every installed printer through WMI and inspects only the one whose Default
			// property is true.
			ManagementObjectSearcher query = 
				new ManagementObjectSearcher("SELECT * FROM Win32_Printer");

			foreach (ManagementObject printer in query.Get())
			{
				if ((bool)printer["Default"])
				{
					foreach (PropertyData property in printer.Properties)
					{
						// Lower-casing makes the property match independent of the case WMI
						// reports.
						string propertyName = property.Name.ToLower();

						if(propertyName=="printerstatus")
						{
							try
							{
								// A value that cannot be converted is logged and the previous
								// status is kept.
								printerStatus = (PrinterStatus)Convert.ToInt32(property.Value);
							}
							catch(Exception ex)
							{
								Trace.Error("GetPrinterStatus ",ex);
							}
						}
					}
				}
			}

			return printerStatus;
		}

		/// <summary>
		/// Validation the Print Query
		/// </summary>
		/// <param name="docName">Document name</param>
		public bool ValidationPrintQuery(string docName,bool isDetectEvent)
		{

			// True only when a queued job has the given document name and is owned by the current
			// Windows user.
			bool isValidProcess=false;
			ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PrintJob");
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
			ManagementObjectCollection queyCollection = searcher.Get();

			foreach (ManagementObject mo in queyCollection)
			{
				// Every job is logged before matching, including jobs that do not match.
				Trace.Information("Printer Driver : "+mo["DriverName"].ToString());
				Trace.Information("Document Name : "+mo["Document"].ToString());
				Trace.Information("Document Owner : "+mo["Owner"].ToString());

				if(mo["Document"].ToString()==docName && 
				   mo["Owner"].ToString()==Environment.UserName)
				{
					PrinterStatus printerStatus = GetPrinterStatus();
					Trace.Information("PrinterStatus : "+printerStatus);

					// A matching job while the default printer is neither printing nor warming up
					// raises the error event, yet the method still returns true because the job
					// was found.
					if(printerStatus!=PrinterStatus.Printing && printerStatus!=PrinterStatus.WarmUp)
					{
						OnPrintErrorEventHandler(this,new System.EventArgs());
					}
						
					isValidProcess=true;
					// Stops at the first matching job, so later duplicates are not examined.
					break;
				}
			}

			return isValidProcess;
		}

		/// <summary>
		/// Obtain start point for printing shrinked image
		/// </summary>
		private PointF[] GetStartPointForShrinkedImage(PrintSize printSize,SizeF destSize)
		{	
			// Stays null for any PrintSize not handled below, which the draw helpers would then
			// index.
			PointF[] startPoints=null;
			float width,height,offsetX,offsetY,spacing;
			int row,column,index;
			float realOffsetX,realOffsetY;
			switch(printSize)
			{
				case PrintSize.FullPage:
				case PrintSize.Size8X10:
				case PrintSize.Size5X7:
				case PrintSize.Size4X6:
				case PrintSize.Size2X3:
					// Single-slot layouts produce exactly one corner.
					startPoints = new PointF[1];
					if(!this.m_isLandScape)
					{
						if(destSize.Width>destSize.Height)
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						else
						{
							width = destSize.Width;
							height = destSize.Height;
						}
					}
					else
					{
						if(destSize.Width>=destSize.Height)
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						else
						{
							width = destSize.Width;
							height = destSize.Height;
						}
					}
					if(printSize==PrintSize.FullPage)
					{				
						// FullPage starts at the margin's top-left corner instead of being
						// centred.
						startPoints[0]= new PointF(this.m_marginBound.Left,this.m_marginBound.Top);

					}
					else
					{
						// Centres the slot on the page: a 850 by 1100 page and a 400 by 600 slot
						// give (225, 250).
						startPoints[0]= new PointF((this.m_pageBound.Width - width)/2,(this.m_pageBound.Height - height)/2);
					}
				    break;
				case PrintSize.Wallet:
					// Wallet fills eight slots with copies of the same photo.
					startPoints = new PointF[8];
					if(this.m_pageBound.Width > this.m_pageBound.Height)
					{
						// The gap is one fiftieth of the shorter page side: a 850 by 1100 page
						// gives 17.
						spacing = this.m_pageBound.Height / 50;
					}
					else
					{
						spacing = this.m_pageBound.Width / 50;
					}
					row=0;column=0; index=0;				
					if(!this.m_isLandScape)
					{
						if(destSize.Width>=destSize.Height)
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						else
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						// Portrait is 2 columns by 4 rows; with slots 300 by 200, page 850 by 1100
						// and gap 17, offsetX is (850-600-17)/2 = 116.5 and offsetY is
						// (1100-800-51)/2 = 124.5.
						offsetX=(this.m_pageBound.Width - width*2 - spacing)/2;
						offsetY=(this.m_pageBound.Height - height*4 - spacing*3)/2;
						realOffsetY = offsetY;
						// column is reset by hand after each row because it is declared outside the
						// loops, and index fills the array row by row.
						for(;row<4;row++)
						{
							realOffsetX=offsetX;
							for(;column<2;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					else
					{
						if(destSize.Width>=destSize.Height)
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						else
						{
							width = destSize.Width;
							height = destSize.Height;
						}
						// Landscape switches to 4 columns by 2 rows, with three gaps across and
						// one gap down.
						offsetX=(this.m_pageBound.Width - width*4 - spacing*3)/2;
						offsetY=(this.m_pageBound.Height - height*2 - spacing)/2;
						realOffsetY = offsetY;
						for(;row<2;row++)
						{
							realOffsetX=offsetX;
							for(;column<4;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					break;
				case PrintSize.VerCard:
					// Cards use a 2 by 2 grid filled row by row: index 0 top-left, 1 top-right, 2
					// bottom-left, 3 bottom-right.
					startPoints = new PointF[4];
					if(this.m_pageBound.Width > this.m_pageBound.Height)
					{
						spacing = this.m_pageBound.Height / 50;
					}
					else
					{
						spacing = this.m_pageBound.Width / 50;
					}
					row=0;column=0; index=0;
					if(!this.m_isLandScape)
					{
						width = destSize.Width;
						height = destSize.Height;
						// With 350 by 500 slots, page 850 by 1100 and gap 17, offsetX is
						// (850-700-17)/2 = 66.5 and offsetY is (1100-1000-17)/2 = 41.5.
						offsetX=(this.m_pageBound.Width - width*2 - spacing)/2;
						offsetY=(this.m_pageBound.Height - height*2 - spacing)/2;
						realOffsetY = offsetY;
						for(;row<2;row++)
						{
							realOffsetX=offsetX;
							for(;column<2;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					else
					{
						width = destSize.Width;
						height = destSize.Height;
						offsetX=(this.m_pageBound.Width - width*2 - spacing)/2;
						offsetY=(this.m_pageBound.Height - height*2 - spacing)/2;
						realOffsetY = offsetY;
						for(;row<2;row++)
						{
							realOffsetX=offsetX;
							for(;column<2;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					break;
				case PrintSize.HorCard:
					// Horizontal cards use the same 2 by 2 grid arithmetic; only the order in
					// which images go into slots differs at draw time.
					startPoints = new PointF[4];
					if(this.m_pageBound.Width > this.m_pageBound.Height)
					{
						spacing = this.m_pageBound.Height / 50;
					}
					else
					{
						spacing = this.m_pageBound.Width / 50;
					}
					row=0;column=0; index=0;
					if(!this.m_isLandScape)
					{
						width = destSize.Width;
						height = destSize.Height;
						offsetX=(this.m_pageBound.Width - width*2 - spacing)/2;
						offsetY=(this.m_pageBound.Height - height*2 - spacing)/2;
						realOffsetY = offsetY;
						for(;row<2;row++)
						{
							realOffsetX=offsetX;
							for(;column<2;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					else
					{
						width = destSize.Width;
						height = destSize.Height;
						offsetX=(this.m_pageBound.Width - width*2 - spacing)/2;
						offsetY=(this.m_pageBound.Height - height*2 - spacing)/2;
						realOffsetY = offsetY;
						for(;row<2;row++)
						{
							realOffsetX=offsetX;
							for(;column<2;column++)
							{					
								startPoints[index++] = new PointF(realOffsetX,realOffsetY);
								realOffsetX+=spacing+width;
							}
							column=0;
							realOffsetY += spacing + height;
						}
					}
					break;
			}
			return(startPoints);
		}

		/// <summary>
		/// Obtain start point for printing cropped image
		/// </summary>
		/// <param name="printSize">print size</param>
		/// <param name="destSize">Size of cropped image</param>
		private PointF[] GetStartPointForCroppedImage(PrintSize printSize,SizeF destSize)
		{
			// Cropped and shrink-fit printing share the same slot corners, since both place images
			// at the size they were given.
			return(this.GetStartPointForShrinkedImage(printSize,destSize));
		}
	

		/// <summary>
		/// Obtain DestSize for printing cropped image
		/// </summary>
		/// <param name="printSize">print size</param>
		/// <param name="nextPhotoIndex">the printed photo, whose shape picks the orientation.</param>
		private SizeF GetDestSizeForCroppedImage(PrintSize printSize,int nextPhotoIndex)
		{
			// Any PrintSize not handled below returns an empty size.
			SizeF destSize = new SizeF();
			float width,height;
			switch(printSize)
			{
				case PrintSize.FullPage:
					// On a wider-than-tall page the margin's sides are swapped first: page 1100 by
					// 850 with margin 1000 by 750 gives width 750 and height 1000, kept in
					// portrait and swapped back to 1000 by 750 in landscape.
					if(this.m_pageBound.Width>this.m_pageBound.Height)
					{
						width = this.m_marginBound.Height;
						height = this.m_marginBound.Width;
					}
					else
					{
						width = this.m_marginBound.Width;
						height = this.m_marginBound.Height;
					}
					if(!this.m_isLandScape)
					{
						destSize.Width = width;
						destSize.Height = height;
					}
					else
					{
						destSize.Width = height;
						destSize.Height = width;
					}
					break;
				// A square photo takes the wide 10x8 and 7x5 here, but the tall 4x6 and 2x3 below,
				// because those comparisons are reversed.
				case PrintSize.Size8X10:
					// The slot follows the photo's shape: a 900 by 1200 photo at scale 100 gets
					// 800 by 1000, a 1200 by 900 photo gets 1000 by 800.
					if(m_images[nextPhotoIndex].Width < m_images[nextPhotoIndex].Height)
					{
						destSize.Width =8*this.m_scaleFactor;
						destSize.Height = 10*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =10*this.m_scaleFactor;
						destSize.Height = 8*this.m_scaleFactor;
					}
					break;
				case PrintSize.Size5X7:
					if(m_images[nextPhotoIndex].Width < m_images[nextPhotoIndex].Height)
					{
						destSize.Width =5*this.m_scaleFactor;
						destSize.Height = 7*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =7*this.m_scaleFactor;
						destSize.Height = 5*this.m_scaleFactor;
					}
					break;
				case PrintSize.Size4X6:
					if(m_images[nextPhotoIndex].Width > m_images[nextPhotoIndex].Height)
					{
						destSize.Width =6*this.m_scaleFactor;
						destSize.Height = 4*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =4*this.m_scaleFactor;
						destSize.Height = 6*this.m_scaleFactor;
					}
					break;
				case PrintSize.Size2X3:				
					if(m_images[nextPhotoIndex].Width > m_images[nextPhotoIndex].Height)
					{
						destSize.Width =3*this.m_scaleFactor;
						destSize.Height = 2*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =2*this.m_scaleFactor;
						destSize.Height = 3*this.m_scaleFactor;
					}
					break;
				// Wallet and card slots follow the landscape flag, not the photo: portrait wallet
				// is 300 by 200 at scale 100.
				case PrintSize.Wallet:
					if(!this.m_isLandScape)
					{
						destSize.Width =3*this.m_scaleFactor;
						destSize.Height = 2*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =2*this.m_scaleFactor;
						destSize.Height = 3*this.m_scaleFactor;
					}
					break;
				case PrintSize.HorCard:
				case PrintSize.VerCard:
					// Card slots are 3.5 by 5 nominal units, 350 by 500 at scale 100, swapped in
					// landscape.
					if(!this.m_isLandScape)
					{
						destSize.Width =3.5F*this.m_scaleFactor;
						destSize.Height = 5*this.m_scaleFactor;
					}
					else
					{
						destSize.Width =5*this.m_scaleFactor;
						destSize.Height = 3.5F*this.m_scaleFactor;
					}
					break;

			}
			return(destSize);
		}
		/// <summary>
		/// take the source to calculate destPoint by its DestSizeType
		/// </summary>
		private void PrintCroppedImage(int nextPhotoIndex,PointF[] startPoints,SizeF destSize,Graphics graphic)
		{
			// One destination rectangle per corner from the start-point helper, so the slot count
			// follows the layout.
			RectangleF[] destPoints = new RectangleF[startPoints.Length];
			
			RectangleF sourceRectangle;

			bool isRotated=false;//決定是否需要轉動圖片
			float cropRatio,imageRatio,fitHeight,fitWidth;
			PointF cropStartPoint;
			cropStartPoint = new PointF();

			switch(m_imageSize)
			{
				case PrintSize.FullPage:
				case PrintSize.Size8X10:
				case PrintSize.Size5X7:
					// The source rectangle is centre-cropped to the slot's aspect ratio so
					// DrawImage fills the slot without distortion.
					destPoints[0] = new RectangleF(startPoints[0],destSize);
							
					if(!this.m_isLandScape)
					{
						// Example: slot 800 by 1000 gives cropRatio 0.8; a 1200 by 900 photo
						// (ratio 1.33) keeps full height, fitWidth 900*0.8 = 720, starting at X
						// (1200-720)/2 = 240.
						cropRatio = destSize.Width/destSize.Height;
						imageRatio = (float)m_images[nextPhotoIndex].Width / (float)m_images[nextPhotoIndex].Height;
						if(imageRatio<cropRatio)
						{
							// A photo narrower than the slot keeps full width: 600 by 900 into 800
							// by 1000 gives fitHeight 600/0.8 = 750, starting at Y 75.
							fitHeight = m_images[nextPhotoIndex].Width / cropRatio;
							cropStartPoint.X = 0;
							cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
						}
						else
						{
							fitWidth = m_images[nextPhotoIndex].Height * cropRatio;						
							cropStartPoint.Y = 0;
							cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
						}
					}
					else
					{
						// Landscape compares height over width instead, which still trims the
						// excess side equally from both ends.
						cropRatio = destSize.Height/destSize.Width;
						imageRatio = (float)m_images[nextPhotoIndex].Height / (float)m_images[nextPhotoIndex].Width;
						if(imageRatio<cropRatio)
						{				
							fitWidth = m_images[nextPhotoIndex].Height / cropRatio;						
							cropStartPoint.Y = 0;
							cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
						}
						else
						{
							fitHeight = m_images[nextPhotoIndex].Width * cropRatio;
							cropStartPoint.X = 0;
							cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
						}
					}

					// A failed draw is swallowed after raising the event, so the caller's print
					// page continues.
					try
					{
						graphic.DrawImage(m_images[nextPhotoIndex],destPoints[0],sourceRectangle,GraphicsUnit.Pixel);
						if(isRotated)
						{
							m_images[nextPhotoIndex].RotateFlip(RotateFlipType.Rotate270FlipNone);
						}
					}
					catch
					{
						OnPrintErrorEventHandler(this,new System.EventArgs());	
					}
					break;
				case PrintSize.Size4X6:
				case PrintSize.Size2X3:
					destPoints[0] = new RectangleF(startPoints[0],destSize);
							
					if(!this.m_isLandScape)
					{
						// Example: slot 400 by 600 gives cropRatio 1.5; a 1000 by 1000 photo
						// (ratio 1) keeps full height, fitWidth 1000/1.5 = 666.7, starting at X
						// 166.7.
						cropRatio = destSize.Height/destSize.Width;
						imageRatio = (float)m_images[nextPhotoIndex].Height / (float)m_images[nextPhotoIndex].Width;
						if(imageRatio<cropRatio)
						{				
							fitWidth = m_images[nextPhotoIndex].Height / cropRatio;						
							cropStartPoint.Y = 0;
							cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
						}
						else
						{
							fitHeight = m_images[nextPhotoIndex].Width * cropRatio;
							cropStartPoint.X = 0;
							cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
						}
					}
					else
					{
						cropRatio = destSize.Width/destSize.Height;
						imageRatio = (float)m_images[nextPhotoIndex].Width / (float)m_images[nextPhotoIndex].Height;
						if(imageRatio<cropRatio)
						{
							fitHeight = m_images[nextPhotoIndex].Width / cropRatio;
							cropStartPoint.X = 0;
							cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
						}
						else
						{
							fitWidth = m_images[nextPhotoIndex].Height * cropRatio;						
							cropStartPoint.Y = 0;
							cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
							sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
						}
					}

					try
					{
						graphic.DrawImage(m_images[nextPhotoIndex],destPoints[0],sourceRectangle,GraphicsUnit.Pixel);
						if(isRotated)
						{
							m_images[nextPhotoIndex].RotateFlip(RotateFlipType.Rotate270FlipNone);
						}
					}
					catch
					{
						OnPrintErrorEventHandler(this,new System.EventArgs());	
					}
					break;
				case PrintSize.Wallet:
					// The same photo and the same centred crop go into every wallet slot; a
					// failure in one slot does not stop the others.
					for(int i=0;i<destPoints.Length;i++)
					{
						destPoints[i] = new RectangleF(startPoints[i],destSize);
							
						if(!this.m_isLandScape)
						{
							cropRatio = destSize.Height/destSize.Width;
							imageRatio = (float)m_images[nextPhotoIndex].Height / (float)m_images[nextPhotoIndex].Width;
							if(imageRatio<cropRatio)
							{				
								fitWidth = m_images[nextPhotoIndex].Height / cropRatio;						
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
							}
							else
							{
								fitHeight = m_images[nextPhotoIndex].Width * cropRatio;
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
							}
						}
						else
						{
							cropRatio = destSize.Width/destSize.Height;
							imageRatio = (float)m_images[nextPhotoIndex].Width / (float)m_images[nextPhotoIndex].Height;
							if(imageRatio<cropRatio)
							{
								fitHeight = m_images[nextPhotoIndex].Width / cropRatio;
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[nextPhotoIndex].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[nextPhotoIndex].Width,fitHeight));
							}
							else
							{
								fitWidth = m_images[nextPhotoIndex].Height * cropRatio;						
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[nextPhotoIndex].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[nextPhotoIndex].Height));
							}
						}

						try
						{
							graphic.DrawImage(m_images[nextPhotoIndex],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
							if(isRotated)
							{
								m_images[nextPhotoIndex].RotateFlip(RotateFlipType.Rotate270FlipNone);
							}
						}
						catch
						{
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;
				case PrintSize.VerCard:
					// Card layouts draw images 0 to 3 rather than nextPhotoIndex, so the array
					// must hold at least four images.
					for(int i=0;i<4;i++)
					{
						if(!this.m_isLandScape)
						{
							// Portrait order: image 0 goes to slot 0, image 3 to slot 1 (the top
							// row), image 1 to slot 2 and image 2 to slot 3.
							if(i==1 || i==2)
								destPoints[i] = new RectangleF(startPoints[i+1],destSize);
							else if(i==3)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==0)
								destPoints[i] = new RectangleF(startPoints[i],destSize);

							cropRatio = destSize.Height/destSize.Width;
							// Images 0 and 3, the top row, are turned 180 degrees before cropping
							// so they print upside down relative to the bottom row.
							if( i==0 || i==3)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}
								
							imageRatio = (float)m_images[i].Height / (float)m_images[i].Width;
							// Here a taller-than-slot photo trims height: slot 350 by 500 gives
							// cropRatio about 1.43, and a 600 by 1000 photo (1.67) gets fitHeight
							// about 857, starting at Y about 71.
							if(imageRatio>cropRatio)
							{
								fitHeight = m_images[i].Width * cropRatio;
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[i].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[i].Width,fitHeight));
							}
							else
							{
								fitWidth = m_images[i].Height / cropRatio;						
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[i].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[i].Height));
							}
						}
						else
						{
							// Landscape order: image 0 goes to slot 1, image 1 to slot 0, images 2
							// and 3 to their own slots; images 0 and 3 are still turned.
							if(i==2 || i==3)
								destPoints[i] = new RectangleF(startPoints[i],destSize);
							else if(i==0)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[0],destSize);

							cropRatio = destSize.Width/destSize.Height;
							if( i==0 || i==3)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}
								
							imageRatio = (float)m_images[i].Width / (float)m_images[i].Height;
							if(imageRatio>cropRatio)
							{
								fitWidth = m_images[i].Height * cropRatio;
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[i].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[i].Height));
							}
							else
							{
								fitHeight = m_images[i].Width / cropRatio;						
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[i].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[i].Width,fitHeight));
							}
						}

						try
						{
							graphic.DrawImage(m_images[i],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
							// After DrawImage returns, the turned image is turned back so the
							// caller's array ends as it began, and the flag is cleared for the
							// next card image.
							if(isRotated)
							{
								m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = false;
							}
						}
						catch
						{
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;
				case PrintSize.HorCard:
					for(int i=0;i<4;i++)
					{
						if(!this.m_isLandScape)
						{
							// Portrait order: image 0 to slot 1, image 1 to slot 3, image 2 to
							// slot 2, image 3 to slot 0; only image 0 is turned 180 degrees.
							if(i==0)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[3],destSize);
							else if(i==2)
								destPoints[i] = new RectangleF(startPoints[2],destSize);
							else if(i==3)
								destPoints[3] = new RectangleF(startPoints[0],destSize);
						
							cropRatio = destSize.Height/destSize.Width;
							if(i==0)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}								
							imageRatio = (float)m_images[i].Height / (float)m_images[i].Width;
							if(imageRatio>cropRatio)
							{
								fitHeight = m_images[i].Width * cropRatio;
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[i].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[i].Width,fitHeight));
							}
							else
							{
								fitWidth = m_images[i].Height / cropRatio;						
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[i].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[i].Height));
							}
						}
						else
						{
							// Landscape order: images 0 and 1 keep slots 0 and 1, image 2 goes to
							// slot 3 and image 3 to slot 2; image 0 is still turned.
							if(i==0)
								destPoints[i] = new RectangleF(startPoints[0],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==2)
								destPoints[i] = new RectangleF(startPoints[3],destSize);
							else if(i==3)
								destPoints[3] = new RectangleF(startPoints[2],destSize);
						
							cropRatio = destSize.Width/destSize.Height;
							if(i==0)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}								
							imageRatio = (float)m_images[i].Width / (float)m_images[i].Height;
							if(imageRatio>cropRatio)
							{
								fitWidth = m_images[i].Height * cropRatio;
								cropStartPoint.Y = 0;
								cropStartPoint.X = (m_images[i].Width - fitWidth)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(fitWidth,m_images[i].Height));
							}
							else
							{
								fitHeight = m_images[i].Width / cropRatio;						
								cropStartPoint.X = 0;
								cropStartPoint.Y = (m_images[i].Height - fitHeight)/2;
								sourceRectangle = new RectangleF(cropStartPoint,new SizeF(m_images[i].Width,fitHeight));
							}
						}

						try
						{
							graphic.DrawImage(m_images[i],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
							if(isRotated)
							{
								m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = false;
							}
						}
						catch
						{
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;

			
			}
		}

		/// <summary>
		/// Draws each whole photo scaled into its slot rectangle; from the shrink-fit callers that
		/// size has already been through GetFitSize.
		/// </summary>
		private void PrintShrink2FitImage(int nextPhotoIndex,PointF[] startPoints,SizeF destSize,Graphics graphic)
		{
			
			RectangleF[] destPoints = new RectangleF[startPoints.Length];
			
			RectangleF sourceRectangle;

			bool isRotated=false;//決定是否需要轉動圖片

			switch(m_imageSize)
			{
				case PrintSize.FullPage:
				case PrintSize.Size8X10:
				case PrintSize.Size5X7:
				case PrintSize.Size4X6:
				case PrintSize.Size2X3:
					destPoints[0] = new RectangleF(startPoints[0],destSize);
					// The source is the entire photo, so nothing is cropped and any aspect
					// difference shows as scaling.
					sourceRectangle = new RectangleF(0,0,m_images[nextPhotoIndex].Width,m_images[nextPhotoIndex].Height);
					try
					{
						graphic.DrawImage(m_images[nextPhotoIndex],destPoints[0],sourceRectangle,GraphicsUnit.Pixel);
					}
					catch(Exception ex)
					{
						Trace.Error("PrintShrink2FitImage --> FullPage --> Size2X3",ex);				
						OnPrintErrorEventHandler(this,new System.EventArgs());	
					}
					break;
				case PrintSize.Wallet:
					// Eight uncropped copies of the same photo, one per wallet slot, each failure
					// logged and reported separately.
					for(int i=0;i<destPoints.Length;i++)
					{
						destPoints[i] = new RectangleF(startPoints[i],destSize);
						sourceRectangle = new RectangleF(0,0,m_images[nextPhotoIndex].Width,m_images[nextPhotoIndex].Height);

						try
						{
							graphic.DrawImage(m_images[nextPhotoIndex],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
						}
						catch(Exception ex)
						{
							Trace.Error("PrintShrink2FitImage --> Wallet",ex);
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;
				// Uses the same card slot order and 180-degree turns as the cropping path, only
				// without a crop.
				case PrintSize.VerCard:
					for(int i=0;i<4;i++)
					{
						// The source rectangle is read before any turn, which keeps the same width
						// and height after a 180-degree rotation.
						sourceRectangle = new RectangleF(0,0,m_images[i].Width,m_images[i].Height);
						if(!this.m_isLandScape)
						{
							if(i==1 || i==2)
								destPoints[i] = new RectangleF(startPoints[i+1],destSize);
							else if(i==3)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==0)
								destPoints[i] = new RectangleF(startPoints[i],destSize);

							if( i==0 || i==3)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}
								
						}
						else
						{
							if(i==2 || i==3)
								destPoints[i] = new RectangleF(startPoints[i],destSize);
							else if(i==0)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[0],destSize);

							if( i==0 || i==3)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}
								
						}

						try
						{
							graphic.DrawImage(m_images[i],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
							if(isRotated)
							{
								m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = false;
							}
						}
						catch(Exception ex)
						{
							Trace.Error("PrintShrink2FitImage --> VerCard",ex);
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;
				// Same slot order and single turned image as the cropping horizontal-card path.
				case PrintSize.HorCard:
					for(int i=0;i<4;i++)
					{
						sourceRectangle = new RectangleF(0,0,m_images[i].Width,m_images[i].Height);
						if(!this.m_isLandScape)
						{
							if(i==0)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[3],destSize);
							else if(i==2)
								destPoints[i] = new RectangleF(startPoints[2],destSize);
							else if(i==3)
								destPoints[3] = new RectangleF(startPoints[0],destSize);
						
							if(i==0)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}								
								
						}
						else
						{
							if(i==0)
								destPoints[i] = new RectangleF(startPoints[0],destSize);
							else if(i==1)
								destPoints[i] = new RectangleF(startPoints[1],destSize);
							else if(i==2)
								destPoints[i] = new RectangleF(startPoints[3],destSize);
							else if(i==3)
								destPoints[3] = new RectangleF(startPoints[2],destSize);
						
							if(i==0)
							{
								this.m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = true;
							}								
								
						}

						try
						{
							graphic.DrawImage(m_images[i],destPoints[i],sourceRectangle,GraphicsUnit.Pixel);
							if(isRotated)
							{
								m_images[i].RotateFlip(RotateFlipType.Rotate180FlipNone);
								isRotated = false;
							}
						}
						catch(Exception ex)
						{
							Trace.Error("PrintShrink2FitImage --> HorCard",ex);
							OnPrintErrorEventHandler(this,new System.EventArgs());	
						}
					}
					break;
			}
		}


	}
}
