/*
 * Tests each preprocessing stage: skew correction, the Hough transform, segmentation into
 * pictures, rules and characters, line finding, connected-component labelling, Bradley
 * thresholding and morphology. Binary images are row-major arrays of width × height, indexed x + y
 * × width. In these arrays true is background and false is ink, as the tests build them.
 */
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Preprocessing;
using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class PreprocessingTests
    {
        [Theory]
        [InlineData(3.0)]
        [InlineData(-2.0)]
        public void SkewCorrectorLevelsATiltedPage(double degrees)
        {
            // The page has twenty lines of text starting at row 150, all below the rule drawn
            // next.
            Bitmap page = TestPages.Text(20, 3);
            // A rule above the text: its slope on the corrected page is the tilt that is left.
            using (Graphics g = Graphics.FromImage(page))
            {
                // The rule is 2 pixels high and covers x 170..1069 at row 100. It is the highest
                // ink on the page.
                g.FillRectangle(Brushes.Black, 170, 100, 900, 2);
            }
            // The rotation helper takes radians, so degrees are converted first.
            Bitmap tilted = BitmapHelper.RotateImage(page, (float)(degrees * Math.PI / 180));

            Bitmap level = new SkewCorrector().CorrectSkew(tilted);

            double left = TopmostDarkPixel(level, 300);
            double right = TopmostDarkPixel(level, 950);
            // The two columns fall on the rule, 650 pixels apart. The angle of the line through
            // their top pixels is the tilt still left. For example, a 2-pixel rise over 650 pixels
            // is about 0.18°, just inside the allowed ±0.2°.
            Assert.InRange(Math.Atan2(right - left, 650) * 180 / Math.PI, -0.2, 0.2);
        }

        /// <summary>
        /// Walks down the column from row 0 and returns the first row whose red channel is below
        /// 128.
        /// </summary>
        private static int TopmostDarkPixel(Bitmap page, int x)
        {
            int y = 0;
            while (page.GetPixel(x, y).R >= 128)
            {
                y++;
            }
            return y;
        }

        [Fact]
        public void HoughTransformOfAnEmptyPageKeepsItLevel()
        {
            HoughTransformAlgorithm hough = new HoughTransformAlgorithm(40, 30, Settings.HoughTransformMaxTheta, Settings.HoughTransformRangeTheta);
            // The image is all true, so it is a 40 × 30 page with no ink. With nothing to measure,
            // the rotation must come out as 0.
            hough.Initialize(Enumerable.Repeat(true, 40 * 30).ToArray(), 40, 30);
            Assert.Equal(0, hough.calculateRotationOfDocument());
        }

        [Fact]
        public void SegmenterCutsAPictureOutOfTheTextAndFindsNoneOnAPageOfText()
        {
            // The text lines skip the band around the picture, so the text and the picture do not
            // touch.
            Bitmap page = TestPages.Text(14, 4, true);
            TestPages.DrawPicture(page);
            BitmapSegmenter segmenter = new BitmapSegmenter();

            segmenter.Segment(page, Settings.DefaultDocumentHeight);

            ComponentBoundingBox box = Assert.Single(segmenter.GetImageBoundingBoxes());
            Rectangle picture = TestPages.Picture;
            Assert.InRange(box.MinX, picture.Left - 3, picture.Left + 3);
            Assert.InRange(box.MinY, picture.Top - 3, picture.Top + 3);
            // Rectangle.Right and Bottom are one past the last pixel (450 + 300 = 750, so the last
            // column is 749). That is why the inclusive maximum edges get a lower tolerance of 4
            // and an upper one of 2.
            Assert.InRange(box.MaxX, picture.Right - 4, picture.Right + 2);
            Assert.InRange(box.MaxY, picture.Bottom - 4, picture.Bottom + 2);
            // Grayscale and equalised: a quarter of the pixels lies below a quarter of the range,
            // where the drawn gradient has far fewer.
            Bitmap bitmap = Assert.Single(segmenter.GetImageBitmaps());
            int dark = 0;
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    // Equal R, G and B in every pixel shows that the cut-out picture is grayscale.
                    Assert.True(pixel.R == pixel.G && pixel.G == pixel.B);
                    dark += pixel.R < 64 ? 1 : 0;
                }
            }
            Assert.InRange(dark / (double)(bitmap.Width * bitmap.Height), 0.2, 0.3);
            ComponentBoundingBox[] characters = segmenter.GetCharacterBoundingBoxes();
            Assert.True(characters.Length > 300);
            // This is an overlap test on both axes: no character box may touch the picture box.
            Assert.DoesNotContain(characters, c => c.MaxX >= box.MinX && c.MinX <= box.MaxX && c.MaxY >= box.MinY && c.MinY <= box.MaxY);

            BitmapSegmenter textOnly = new BitmapSegmenter();
            // The same seed draws the same text, but with no picture painted in.
            textOnly.Segment(TestPages.Text(14, 4, true), Settings.DefaultDocumentHeight);
            Assert.Empty(textOnly.GetImageBoundingBoxes());
        }

        [Fact]
        public void ComponentsLargerThanACharacterBecomePicturesKeptAsCropped()
        {
            Bitmap page = TestPages.Text(3, 5);
            using (Graphics g = Graphics.FromImage(page))
            using (Pen pen = new Pen(Color.Red, 4))
            {
                // The pen is centred on the outline, so the ring reaches about 2 pixels outside
                // the 400..550 square. That is why MinX and MinY may be as low as 396 and 596.
                g.DrawEllipse(pen, 400, 600, 150, 150);
            }
            BitmapSegmenter segmenter = new BitmapSegmenter();

            segmenter.Segment(page, Settings.DefaultDocumentHeight);

            ComponentBoundingBox box = Assert.Single(segmenter.GetImageBoundingBoxes());
            Assert.InRange(box.MinX, 396, 400);
            Assert.InRange(box.MinY, 596, 600);
            // In colour, as cut from the page.
            Bitmap bitmap = Assert.Single(segmenter.GetImageBitmaps());
            // (475, 600) is the top of the ring, at the centre column 400 + 75. The same pixel in
            // the crop sits at that point minus the box's corner.
            Assert.Equal(Color.Red.ToArgb(), page.GetPixel(475, 600).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(475 - box.MinX, 600 - box.MinY).ToArgb());
        }

        [Fact]
        public void RulesAreFoundAndKeptOutOfTheCharacters()
        {
            Bitmap page = TestPages.Text(6, 6);
            using (Graphics g = Graphics.FromImage(page))
            {
                // This rule covers x 120..1119 and y 120..122. The vertical rule below covers x
                // 80..82 and y 150..389. Line ends are inclusive.
                g.FillRectangle(Brushes.Black, 120, 120, 1000, 3);
                g.FillRectangle(Brushes.Black, 80, 150, 3, 240);
            }
            BitmapSegmenter segmenter = new BitmapSegmenter();

            segmenter.Segment(page, Settings.DefaultDocumentHeight);

            LineModel[] lines = segmenter.GetLines();
            Assert.Equal(2, lines.Length);
            Assert.Contains(lines, l => l.X0 == 120 && l.X1 == 1119 && l.Y0 == 120 && l.Y1 == 122);
            Assert.Contains(lines, l => l.X0 == 80 && l.X1 == 82 && l.Y0 == 150 && l.Y1 == 389);
            // The text starts at x 120 and y 150. So a character box that reaches row 122 or
            // column 82 would contain rule pixels.
            Assert.DoesNotContain(segmenter.GetCharacterBoundingBoxes(), c => c.MinY <= 122 || c.MinX <= 82);
            Assert.Empty(segmenter.GetImageBoundingBoxes());
        }

        [Fact]
        public void LineFinderDropsBarsThickerThanARule()
        {
            // 100 pixels an inch: the thickest rule is round(2.5) = 2 pixels.
            bool[] image = Enumerable.Repeat(true, 400 * 400).ToArray();
            // The two bars share x 20..299. One is 2 rows high (50 and 51), the other 10 rows high
            // (200 to 209).
            for (int x = 20; x < 300; x++)
            {
                image[x + 50 * 400] = false;
                image[x + 51 * 400] = false;
                for (int y = 200; y < 210; y++)
                {
                    image[x + y * 400] = false;
                }
            }

            // Only the 2-row bar survives as a segment, and the 10-row bar is dropped.
            LineModel line = Assert.Single(new LineFinder(image, 400, 400, 4.0).GetLineSegments());

            Assert.Equal(50, line.Y0);
            Assert.Equal(51, line.Y1);
        }

        [Fact]
        public void LabellingJoinsTheArmsOfOneShapeAndCountsSeparateShapes()
        {
            // A U whose arms meet only at the bottom row, and a dot beside it.
            string[] rows = { "X.X.X", "X.X..", "XXX.." };
            // 'X' becomes false (ink) and '.' becomes true (background).
            bool[] image = rows.SelectMany(row => row.Select(c => c != 'X')).ToArray();
            ConnectedComponentsLabeling labeling = new ConnectedComponentsLabeling();

            // The labels from GetConnectedComponents are turned into one box per component.
            ComponentBoundingBox[] boxes = labeling.GetComponentBoundingBoxes(labeling.GetConnectedComponents(image, 5, 3), 5, 3);

            Assert.Equal(2, boxes.Length);
            // The arms in columns 0 and 2 join only through the bottom row, so together they form
            // one box spanning 0..2 by 0..2. The empty column 3 keeps the dot at (4, 0) separate.
            Assert.Equal(new[] { 0, 0, 2, 2 }, new[] { boxes[0].MinX, boxes[0].MinY, boxes[0].MaxX, boxes[0].MaxY });
            Assert.Equal(new[] { 4, 0, 4, 0 }, new[] { boxes[1].MinX, boxes[1].MinY, boxes[1].MaxX, boxes[1].MaxY });
        }

        [Fact]
        public void BradleyThresholdFollowsTheLocalBrightness()
        {
            // Gray paper on the left with a darker mark, white paper on the right with a light gray
            // mark, and a black block that stays foreground although it is its own neighbourhood.
            Bitmap bitmap = new Bitmap(80, 40);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // The left half is grey 150 with a 110 mark at (10, 10). The right half stays
                // white, with a 200 mark at (60, 10).
                g.FillRectangle(new SolidBrush(Color.FromArgb(150, 150, 150)), 0, 0, 40, 40);
                g.FillRectangle(new SolidBrush(Color.FromArgb(110, 110, 110)), 10, 10, 2, 2);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 60, 10, 2, 2);
            }
            ImagePreprocessor preprocessor = new ImagePreprocessor(bitmap);

            bool[] binary = preprocessor.binarizeImageBradley(preprocessor.convertToGrayscale());

            // Both marks are ink even though 200 is lighter than the left half's paper, because
            // each is judged against its own neighbourhood.
            Assert.False(binary[10 + 10 * 80]);
            Assert.False(binary[60 + 10 * 80]);
            Assert.True(binary[30 + 30 * 80]);
            Assert.True(binary[70 + 30 * 80]);
            Bitmap black = new Bitmap(10, 10);
            ImagePreprocessor blackPreprocessor = new ImagePreprocessor(black);
            // An all-zero grayscale input, black everywhere, must come out with no background
            // pixel at all.
            Assert.DoesNotContain(true, blackPreprocessor.binarizeImageBradley(new byte[100]));
        }

        [Fact]
        public void MorphologyGrowsAndCombinesTheForeground()
        {
            ImagePreprocessor preprocessor = new ImagePreprocessor(new Bitmap(7, 7));
            bool[] dot = Enumerable.Repeat(true, 49).ToArray();
            dot[3 + 3 * 7] = false;

            // Dilating by 2 grows the single ink pixel at (3, 3) into a 5 × 5 ink square. Pixels
            // where |x − 3| ≤ 2 and |y − 3| ≤ 2 become false, and the rest stay true.
            bool[] grown = preprocessor.dilate(dot, 2);

            for (int i = 0; i < 49; i++)
            {
                Assert.Equal(Math.Abs(i % 7 - 3) > 2 || Math.Abs(i / 7 - 3) > 2, grown[i]);
            }
            bool[] a = { false, false, true, true };
            bool[] b = { false, true, false, true };
            // The result is false only where both inputs are false: the ink common to both images.
            Assert.Equal(new[] { false, true, true, true }, preprocessor.operationAnd(a, b));
            // The result is false (ink) exactly where the two inputs differ.
            Assert.Equal(new[] { true, false, false, true }, preprocessor.operationXor(a, b));
            // The inputs must not be changed by the operations.
            Assert.Equal(new[] { false, false, true, true }, a);
        }
    }
}
