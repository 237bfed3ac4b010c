/*
 * Runs the whole pipeline on one page and writes a PDF. The page holds text, a picture and a
 * one-pixel rule. iTextSharp, reached through the lgpl extern alias, reads the file back. The test
 * checks that each character cluster becomes one soft-masked image, drawn once per character
 * position, and that the picture sits where it was painted. It also checks that the rule becomes a
 * filled bar the size of its pixels.
 */
extern alias lgpl;

using lgpl::iTextSharp.text.pdf;
using ScannedDocumentsPostProcessor.Postprocessing;
using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class PdfCreatorTests
    {
        [Fact]
        public void PdfDrawsOneImagePerClusterThePictureAndTheRulesWhereTheyWere()
        {
            Bitmap page = TestPages.Text(10, 13, true);
            TestPages.DrawPicture(page);
            using (Graphics g = Graphics.FromImage(page))
            {
                // The rule covers x 120..1119 on row 120 only.
                g.FillRectangle(Brushes.Black, 120, 120, 1000, 1);
            }
            DocumentProcessor document = new DocumentProcessor(1);
            document._stateReporter = (phase, stepsTotal, stepsCurrent) => { };
            document.ProcessNextPage(page);
            string pdf = Path.Combine(TestPages.NewDirectory(), "out.pdf");

            PdfCreator.CreatePDFFrom(document, pdf);

            WrittenPdf written = new WrittenPdf(pdf);
            Assert.Equal(1, written.PageCount);
            // A4 is 595 x 842 points; the page is 1240 x 1754 pixels.
            float scaleX = 595f / TestPages.Width;
            // This gives about 0.48 points per pixel on each axis.
            float scaleY = 842f / TestPages.Height;
            Dictionary<string, PdfDictionary> images = written.Images(1);
            List<KeyValuePair<string, float[]>> placements = written.Placements(1);
            // Character shapes are the images that carry a soft mask. The picture has none, which
            // is how it is picked out below.
            string[] shapes = images.Keys.Where(name => images[name].Get(PdfName.Smask) != null).ToArray();
            Assert.Equal(document.GetCharacterClusters().Length, shapes.Length);
            Assert.Equal(document.GetCharacterPositions(0).Length, placements.Count(p => shapes.Contains(p.Key)));
            // Each shape is drawn at more than five positions on average, so shapes really are
            // shared.
            Assert.True(shapes.Length * 5 < document.GetCharacterPositions(0).Length);
            // The shapes' backgrounds stay transparent.
            Assert.All(shapes, name =>
            {
                // These are the decoded bytes of the mask stream. Both fully transparent (0) and
                // fully opaque (255) values must occur.
                byte[] alpha = PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(images[name].Get(PdfName.Smask)));
                Assert.Contains((byte)0, alpha);
                Assert.Contains((byte)255, alpha);
            });

            float[] picture = placements.Single(p => !shapes.Contains(p.Key)).Value;
            Rectangle drawn = TestPages.Picture;
            Assert.Equal(drawn.X * scaleX, picture[0], 0);
            // PDF y runs up from the bottom of the page, so the picture's lower edge is measured
            // from the page foot. Here (1754 − 700) × 842 / 1754 ≈ 505.97 points. A precision of 0
            // compares after rounding.
            Assert.Equal((TestPages.Height - drawn.Bottom) * scaleY, picture[1], 0);
            Assert.Equal(drawn.Width * scaleX, picture[2], 0);

            // The rule's bar covers exactly its pixels: 1000 long and 1 high.
            Assert.Contains(written.FilledBars(1), bar =>
                Math.Abs(bar[0] - 120 * scaleX) < 0.1 && Math.Abs(bar[2] - bar[0] - 1000 * scaleX) < 0.1
                && Math.Abs(bar[1] - (TestPages.Height - 120) * scaleY) < 0.1 && Math.Abs(bar[1] - bar[3] - scaleY) < 0.1);
        }
    }
}
