using ScannedDocumentsPostProcessor.Utils;
using System.Drawing;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    /// <summary>
    /// This class is used to perform skew correction on the passed in images.
    /// Correct the skew is very similar to deskewing the image in the image processing.
    /// </summary>
    class SkewCorrector
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SkewCorrector() { }

        /// <summary>
        /// Performs the skew correction on the image.
        /// </summary>
        /// <param name="originalImage">Original image</param>
        /// <returns>Returns a skew corrected version of the image.</returns>
        public Bitmap CorrectSkew(Bitmap originalImage)
        {
            // Width and height are read once here and passed to each mask step, which work on flat
            // arrays of w times h pixels.
            int h = originalImage.Height;
            int w = originalImage.Width;

            // initialize image preprocessor algorithm.
            ImagePreprocessor imagePreprocessor = new ImagePreprocessor(originalImage);

            // convert to grayscale (to be sure), although received image should
            // always be in grayscale
            byte[] grayscale = imagePreprocessor.convertToGrayscale();

            // binarize the image using bradley thresholding algorithm
            bool[] bradley = imagePreprocessor.binarizeImageBradley(grayscale);

            // The non-text mask is intersected with the binarized image, then removed from it by
            // XOR, leaving only the text pixels for angle detection.
            bool[] nonTextMask = imagePreprocessor.getNonTextMaskBloomberg(bradley, w, h);
            bool[] resultMask = imagePreprocessor.operationAnd(nonTextMask, bradley);

            bool[] imageResult = imagePreprocessor.operationXor(bradley, resultMask);

            // The Hough transform searches only the angle range from the settings, so tilts
            // outside that range are not found.
            HoughTransformAlgorithm transformAlgorithm = new HoughTransformAlgorithm(w, h, Settings.HoughTransformMaxTheta, Settings.HoughTransformRangeTheta);
            transformAlgorithm.Initialize(imageResult, w, h);

            float angle = (float)transformAlgorithm.calculateRotationOfDocument();

            // Rotating by the negated measured angle turns the page back toward level. The
            // original bitmap is passed in and a separate result is returned.
            return BitmapHelper.RotateImage(originalImage, -angle);
        }
    }
}
