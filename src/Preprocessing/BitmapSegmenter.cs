/*
 * Splits one scanned page into ruling lines, picture regions and character-sized components.
 * Segment binarizes the page, finds and blanks line segments, derives picture regions from a
 * non-text mask, blanks those regions and labels what remains; components too large for a
 * character join the picture list. Results are kept in fields and read through the getters after
 * Segment has run, and are null before that. In the boolean images, false pixels are the ones
 * LineFinder and ConnectedComponentsLabeling treat as foreground.
 */
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    class BitmapSegmenter
    {
        private Bitmap[] _imageBitmaps;
        private ComponentBoundingBox[] _imageBoundingBoxes;
        private ComponentBoundingBox[] _characterBoundingBoxes;
        private LineModel[] _lines;
        private int[] _bitmapCharacterBoundingBoxLabels;

        public BitmapSegmenter()
        {
        }

        public void Segment(Bitmap originalImage, double documentHeightInches)
        {
            int width = originalImage.Width;
            int height = originalImage.Height;
            ImagePreprocessor original = new ImagePreprocessor(originalImage);
            bool[] image = original.binarizeImageBradley(original.convertToGrayscale());

            LineFinder lineFinder = new LineFinder(image, width, height, documentHeightInches);
            LineModel[] lineModels = lineFinder.GetLineSegments();
            // noLines is the binarized page with every found line rectangle set to background.
            bool[] noLines = lineFinder.RemoveLineSegments(image, lineModels);

            // The dilation size is half the largest accepted line thickness plus one pixel.
            bool[] linesForDilate = original.dilate(noLines, lineFinder.MaxThickness / 2 + 1);
            image = original.operationAnd(linesForDilate, image);

            bool[] mask = original.getNonTextMaskBloomberg(image, width, height);
            original.operationAnd(mask, image);

            ConnectedComponentsLabeling ccl = new ConnectedComponentsLabeling();
            int[] labeledForImages = ccl.GetConnectedComponents(mask, width, height);
            // Boxes of the mask's components are built, merged where they overlap or touch, and
            // only those at least the character size limit in both dimensions stay as picture
            // regions.
            ComponentBoundingBox[] images = ccl.GetComponentBoundingBoxes(labeledForImages, width, height);

            images = ccl.GetComponentBoundingBoxesOfOverlappingBoxes(images, width, height);
            images = ccl.GetOnlyImageBoxesBySize(images, height, documentHeightInches);

            // Picture regions are blanked so their pixels are not labeled as characters below.
            noLines = ccl.CutBoxesFrom(images, noLines, width, height);

            int[] labeled = ccl.GetConnectedComponents(noLines, width, height);
            ComponentBoundingBox[] boxes = ccl.GetComponentBoundingBoxes(labeled, width, height);

            // Character size limit in pixels. Example: a 3300 pixel page described as 11 inches
            // with a limit of 0.5 inches gives 150.
            int maximumBoxSize = (int)Math.Round(originalImage.Height * Settings.MaxPhysicalCharacterDimension / documentHeightInches);

            List<ComponentBoundingBox> boxesNew = new List<ComponentBoundingBox>();
            List<ComponentBoundingBox> imageList = new List<ComponentBoundingBox>();
            // Index of the last mask-derived picture region; entries after it in images are
            // oversized components added below.
            int imageCount = images.Length - 1;

            for (int i = 0; i < images.Length; i++)
            {
                imageList.Add(images[i]);
            }
            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i].Width > maximumBoxSize || boxes[i].Height > maximumBoxSize)
                {
                    imageList.Add(boxes[i]);
                    continue;
                }
                boxesNew.Add(boxes[i]);
            }
            boxes = boxesNew.ToArray();//character boxes
            images = imageList.ToArray();//image boxes

            Bitmap[] imageBitmapsNew = new Bitmap[images.Length];
            for (int i = 0; i < images.Length; i++)
            {
                Bitmap bitmap = BitmapHelper.CropImage(originalImage, new Rectangle(images[i].MinX, images[i].MinY, images[i].Width, images[i].Height));
                // Only mask-derived regions get histogram equalisation; oversized components are
                // cropped from the original unchanged.
                if (i <= imageCount)
                {
                    ImagePreprocessor preprocessor = new ImagePreprocessor(bitmap);
                    preprocessor.convertToGrayscale();
                    byte[] histogramArray = preprocessor.applyHistogramEqualisation();
                    Bitmap cropped = bitmap;
                    bitmap = BitmapConverter.ByteArrayToBitmap(histogramArray, bitmap.Width, bitmap.Height);
                    // The crop is disposed once the equalised bitmap replaces it.
                    cropped.Dispose();
                }
                imageBitmapsNew[i] = bitmap;
            }

            _imageBitmaps = imageBitmapsNew;
            _imageBoundingBoxes = images;
            _characterBoundingBoxes = boxes;
            _lines = lineModels;
            // Label map of noLines; each character box's LabelIndex matches the label of its
            // pixels here, and labels of components moved to the picture list remain in it too.
            _bitmapCharacterBoundingBoxLabels = labeled;
        }

        public Bitmap[] GetImageBitmaps()
        {
            return _imageBitmaps;
        }

        public ComponentBoundingBox[] GetImageBoundingBoxes()
        {
            return _imageBoundingBoxes;
        }

        public ComponentBoundingBox[] GetCharacterBoundingBoxes()
        {
            return _characterBoundingBoxes;
        }

        public LineModel[] GetLines()
        {
            return _lines;
        }

        public int[] GetBitmapCharacterBoundingBoxLabels() {
            return _bitmapCharacterBoundingBoxLabels;
        }
    }
}
