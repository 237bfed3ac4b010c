/*
 * Tests the step that turns processed pages into shared character shapes plus the positions where
 * they occur. It checks one page through PageProcessor, then two pages through DocumentProcessor
 * sharing one set of clusters. It also checks the order and counting of progress reports across a
 * document.
 */
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Postprocessing;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class PostprocessingTests
    {
        [Fact]
        public void PageProcessorStoresEachShapeOnceAndPlacesItAtEveryOccurrence()
        {
            // The page has eight lines of eight words each, generated from seed 8.
            Bitmap page = TestPages.Text(8, 8);
            PageProcessor processor = new PageProcessor();
            processor._stateReporter = (phase, stepsTotal, stepsCurrent) => { };

            processor.ProcessPage(page, Settings.DefaultDocumentHeight);

            CharacterClusterModel[] clusters = processor.GetCharacterClusters();
            CharacterPositionModel[] positions = processor.GetCharacterPositions();
            Assert.True(positions.Length > 200);
            // The text is built from only eight distinct words, so the cluster count stays below a
            // fifth of the number of positions.
            Assert.True(clusters.Length * 5 < positions.Length);
            Assert.All(positions, p => Assert.InRange(p.GetClusterIndex(), 0, clusters.Length - 1));
            // Each position lies on a line of text and covers dark pixels of the page.
            Assert.All(positions, p =>
            {
                Assert.InRange(p.GetMaxY(), TestPages.FirstLineTop, TestPages.FirstLineTop + 8 * TestPages.LineSpacing);
                // A box's rows run from MaxY − Height + 1 to MaxY. At least one pixel in the box
                // must be darker than 128 in the red channel.
                Assert.Contains(Enumerable.Range(p.GetMinX(), p.GetWidth()),
                    x => Enumerable.Range(p.GetMaxY() - p.GetHeight() + 1, p.GetHeight()).Any(y => page.GetPixel(x, y).R < 128));
            });
        }

        [Fact]
        public void ShapesSeenOnSeveralPagesAreStoredOnce()
        {
            // The constructor gets the page count. The progress test below shows how it feeds the
            // reported totals.
            DocumentProcessor document = new DocumentProcessor(2);
            document._stateReporter = (phase, stepsTotal, stepsCurrent) => { };

            document.ProcessNextPage(TestPages.Text(4, 9));
            // The cluster count is taken after the first page, so the growth caused by the second
            // page can be measured.
            int firstPageClusters = document.GetCharacterClusters().Length;
            document.ProcessNextPage(TestPages.Text(4, 10));

            int clusters = document.GetCharacterClusters().Length;
            HashSet<int> firstPage = new HashSet<int>(document.GetCharacterPositions(0).Select(p => p.GetClusterIndex()));
            int[] secondPage = document.GetCharacterPositions(1).Select(p => p.GetClusterIndex()).ToArray();
            // The second page has the same words in another order, so nearly all its shapes are
            // those of the first page.
            Assert.True(clusters < firstPageClusters + 5);
            Assert.All(firstPage, index => Assert.InRange(index, 0, clusters - 1));
            Assert.All(secondPage, index => Assert.InRange(index, 0, clusters - 1));
            // More than 95 % of the second page's positions must reuse a cluster index that the
            // first page already used.
            Assert.True(secondPage.Count(firstPage.Contains) > 0.95 * secondPage.Length);
        }

        [Fact]
        public void ProgressCountsDocumentWideStepsEndingAtTheTotal()
        {
            DocumentProcessor document = new DocumentProcessor(2);
            List<string> reports = new List<string>();
            // Each report is recorded as "phase current/total".
            document._stateReporter = (phase, stepsTotal, stepsCurrent) => reports.Add(phase + " " + stepsCurrent + "/" + stepsTotal);

            document.ProcessNextPage(TestPages.Text(1, 11));
            document.ProcessNextPage(TestPages.Text(1, 12));

            // Each page reports three phases. The step counter keeps running across pages, and
            // with two pages the total is 2 × 3 = 6 from the first report on.
            Assert.Equal(new[] { "SkewCorrection 1/6", "Segmentation 2/6", "Clustering 3/6", "SkewCorrection 4/6", "Segmentation 5/6", "Clustering 6/6" }, reports);
        }
    }
}
