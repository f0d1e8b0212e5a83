/*
 * scales bitmaps and scores how alike two bitmaps are. keepRateChangeImageSize works out a height
 * from the width ratio and hands the drawing to resize. getSimilarity first brings both pictures
 * to one common size through resize, then averages a per-pixel difference into a score. No state
 * is kept between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DllImageUtil
{
    public class ImageUtil
    {

        // scale a picture to the width size, keeping the ratio of its height
        public static Bitmap keepRateChangeImageSize(Bitmap bmp, int size)
        {
            // the height follows the width ratio and is rounded, e.g. 400x100 scaled to 200 gives
            // 100*200/400 = 50, while 1000x2 scaled to 200 gives 0.4, which rounds to 0 and is
            // raised to 1 so the bitmap can still be created.
            int height = Math.Max(1, (int)Math.Round((double)bmp.Height * size / bmp.Width));
            return resize(bmp, size, height);
        }

        // similarity of two pictures from 0 to 1, compared at one common size; gray compares brightness only
        public static double getSimilarity(Bitmap a, Bitmap b, bool gray)
        {
            // width and height are each the smaller of the two, so a picture whose ratio differs
            // from the other's is stretched, not cropped.
            int width = Math.Min(a.Width, b.Width);
            int height = Math.Min(a.Height, b.Height);
            Size size = new Size(width, height);
            // a picture already at the common size is used as it is, and only the other one is
            // redrawn.
            Bitmap bmpA = a.Size == size ? a : resize(a, width, height);
            Bitmap bmpB = b.Size == size ? b : resize(b, width, height);

            double diff = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color colorA = bmpA.GetPixel(x, y);
                    Color colorB = bmpB.GetPixel(x, y);
                    if (gray)
                    {
                        diff += Math.Abs(colorA.GetBrightness() - colorB.GetBrightness());
                    }
                    else
                    {
                        // the three channel gaps are divided by 3*255 so each pixel adds between 0
                        // and 1, e.g. pure white against pure black adds 1.
                        diff += (Math.Abs(colorA.R - colorB.R) + Math.Abs(colorA.G - colorB.G) + Math.Abs(colorA.B - colorB.B)) / (3 * 255.0);
                    }
                }
            }
            // the mean pixel difference is turned into a similarity, e.g. an average difference of
            // 0.02 gives 0.98.
            return 1 - diff / (width * height);
        }

        /// <summary>
        /// draws the whole source into a new bitmap of the given size, which the caller then owns.
        /// </summary>
        private static Bitmap resize(Bitmap bmp, int width, int height)
        {
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, 0, 0, width, height);
            }
            return result;
        }
    }
}
