/*
 * Tests the command-line entry point end to end. Main takes the output PDF path first and the page
 * images after it. On success it returns 0 and writes one PDF page per image, in the order given.
 * With too few arguments it returns a non-zero value, prints the usage text to standard error and
 * writes no file.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ConvertsEachPageIntoOnePdfPageInTheOrderGiven()
        {
            string directory = TestPages.NewDirectory();
            // System.Drawing's own GIF (8 bpp indexed) and JPEG (no resolution) encoders, as scans come.
            string shortPage = TestPages.Save(TestPages.Text(2, 1), directory, "short.gif", ImageFormat.Gif);
            // This page has zero lines of text, so it is blank.
            string blankPage = TestPages.Save(TestPages.Text(0, 3), directory, "blank.png", ImageFormat.Png);
            string longPage = TestPages.Save(TestPages.Text(6, 2), directory, "long.jpg", ImageFormat.Jpeg);
            string pdf = Path.Combine(directory, "out.pdf");

            // The blank page is given in the middle, so its place in the output checks the page
            // order.
            Assert.Equal(0, Program.Main(new[] { pdf, shortPage, blankPage, longPage }));

            WrittenPdf written = new WrittenPdf(pdf);
            Assert.Equal(3, written.PageCount);
            // The blank page stays, empty; the page of six lines comes last, with three times the
            // characters of the first.
            Assert.Empty(written.Placements(2));
            // Six lines against two should give about three times the placements. More than twice
            // is required.
            Assert.True(written.Placements(1).Count * 2 < written.Placements(3).Count);
        }

        [Fact]
        public void TooFewArgumentsPrintTheUsageAndWriteNothing()
        {
            string pdf = Path.Combine(TestPages.NewDirectory(), "out.pdf");
            StringWriter error = new StringWriter();
            // Standard error is redirected to capture the usage text. It is restored in the
            // finally block even if the assertion throws.
            TextWriter standardError = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.NotEqual(0, Program.Main(new[] { pdf }));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.StartsWith("Usage:", error.ToString());
            // Rejecting the arguments must happen before any output file is created.
            Assert.False(File.Exists(pdf));
        }
    }
}
