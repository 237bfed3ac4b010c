using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ScannedDocumentsPostProcessor.Utils
{
    /// <summary>
    /// Třída obsahující jen statické metody pro konverze mezi různými typy dat používanými v tomto projektu
    /// </summary>
    class BitmapConverter
    {
        /// <summary>
        /// Vytáhne všechna data z bitmapy o jedné barvě (černobíle)
        /// </summary>
        /// <param name="bitmap">Bitmapa</param>
        /// <returns>Pole bytů</returns>
        public static byte[] BitmapToByteArrayOneDim(Bitmap bitmap)
        {
            // The bitmap is locked in its own pixel format, so the byte layout and row padding of
            // the result depend on the input format.
            BitmapData bmd = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                             ImageLockMode.ReadOnly,
                                             bitmap.PixelFormat);

            // Stride includes row padding and can be negative for bottom-up bitmaps; the copy
            // assumes a positive stride.
            int length = bmd.Stride * bitmap.Height;

            var bytes = new byte[length];

            // Copy bitmap to byte[]
            IntPtr ptr = bmd.Scan0;
            Marshal.Copy(ptr, bytes, 0, length);
            bitmap.UnlockBits(bmd);

            return bytes;
        }

        /// <summary>
        /// Vytáhne všechna data z bitmapy do jednoho pole bytů, kde mdá každý pixel 3 byty
        /// </summary>
        /// <param name="image">Bitmapa</param>
        /// <returns>Jednorozměrné pole bytů</returns>
        public static byte[] BitmapToColByteArray(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            Byte[] bytes = new Byte[width * height * 3];
            // Locking as 24bpp converts any source format, so the loops below can assume 3 bytes
            // per pixel with B, G and R order.
            BitmapData imageData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] bitmapBytes = new byte[Math.Abs(imageData.Stride) * image.Height];
            IntPtr data = imageData.Scan0;
            int stride = imageData.Stride;
            Marshal.Copy(data, bitmapBytes, 0, bitmapBytes.Length);
            int j = 0;
            int m = 0;

            for (int i = 0; i < width; i++)
            {
                for (int k = 0; k < height; k++)
                {
                    // The source offset uses the padded stride, and the target uses the packed
                    // width; for example, with width 5 and stride 16, pixel (2,1) reads at 22 and
                    // writes at 21.
                    j = (i * 3) + stride * k;
                    m = (k * width + i) * 3;

                    // GDI+ stores pixels as B,G,R, so the bytes are swapped here to make the
                    // packed array R,G,B.
                    bytes[m + 2] = bitmapBytes[j + 0];
                    bytes[m + 1] = bitmapBytes[j + 1];
                    bytes[m + 0] = bitmapBytes[j + 2];
                }
            }

            image.UnlockBits(imageData);

            return bytes;
        }

        /// <summary>
        /// Vygenerovat bitmapu z jednorozměrného pole bytů
        /// </summary>
        /// <param name="input">Pole bytů</param>
        /// <param name="width">Šířka bitmapy</param>
        /// <param name="height">Výška bitmapy</param>
        /// <returns>Vygenerovaná bitmapa</returns>
        public static Bitmap ColByteArrayToBitmap(byte[] input, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);

            BitmapData imageData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // The whole locked buffer is read first so that the row padding bytes are written back
            // unchanged.
            byte[] bitmapBytes = new byte[Math.Abs(imageData.Stride) * bitmap.Height];
            IntPtr data = imageData.Scan0;
            Marshal.Copy(data, bitmapBytes, 0, bitmapBytes.Length);

            int stride = imageData.Stride;
            int j = 0;
            int m = 0;

            for (int i = 0; i < width; i++)
            {
                for (int k = 0; k < height; k++)
                {
                    j = (i * 3) + stride * k;
                    m = (k * width + i) * 3;

                    // This reverses the swap in BitmapToColByteArray: input R,G,B becomes GDI+
                    // B,G,R.
                    bitmapBytes[j] = input[m + 2];
                    bitmapBytes[j + 1] = input[m + 1];
                    bitmapBytes[j + 2] = input[m + 0];
                }
            }

            Marshal.Copy(bitmapBytes, 0, data, bitmapBytes.Length);
            bitmap.UnlockBits(imageData);

            return bitmap;
        }

        /// <summary>
        /// Rozkopírovat pixely ze vstupního černobílého obrázku tri do jednoho bytu
        /// </summary>
        /// <param name="input">Vstupní obrázek</param>
        /// <returns>Troubajtový barevný obrázek</returns>
        public static byte[] ByteArrayToColByteArray(byte[] input)
        {
            // Each grey byte is tripled, so the result length is always three times the input.
            byte[] output = new byte[input.Length * 3];
            int l = 0;
            for (int i = 0; i < input.Length; i++)
            {
                byte val = input[i];
                l = i * 3;
                output[l] = val;
                output[l + 1] = val;
                output[l + 2] = val;
            }
            return output;
        }

        /// <summary>
        /// Vygenerovat troubajtůvrou bitmapu z jednorozměrného pole
        /// </summary>
        /// <param name="input">Jednorozměrné pole bytů</param>
        /// <param name="width">Šířka bitmapy</param>
        /// <param name="height">Výška bitmapy</param>
        /// <returns>Výsledná bitmapa</returns>
        public static Bitmap ByteArrayToBitmap(byte[] input, int width, int height)
        {
            return ColByteArrayToBitmap(ByteArrayToColByteArray(input), width, height);
        }

        /// <summary>
        /// Převézt boolovské pole na jednorozměrné pole bytů
        /// </summary>
        /// <param name="input">Boolean array</param>
        /// <returns>Jednorozměrné pole bytů</returns>
        public static byte[] BoolArrayToByteArray(bool[] input)
        {
            byte[] output = new byte[input.Length];

            for (int i = 0; i < input.Length; i++)
            {
                output[i] = input[i] ? (byte)255 : (byte)0;
            }

            return output;
        }

        /// <summary>
        /// Převézt boolovské pole na Jednorozměrné pole bytů, kde má každý pixel 3 byty
        /// </summary>
        /// <param name="input">Boolovské pole</param>
        /// <returns>Jednorozměrné pole bytů, kde mdá každý pixel 3 byty</returns>
        public static byte[] BoolArrayToColByteArray(bool[] input)
        {
            byte[] output = new byte[input.Length * 3];
            int l = 0;
            for (int i = 0; i < input.Length; i++)
            {
                byte val = input[i] ? (byte)255 : (byte)0;
                l = i * 3;
                output[l] = val;
                output[l + 1] = val;
                output[l + 2] = val;
            }
            return output;
        }

        /// <summary>
        /// Vygenerovat průhlednou bitmapu z boolovského pole
        /// </summary>
        /// <param name="input">Boolovské pole obrázku, kde jeden prvek reprezentuje jeden pixel</param>
        /// <param name="width">Šířka</param>
        /// <param name="height">Výška</param>
        /// <returns>Bitmapa, kde jsou bílé pixely průhledné</returns>
        public static Bitmap BoolArrayToBitmapTransparent(bool[] input, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);

            byte[] bwInput = new byte[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                bwInput[i] = input[i] ? (byte)255 : (byte)0;
            }

            BitmapData imageData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] bitmapBytes = new byte[Math.Abs(imageData.Stride) * bitmap.Height];
            IntPtr data = imageData.Scan0;
            Marshal.Copy(data, bitmapBytes, 0, bitmapBytes.Length);

            int stride = imageData.Stride;
            int j = 0;
            int m = 0;

            for (int i = 0; i < width; i++)
            {
                for (int k = 0; k < height; k++)
                {
                    // At 4 bytes per pixel, alpha is 255 minus the grey value: true (255, white)
                    // becomes fully transparent and false (black) becomes opaque.
                    j = (i * 4) + stride * k;
                    m = k * width + i;

                    bitmapBytes[j] = bwInput[m];
                    bitmapBytes[j + 1] = bwInput[m];
                    bitmapBytes[j + 2] = bwInput[m];
                    bitmapBytes[j + 3] = (byte)(255 - bwInput[m]);
                }
            }

            Marshal.Copy(bitmapBytes, 0, data, bitmapBytes.Length);
            bitmap.UnlockBits(imageData);

            return bitmap;
        }

        /// <summary>
        /// Převézt pole bytů z barevného obrázku (třikrát 1 bajt na každý pixel) na pole boolů, kde "true" je pixel v popředí
        /// </summary>
        /// <param name="input">Vstupní obrázek, kde každý pixel jsou 3 byty</param>
        /// <returns>Výstupní black-white pole</returns>
        public static bool[] ColByteArrayToBoolArray(byte[] input)
        {
            bool[] output = new bool[input.Length / 3];

            for (int i = 0; i < output.Length; i++)
            {
                // The pixel is foreground when the mean of its three channels is 85 or less (the
                // darkest third); for example, (90,80,80) averages 83 and is counted as
                // foreground.
                output[i] = (input[i * 3] + input[i * 3 + 1] + input[i * 3 + 2]) / 3 <= 85;
            }

            return output;
        }
    }
}
