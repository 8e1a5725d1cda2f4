using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZenneVio.RenmeVex.Utils;

namespace PrintPage
{
    /// <summary>
    /// Lays photos out on a white US-letter page at 100 units per inch, with half-inch margins,
    /// the way a print page would, and saves the page as a PNG.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            PrintSize size;
            if (args.Length < 3 || !Enum.TryParse(args[1], out size) || !Enum.IsDefined(typeof(PrintSize), size)
                || ((size == PrintSize.VerCard || size == PrintSize.HorCard) && args.Length < 6))
            {
                Console.WriteLine("usage: PrintPage.exe OUTPUT.png PRINTSIZE PHOTO [PHOTO PHOTO PHOTO for VerCard and HorCard]");
                return 1;
            }

            // Each photo is copied into a plain bitmap: under Mono, libgdiplus crashes when a card
            // layout turns a photo decoded from a JPEG file after drawing it.
            Image[] photos = new Image[args.Length - 2];
            for (int i = 0; i < photos.Length; i++)
            {
                using (Image photo = Image.FromFile(args[i + 2]))
                {
                    photos[i] = new Bitmap(photo);
                }
            }

            using (Bitmap page = new Bitmap(850, 1100))
            {
                using (Graphics graphic = Graphics.FromImage(page))
                {
                    graphic.Clear(Color.White);
                    PrintHelper helper = new PrintHelper();
                    helper.ImageSize = size;
                    helper.PrintImageBySize(photos, graphic, new RectangleF(0, 0, 850, 1100), new Rectangle(50, 50, 750, 1000), 0);
                }
                page.Save(args[0], ImageFormat.Png);
            }
            return 0;
        }
    }
}
