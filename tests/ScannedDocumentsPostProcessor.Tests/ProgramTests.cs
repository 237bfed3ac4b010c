using System;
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
            string shortPage = TestPages.Save(TestPages.Text(2, 1), directory, "short.png");
            string longPage = TestPages.Save(TestPages.Text(6, 2), directory, "long.png");
            string pdf = Path.Combine(directory, "out.pdf");

            Assert.Equal(0, Program.Main(new[] { pdf, shortPage, longPage }));

            WrittenPdf written = new WrittenPdf(pdf);
            Assert.Equal(2, written.PageCount);
            // The page of six lines comes second, with three times the characters of the first.
            Assert.True(written.Placements(1).Count * 2 < written.Placements(2).Count);
        }

        [Fact]
        public void TooFewArgumentsPrintTheUsageAndWriteNothing()
        {
            string pdf = Path.Combine(TestPages.NewDirectory(), "out.pdf");
            StringWriter error = new StringWriter();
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
            Assert.False(File.Exists(pdf));
        }
    }
}
