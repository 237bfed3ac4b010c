using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Drawing;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    /// <summary>
    /// Grayscale conversion, thresholding and morphology for one image. Binary images are row-major
    /// bool arrays of width times height where false is a foreground (dark) pixel and true is
    /// background; the operations work on the foreground.
    /// </summary>
    class ImagePreprocessor
    {
        /// <summary>
        /// A pixel is foreground when it is darker than the mean of its neighbourhood by more than
        /// this percentage.
        /// </summary>
        private const int BradleyThresholdPercent = 15;

        /// <summary>
        /// The Bradley neighbourhood is a square whose side is this fraction of the image width.
        /// </summary>
        private const int BradleyWindowDivisor = 8;

        /// <summary>
        /// Levels of the 2x threshold reductions that make the picture seed: a reduced pixel is
        /// foreground when at least this many of its four source pixels are. The first two join the
        /// dots of a picture into solid areas, the last keeps only what stays solid, so text strokes
        /// and the gaps between text lines break up while pictures do not.
        /// </summary>
        private static readonly int[] SeedReductionLevels = { 1, 1, 4 };

        /// <summary>
        /// Radius of the opening of the reduced seed (a square of 5 reduced pixels, 40 page pixels),
        /// which takes away what is left of text.
        /// </summary>
        private const int SeedOpeningRadius = 2;

        /// <summary>
        /// Radius of the closing that joins the pixels of a picture into one solid region.
        /// </summary>
        private const int MaskClosingRadius = 2;

        private Bitmap _bitmap;
        private int _width;
        private int _height;

        /// <summary>
        /// The last result of convertToGrayscale, which applyHistogramEqualisation works on.
        /// </summary>
        private byte[] _grayscale;

        public ImagePreprocessor(Bitmap bitmap)
        {
            _bitmap = bitmap;
            _width = bitmap.Width;
            _height = bitmap.Height;
        }

        /// <summary>
        /// One luminance byte per pixel, row-major; the result is also kept for
        /// applyHistogramEqualisation.
        /// </summary>
        public byte[] convertToGrayscale()
        {
            byte[] rgb = BitmapConverter.BitmapToColByteArray(_bitmap);
            byte[] grayscale = new byte[_width * _height];
            for (int i = 0; i < grayscale.Length; i++)
            {
                grayscale[i] = (byte)((299 * rgb[i * 3] + 587 * rgb[i * 3 + 1] + 114 * rgb[i * 3 + 2]) / 1000);
            }
            _grayscale = grayscale;
            return grayscale;
        }

        /// <summary>
        /// Bradley-Roth adaptive thresholding: the mean of each pixel's neighbourhood is read from an
        /// integral image, and the pixel is foreground when it is darker than that mean by more than
        /// BradleyThresholdPercent.
        /// </summary>
        public bool[] binarizeImageBradley(byte[] grayscale)
        {
            int half = Math.Max(_width / BradleyWindowDivisor, 2) / 2;
            int stride = _width + 1;
            // integral[(x + 1) + (y + 1) * stride] is the sum of all pixels up to and including (x, y).
            long[] integral = new long[stride * (_height + 1)];
            for (int y = 0; y < _height; y++)
            {
                long rowSum = 0;
                for (int x = 0; x < _width; x++)
                {
                    rowSum += grayscale[x + y * _width];
                    integral[(x + 1) + (y + 1) * stride] = integral[(x + 1) + y * stride] + rowSum;
                }
            }

            bool[] result = new bool[_width * _height];
            for (int y = 0; y < _height; y++)
            {
                int y0 = Math.Max(y - half, 0);
                int y1 = Math.Min(y + half, _height - 1) + 1;
                for (int x = 0; x < _width; x++)
                {
                    int x0 = Math.Max(x - half, 0);
                    int x1 = Math.Min(x + half, _width - 1) + 1;
                    long count = (x1 - x0) * (y1 - y0);
                    long sum = integral[x1 + y1 * stride] - integral[x0 + y1 * stride] - integral[x1 + y0 * stride] + integral[x0 + y0 * stride];
                    result[x + y * _width] = grayscale[x + y * _width] * count * 100 > sum * (100 - BradleyThresholdPercent);
                }
            }
            return result;
        }

        /// <summary>
        /// A new array with the foreground grown by radius pixels in every direction.
        /// </summary>
        public bool[] dilate(bool[] image, int radius)
        {
            return grow(image, _width, _height, radius, false);
        }

        /// <summary>
        /// A new array, foreground where both inputs are foreground.
        /// </summary>
        public bool[] operationAnd(bool[] a, bool[] b)
        {
            bool[] result = new bool[a.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = a[i] || b[i];
            }
            return result;
        }

        /// <summary>
        /// A new array, foreground where exactly one of the inputs is foreground.
        /// </summary>
        public bool[] operationXor(bool[] a, bool[] b)
        {
            bool[] result = new bool[a.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = a[i] == b[i];
            }
            return result;
        }

        /// <summary>
        /// Bloomberg's multiresolution morphology for picture (halftone, photo) regions. A seed is
        /// made by threshold reductions of the page and an opening, so that dense picture areas
        /// survive and text does not; a mask is made by closing the page, so that picture pixels
        /// join into solid regions. The mask regions that the seed reaches come back as foreground;
        /// text, rules and blank paper as background.
        /// </summary>
        public bool[] getNonTextMaskBloomberg(bool[] image, int width, int height)
        {
            bool[] seed = image;
            int seedWidth = width;
            int seedHeight = height;
            foreach (int level in SeedReductionLevels)
            {
                seed = reduce(seed, ref seedWidth, ref seedHeight, level);
            }
            seed = grow(seed, seedWidth, seedHeight, SeedOpeningRadius, true);
            seed = grow(seed, seedWidth, seedHeight, SeedOpeningRadius, false);
            int scale = 1 << SeedReductionLevels.Length;

            bool[] mask = grow(image, width, height, MaskClosingRadius, false);
            mask = grow(mask, width, height, MaskClosingRadius, true);

            // Seed fill: a mask region is kept when a seed pixel lies in it.
            int[] labels = new ConnectedComponentsLabeling().GetConnectedComponents(mask, width, height);
            int labelCount = 0;
            foreach (int label in labels)
            {
                labelCount = Math.Max(labelCount, label);
            }
            bool[] reached = new bool[labelCount + 1];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (!seed[x / scale + (y / scale) * seedWidth])
                    {
                        reached[labels[x + y * width]] = true;
                    }
                }
            }
            // Label 0 is the background of the mask, which stays background whatever the seed holds.
            reached[0] = false;

            bool[] result = new bool[width * height];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = !reached[labels[i]];
            }
            return result;
        }

        /// <summary>
        /// Histogram equalisation of the grayscale that convertToGrayscale kept, one byte per pixel.
        /// </summary>
        public byte[] applyHistogramEqualisation()
        {
            int[] cumulative = new int[256];
            foreach (byte value in _grayscale)
            {
                cumulative[value]++;
            }
            for (int i = 1; i < cumulative.Length; i++)
            {
                cumulative[i] += cumulative[i - 1];
            }
            int darkest = 0;
            while (cumulative[darkest] == 0)
            {
                darkest++;
            }
            // The darkest level maps to 0 and the brightest to 255; an image of one level stays 0.
            long range = Math.Max(_grayscale.Length - cumulative[darkest], 1);

            byte[] result = new byte[_grayscale.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)((cumulative[_grayscale[i]] - cumulative[darkest]) * 255L / range);
            }
            return result;
        }

        /// <summary>
        /// Halves the image: a new pixel is foreground when at least level of the (up to) four pixels
        /// it covers are foreground. Width and height are updated to the new size.
        /// </summary>
        private static bool[] reduce(bool[] image, ref int width, ref int height, int level)
        {
            int reducedWidth = (width + 1) / 2;
            int reducedHeight = (height + 1) / 2;
            int[] counts = new int[reducedWidth * reducedHeight];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (!image[x + y * width])
                    {
                        counts[x / 2 + (y / 2) * reducedWidth]++;
                    }
                }
            }
            bool[] result = new bool[counts.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = counts[i] < level;
            }
            width = reducedWidth;
            height = reducedHeight;
            return result;
        }

        /// <summary>
        /// A new array where every pixel within radius pixels (in a square) of a pixel of the given
        /// value takes that value: false dilates the foreground, true erodes it.
        /// </summary>
        private static bool[] grow(bool[] image, int width, int height, int radius, bool value)
        {
            bool[] rows = new bool[image.Length];
            for (int y = 0; y < height; y++)
            {
                growLine(image, rows, y * width, 1, width, radius, value);
            }
            bool[] result = new bool[image.Length];
            for (int x = 0; x < width; x++)
            {
                growLine(rows, result, x, width, height, radius, value);
            }
            return result;
        }

        /// <summary>
        /// Grows value along one row or column of length pixels, start and step apart, from source
        /// into target.
        /// </summary>
        private static void growLine(bool[] source, bool[] target, int start, int step, int length, int radius, bool value)
        {
            // Distance to the nearest pixel of the value seen so far, first from the left, then from
            // the right; it starts beyond the radius.
            int distance = radius + 1;
            for (int i = 0; i < length; i++)
            {
                int index = start + i * step;
                distance = source[index] == value ? 0 : distance + 1;
                target[index] = distance <= radius ? value : !value;
            }
            distance = radius + 1;
            for (int i = length - 1; i >= 0; i--)
            {
                int index = start + i * step;
                distance = source[index] == value ? 0 : distance + 1;
                if (distance <= radius)
                {
                    target[index] = value;
                }
            }
        }
    }
}
