/*
 * Tests the clustering step at three levels. The first test clusters a small distance matrix
 * directly. The second runs a whole page through PageProcessor and checks that two similar letter
 * shapes still get separate clusters. The third checks how ComponentBoundingBox.AdjustTo resizes a
 * member's box to match the representative's box.
 */
using ScannedDocumentsPostProcessor.Clustering;
using ScannedDocumentsPostProcessor.Postprocessing;
using ScannedDocumentsPostProcessor.Preprocessing;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class ClusteringTests
    {
        [Fact]
        public void ItemsWithinTheMaximumDistanceJoinOneCluster()
        {
            // Items 0, 1 and 2 are alike but not equal; 3 is farther than the maximum from all.
            double near = Settings.ClusteringMaxDistance / 4;
            // The matrix is 4 × 4, flattened row by row, symmetric, with zeros on the diagonal.
            // The farthest pair inside the group, items 1 and 2, is 3 × near, three quarters of
            // the maximum, so every pair in the group is within reach.
            double far = Settings.ClusteringMaxDistance * 2;
            double[] distances =
            {
                0, near, 2 * near, far,
                near, 0, 3 * near, far,
                2 * near, 3 * near, 0, far,
                far, far, far, 0,
            };

            // Cluster returns one entry per item: the index of the item chosen as that item's
            // centroid.
            int[] centroids = ClusteringAlgorithm.Cluster(4, distances);

            Assert.Equal(centroids[0], centroids[1]);
            Assert.Equal(centroids[0], centroids[2]);
            // The centroid is one of the group's own items, so its index must be 0, 1 or 2.
            Assert.InRange(centroids[0], 0, 2);
            Assert.Equal(3, centroids[3]);
        }

        [Fact]
        public void SmallLettersOfDifferentShapesStayInTwoClusters()
        {
            // Letters of 11 pt text scanned at 150 dpi, with strokes one pixel wide: an "o" and an
            // "e" differ only next to each other's edges.
            Bitmap page = new Bitmap(TestPages.Width, TestPages.Height);
            // Setting 150 dpi before creating the Graphics makes the 11 pt font render at scan
            // size, about 11 / 72 × 150 ≈ 23 pixels to the em.
            page.SetResolution(TestPages.Dpi, TestPages.Dpi);
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font("DejaVu Serif", 11f))
            {
                g.Clear(Color.White);
                // Without anti-aliasing every pixel is pure black or white, so the letters keep
                // their one-pixel strokes with no grey edges.
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                g.DrawString("o o o o o o o o", font, Brushes.Black, 120, TestPages.FirstLineTop);
                g.DrawString("e e e e e e e e", font, Brushes.Black, 120, TestPages.FirstLineTop + TestPages.LineSpacing);
            }
            PageProcessor processor = new PageProcessor();
            // A do-nothing progress reporter is set before processing, so progress reports go
            // nowhere.
            processor._stateReporter = (phase, stepsTotal, stepsCurrent) => { };

            processor.ProcessPage(page, Settings.DefaultDocumentHeight);

            // A position whose bottom row lies above the second line's top belongs to the "o" line
            // (key true). All others belong to the "e" line (key false).
            ILookup<bool, int> clustersByLine = processor.GetCharacterPositions()
                .ToLookup(p => p.GetMaxY() < TestPages.FirstLineTop + TestPages.LineSpacing, p => p.GetClusterIndex());
            Assert.Equal(8, clustersByLine[true].Count());
            Assert.Equal(8, clustersByLine[false].Count());
            // No cluster index is shared between the two lines, so an "o" and an "e" were never
            // merged.
            Assert.Empty(clustersByLine[true].Intersect(clustersByLine[false]));
        }

        [Fact]
        public void AMembersBoxTakesTheRepresentativesSizeAboutItsOwnCentre()
        {
            ComponentBoundingBox wide = new ComponentBoundingBox { MinX = 10, MaxX = 19, MinY = 20, MaxY = 27 };
            ComponentBoundingBox narrow = new ComponentBoundingBox { MinX = 50, MaxX = 55, MinY = 60, MaxY = 63 };

            // The wide box spans x 10..19 (10 wide) and y 20..27 (8 high), with its centre at
            // (14.5, 23.5). Taking narrow's 6 × 4 size about that centre gives x 12..17 and y
            // 22..25.
            wide.AdjustTo(narrow);
            // Narrow is centred at (52.5, 61.5). Growing it to 10 × 8 about that centre gives x
            // 48..57 and y 58..65. A fresh box is used here because wide has already changed.
            narrow.AdjustTo(new ComponentBoundingBox { MinX = 0, MaxX = 9, MinY = 0, MaxY = 7 });

            Assert.Equal(new[] { 12, 17, 22, 25 }, new[] { wide.MinX, wide.MaxX, wide.MinY, wide.MaxY });
            Assert.Equal(new[] { 48, 57, 58, 65 }, new[] { narrow.MinX, narrow.MaxX, narrow.MinY, narrow.MaxY });
        }
    }
}
