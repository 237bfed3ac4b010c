using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using Xunit;

// libgdiplus is not safe for drawing from several threads at once: its heap breaks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScannedDocumentsPostProcessor.Tests
{
    /// <summary>
    /// Draws A4 page scans at 150 dpi: lines of words, and where asked a picture or rules.
    /// </summary>
    static class TestPages
    {
        public const int Dpi = 150;
        public const int Width = 1240;
        public const int Height = 1754;
        public const int FirstLineTop = 150;
        public const int LineSpacing = 40;

        /// <summary>
        /// Where the picture of DrawPicture lies: a 2 x 2 inch square.
        /// </summary>
        public static readonly Rectangle Picture = new Rectangle(450, 400, 2 * Dpi, 2 * Dpi);

        private static readonly string[] Words = { "quick", "brown", "fox", "jumps", "over", "the", "lazy", "dog" };

        /// <summary>
        /// A white page with lineCount lines of eight words each, drawn from the top; the words of a
        /// line follow from seed. Lines that would cross the picture area are skipped where
        /// leaveRoomForPicture is set.
        /// </summary>
        public static Bitmap Text(int lineCount, int seed, bool leaveRoomForPicture = false)
        {
            Bitmap page = new Bitmap(Width, Height);
            page.SetResolution(Dpi, Dpi);
            Random random = new Random(seed);
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font("DejaVu Serif", 25f, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                int top = FirstLineTop;
                for (int line = 0; line < lineCount; line++, top += LineSpacing)
                {
                    if (leaveRoomForPicture && top + LineSpacing > Picture.Top - 20 && top < Picture.Bottom + 20)
                    {
                        top = Picture.Bottom + 20;
                    }
                    string text = "";
                    for (int word = 0; word < 8; word++)
                    {
                        text += Words[random.Next(Words.Length)] + " ";
                    }
                    g.DrawString(text, font, Brushes.Black, 120, top);
                }
            }
            return page;
        }

        /// <summary>
        /// Paints a photo-like gradient with noise into the Picture area.
        /// </summary>
        public static void DrawPicture(Bitmap page)
        {
            Random random = new Random(7);
            for (int x = 0; x < Picture.Width; x++)
            {
                for (int y = 0; y < Picture.Height; y++)
                {
                    int value = Math.Max(0, Math.Min(255, 60 + 150 * x / Picture.Width + random.Next(-60, 60)));
                    page.SetPixel(Picture.X + x, Picture.Y + y, Color.FromArgb(value, value, value));
                }
            }
        }

        public static string Save(Bitmap page, string directory, string name, ImageFormat format)
        {
            string path = Path.Combine(directory, name);
            page.Save(path, format);
            return path;
        }

        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "sdpp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
