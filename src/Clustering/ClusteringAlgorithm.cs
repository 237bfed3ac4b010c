/*
 * Groups dataLength items by repeatedly merging clusters over a flattened square distance matrix,
 * where entry r * dataLength + c holds the distance from item r to item c. Cluster sorts every
 * matrix entry by distance and walks the pairs from nearest upward, merging two clusters only
 * under the centroid rule and restarting the walk after each merge. After a merge, updateCentroid
 * calls findCentroidForCluster, which picks the member with the smallest summed distance and
 * refreshes distancesToCentroids, the per-item distance to its centroid that later merge tests
 * read. The result names, for each item, the item index that serves as the centroid of its
 * cluster.
 */
using System;
using System.Collections.Generic;

namespace ScannedDocumentsPostProcessor.Clustering
{
    class ClusteringAlgorithm
    {
        /// <summary>
        /// Expects clusterdistances to hold dataLength * dataLength values and returns dataLength
        /// entries. Example with three items: if items 0 and 1 end up together with 1 as centroid
        /// and item 2 stays alone, the result is {1, 1, 2}.
        /// </summary>
        public static int[] Cluster(int dataLength, double[] clusterdistances)
        {
            DistancePair[] sortedListContents = new DistancePair[clusterdistances.Length];

            for (int i = 0; i < clusterdistances.Length; i++)
            {
                sortedListContents[i] = new DistancePair();

                sortedListContents[i].distance = clusterdistances[i];
                // Row and column of the flat index: with dataLength 4, entry 9 is the pair x 2, y
                // 1. Diagonal entries also become pairs, but their two items share a cluster, so
                // they never merge.
                sortedListContents[i].x = i / dataLength;
                sortedListContents[i].y = i % dataLength;

            }
            // Array.Sort is not stable, so pairs with equal distance may be visited in any order
            // relative to each other; both (x, y) and (y, x) are in the list.
            Array.Sort<DistancePair>(sortedListContents, (x, y) => x.distance.CompareTo(y.distance));
            LinkedList<DistancePair> sortedList = new LinkedList<DistancePair>(sortedListContents);

            double[] distancesToCentroids = new double[dataLength];

            int clusterCount = sortedListContents.Length;
            int[] clusters = new int[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                // Cluster IDs start out as item indices, so a cluster is named by one of its item
                // indices and centroids can be indexed by cluster ID.
                clusters[i] = i;
            }

            int columnIndex = 0;

            int currentX = 0;
            int currentY = 0;
            int currentClusterU = 0;
            int currentClusterV = 0;

            int tmpNumber = dataLength;
            int[] tmp = new int[dataLength];

            int[] centroids = new int[dataLength];

            for (int i = 0; i < dataLength; i++)
            {
                centroids[i] = -1;
            }
            // Every item is alone here, so each item becomes its own centroid and its
            // distancesToCentroids entry becomes its diagonal distance.
            updateCentroids(dataLength, tmp, centroids, clusters, clusterdistances, distancesToCentroids);

            LinkedListNode<DistancePair> node = sortedList.First;

            // The walk ends at the first pair farther than Settings.ClusteringMaxDistance, since
            // later pairs are no closer, or when columnIndex reaches the remaining count.
            while (node != null && columnIndex < clusterCount && node.Value.distance <= Settings.ClusteringMaxDistance
                && columnIndex < clusterdistances.Length)
            {
                currentX = node.Value.x;
                currentY = node.Value.y;
                // Merges only when currentX is the centroid of its cluster and currentY either is the
                // centroid of its own, as every single item is, or is no farther from currentX than
                // from its own centroid.
                if (clusters[currentX] != clusters[currentY] && centroids[clusters[currentX]] == currentX
                    && (centroids[clusters[currentY]] == currentY || node.Value.distance <= distancesToCentroids[currentY]))
                {
                    currentClusterU = clusters[currentX];
                    currentClusterV = clusters[currentY];
                    // Relabels all members of cluster V with U; ID V is then carried by no item,
                    // so its stale centroids entry is never read again.
                    for (int i = 0; i < clusters.Length; i++)
                    {
                        if (clusters[i] == currentClusterV)
                        {
                            clusters[i] = currentClusterU;
                        }
                    }

                    tmpNumber--;

                    // The merged cluster's centroid can change, which rewrites
                    // distancesToCentroids for all of its members and so changes later merge
                    // tests.
                    updateCentroid(dataLength, tmp, centroids, clusters, clusterdistances, clusters[currentX],
                        distancesToCentroids);

                    sortedList.Remove(node);

                    // Scanning restarts at the nearest remaining pair, because the new centroid
                    // may now accept pairs that were skipped earlier.
                    node = sortedList.First;
                    clusterCount--;
                    columnIndex = currentClusterV;
                    continue;
                }
                node = node.Next;
                columnIndex++;
            }

            int[] ret = new int[clusters.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                // Maps each item to the item index of its cluster's centroid.
                ret[i] = centroids[clusters[i]];
            }
            return ret;
        }

        private static void updateCentroid(int dataLength, int[] tmp, int[] centroids, int[] clusters,
            double[] clusterdistances, int clusterID, double[] distancesToCentroids)
        {
            centroids[clusterID] = findCentroidForCluster(tmp, clusterID, clusters, clusterdistances,
                distancesToCentroids);
        }

        private static void updateCentroids(int dataLength, int[] tmp, int[] centroids, int[] clusters,
            double[] clusterdistances, double[] distancesToCentroids)
        {
            for (int i = 0; i < dataLength; i++)
            {
                // The cluster of item i is recomputed once per member, so a cluster of k items is
                // evaluated k times; at the single call before any merge every cluster has one
                // item.
                centroids[clusters[i]] = findCentroidForCluster(tmp, clusters[i], clusters, clusterdistances,
                    distancesToCentroids);
            }
        }

        /// <summary>
        /// Uses tmp as scratch space for member indices, so it needs room for every item. Picks the
        /// member c with the smallest column sum of distances from all members to c; ties keep the
        /// earliest member because the test is strict. Example: members {2, 5} with distance 3 each
        /// way and zero diagonals both sum to 3, so 2 wins. With no members it returns 0 and writes
        /// nothing.
        /// </summary>
        private static int findCentroidForCluster(int[] tmp, int clusterID, int[] clustering,
            double[] clusterdistances, double[] distancesToCentroids)
        {
            int tmplength = 0;
            for (int i = 0; i < clustering.Length; i++)
            {
                if (clustering[i] == clusterID)
                {
                    tmp[tmplength] = i;
                    tmplength++;
                }
            }

            double minimumVariation = double.MaxValue;
            int centroid = 0;
            double tmpVariation = 0;

            for (int index = 0; index < tmplength; index++)
            {
                tmpVariation = 0;
                for (int i = 0; i < tmplength; i++)
                {
                    tmpVariation += clusterdistances[(tmp[i] * clustering.Length) + tmp[index]];
                }
                if (tmpVariation < minimumVariation)
                {
                    minimumVariation = tmpVariation;
                    centroid = tmp[index];
                }
            }
            for (int i = 0; i < tmplength; i++)
            {
                // Each member's distance is read from its own row at the chosen centroid's column.
                distancesToCentroids[tmp[i]] = clusterdistances[(tmp[i] * clustering.Length) + centroid];
            }

            return centroid;
        }

        /// <summary>
        /// One entry of the sorted pair list: the distance between items x and y.
        /// </summary>
        private class DistancePair
        {
            public double distance;
            public int x;
            public int y;
        }
    }
}
