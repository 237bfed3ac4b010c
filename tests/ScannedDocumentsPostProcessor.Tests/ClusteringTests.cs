using ScannedDocumentsPostProcessor.Clustering;
using Xunit;

namespace ScannedDocumentsPostProcessor.Tests
{
    public class ClusteringTests
    {
        [Fact]
        public void OnlyItemsAtNoDistanceFromTheCentroidJoinIt()
        {
            // Items 0, 1 and 2 are alike; 3 is near 0 but not alike; 4 is far from all.
            double[] distances =
            {
                0, 0, 0, 5, 90,
                0, 0, 0, 6, 90,
                0, 0, 0, 6, 90,
                5, 6, 6, 0, 90,
                90, 90, 90, 90, 0,
            };

            int[] centroids = ClusteringAlgorithm.Cluster(5, distances);

            Assert.Equal(centroids[0], centroids[1]);
            Assert.Equal(centroids[0], centroids[2]);
            Assert.InRange(centroids[0], 0, 2);
            Assert.Equal(3, centroids[3]);
            Assert.Equal(4, centroids[4]);
        }
    }
}
