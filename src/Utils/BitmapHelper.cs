/*
 * Static GDI+ helpers, each returning a new Bitmap that the caller must dispose, while the source
 * is left unchanged. RotateImage turns an image about its centre on a white canvas of the same
 * size. CropImage copies a rectangle out, and ResizeImage stretches to a given size with
 * high-quality bicubic sampling. ResizeImageToSquare fits an image into a white square without
 * changing its aspect ratio, which is what puts every clustered shape on one common grid.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ScannedDocumentsPostProcessor.Utils
{
    /// <summary>
    /// Třída poskytující statické metody pro práci s bitmapama
    /// </summary>
    internal class BitmapHelper
    {
        /// <summary>
        /// Otočit bitmapu o úhel zadaný v radiánech
        /// </summary>
        /// <param name="bmp">Bitmapa</param>
        /// <param name="angle">Úhel</param>
        /// <returns></returns>
        public static Bitmap RotateImage(Bitmap bmp, float angle)
        {
            // The output keeps the source size, so corners turned outside it are cut off and
            // uncovered areas stay white.
            Bitmap rotatedImage = new Bitmap(bmp.Width, bmp.Height);
            // Matching resolution stops DrawImage at a Point from rescaling the source because of
            // a DPI difference.
            rotatedImage.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);

            using (Graphics gfx = Graphics.FromImage(rotatedImage))
            {
                gfx.Clear(Color.White);
                // Converts radians to the degrees RotateTransform expects; for example, pi / 2
                // becomes 90.
                angle = angle / (float)Math.PI * 180;
                // Moving the origin to the centre, rotating and moving back turns the drawing
                // about the image centre instead of the top-left corner.
                gfx.TranslateTransform(bmp.Width / 2, bmp.Height / 2);
                gfx.RotateTransform(angle);
                gfx.TranslateTransform(-bmp.Width / 2, -bmp.Height / 2);
                gfx.DrawImage(bmp, new Point(0, 0));
            }
            return rotatedImage;
        }

        /// <summary>
        /// Oříznout obrázek
        /// </summary>
        /// <param name="source">Původní bitmapa</param>
        /// <param name="section">Rámeček, který se má vyjmout</param>
        /// <returns></returns>
        public static Bitmap CropImage(Bitmap source, Rectangle section)
        {
            var bitmap = new Bitmap(section.Width, section.Height);
            bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Draws only the section of the source, placed at the origin of the new bitmap.
                g.DrawImage(source, 0, 0, section, GraphicsUnit.Pixel);
            }
            return bitmap;
        }

        /// <summary>
        /// Přeškálovat obrázek
        /// </summary>
        /// <param name="srcImage">Původní obrázek</param>
        /// <param name="newWidth">Nová šířka</param>
        /// <param name="newHeight">Nová výška</param>
        /// <returns>Nový obrázek</returns>
        public static Bitmap ResizeImage(Bitmap srcImage, int newWidth, int newHeight)
        {
            var newImage = new Bitmap(newWidth, newHeight);
            using (var gr = Graphics.FromImage(newImage))
            {
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Stretches to exactly the new size, so the aspect ratio changes unless the caller
                // preserves it.
                gr.DrawImage(srcImage, new Rectangle(0, 0, newWidth, newHeight));
            }
            return newImage;
        }

        /// <summary>
        /// Zmenší obrázek tak, aby byl v rámci čtverce
        /// </summary>
        /// <param name="srcImage">Původní obrázek</param>
        /// <param name="newWidth">Délka jedné strany čtverce</param>
        /// <returns>Nový obrázek</returns>
        public static Bitmap ResizeImageToSquare(Bitmap srcImage, int newWidth)
        {
            Bitmap newImage = new Bitmap(newWidth, newWidth);

            int drawnWidth = 0;
            int drawnHeight = 0;
            // Images that already fit are drawn at their own size and never enlarged; for example,
            // 10x6 in a 16 square stays 10x6.
            if ((srcImage.Width <= newWidth) && (srcImage.Height <= newWidth))
            {
                drawnWidth = srcImage.Width;
                drawnHeight = srcImage.Height;
            }
            else if (srcImage.Width > srcImage.Height)
            {
                // The longer side fills the edge and the other side is scaled by the same factor
                // and truncated; for example, 40x20 into 16 gives 16x8.
                drawnWidth = newWidth;
                drawnHeight = (int)(((double)drawnWidth * srcImage.Height) / srcImage.Width);
            }
            else if (srcImage.Width < srcImage.Height)
            {
                drawnHeight = newWidth;
                drawnWidth = (int)(((double)drawnHeight * srcImage.Width) / srcImage.Height);
            }
            else
            {
                drawnHeight = newWidth;
                drawnWidth = newWidth;
            }
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // A white background makes the padding read as background once the image is
                // converted to a mask.
                gr.Clear(Color.White);
                // Centres the drawn rectangle; 16x8 in a 16 square lands at (0, 4), and 10x6 lands
                // at (3, 5).
                gr.DrawImage(srcImage, new Rectangle((newWidth / 2) - (drawnWidth / 2), (newWidth / 2) - (drawnHeight / 2), drawnWidth, drawnHeight));
            }
            return newImage;
        }

    }
}
