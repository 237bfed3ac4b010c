/*
 * Holds one shape for clustering: size measures used for grouping, its mask scaled into a square,
 * and a distance map of that mask. It also computes a distance between two shapes. The constructor
 * derives every field and builds the distance map once from the prototype. Distance runs
 * DistanceHelper in both directions and averages the results. Each direction takes cells where the
 * other shape is set and this one is not, and weights them by how far they lie from this shape's
 * set cells. Shapes whose sizes differ too much get a fixed large value instead.
 */
using System;
using System.Linq;
using ScannedDocumentsPostProcessor.Utils;

namespace ScannedDocumentsPostProcessor.Clustering
{
    class ClusterItem
    {
        /// <summary>
        /// Šířka okraje kolem podoby
        /// </summary>
        private int kw;

        /// <summary>
        /// Výška okraje kolem podoby
        /// </summary>
        private int kh;

        /// <summary>
        /// Původní podoba
        /// </summary>
        private byte[] image;

        /// <summary>
        /// Mapa vzdálenostní transformace
        /// </summary>
        private byte[] distanceMap;

        /// <summary>
        /// Vzor (proimítnutá podoba všech použitých podob v tomto clusteru)
        /// </summary>
        public bool[] prototype;

        /// <summary>
        /// Šířka
        /// </summary>
        private int width;

        /// <summary>
        /// Výška
        /// </summary>
        private int height;

        /// <summary>
        /// Počet použitých podob v tomto clusteru
        /// </summary>
        private int clusterCount;

        /// <summary>
        /// Scratch grid the size of the padded square; each DistanceHelper call overwrites its
        /// interior.
        /// </summary>
        private bool[] differenceMap;

        /// <summary>
        /// Number of false entries in the square mask; this is the value the SumOfBlackPixels
        /// grouping sorts on.
        /// </summary>
        public int pixelCount;

        public double aspectRatio;

        public int imageSize;

        public int imageWidth;

        public int imageHeight;

        public double blackPixelDensity;

        public int boxIndex;

        public ClusterItem(bool[] input, int width, int height, int boxIndex, bool[] resizedImage, int resizedWidth)
        {
            // Half the box dimensions with integer division, so 11 gives 5; grouping compares
            // ratios of these values.
            this.imageWidth = width / 2;
            this.imageHeight = height / 2;
            this.imageSize = width * height;
            this.boxIndex = boxIndex;
            this.width = width;
            this.height = height;
            this.clusterCount = 1;
            this.aspectRatio = ((double)width / height);
            this.prototype = resizedImage;
            // From here on, width and height are the square edge rather than the box size, and all
            // mask, padding and distance-map indexing uses them.
            this.width = resizedWidth;
            this.height = resizedWidth;
            // Two cells of padding on each side let the distance and difference maps extend past
            // the shape's edge.
            this.kw = 2;
            this.kh = 2;
            // For example, a 16 edge gives a 20 by 20 grid of 400 cells.
            this.differenceMap = new bool[(this.width + 2 * this.kw) * (this.height + 2 * this.kh)];
            this.image = new byte[resizedImage.Length];
            pixelCount = 0;
            for (int i = 0; i < resizedImage.Length; i++) {
                image[i] = resizedImage[i] ? (byte)255 : (byte)0;
                pixelCount += resizedImage[i] ? 0 : 1;
            }
            // Divides the square-mask count by the original box area.
            this.blackPixelDensity = (double)pixelCount / imageSize;
            // Must come after prototype, width, height, kw and kh are set, because the map is
            // built from them.
            updateDistanceMap();
        }

        private double DistanceHelper(ClusterItem cluster)
        {
            int sum = 0;

            int ww = width + 2 * this.kw;
            int hh = height + 2 * this.kh;

            int ww2 = width - 2 * this.kw;
            int hh2 = height - 2 * this.kh;

            // Shapes whose edges differ by more than 1.5 times, or by more than the padding, get a
            // fixed penalty instead of a cell comparison; with a 16 edge it is 30 * 30 * 16 * 16 =
            // 230400. Items built by CharacterProcessor share one edge, so this branch does not
            // fire for them.
            if (cluster.width > width*1.5 || width > cluster.width*1.5 || cluster.height > height*1.5 || height > cluster.height*1.5
                || cluster.Width > ww || cluster.Height > hh || cluster.Width < ww2 || cluster.Height < hh2) return (width + height - 2) * (width + height - 2) * width * height;

            int imy;
            int imx;
            for (imy = 0; imy < height; imy++)
            {
                for (imx = 0; imx < width; imx++)
                {
                    // Marks interior cells where this shape is not set.
                    this.differenceMap[imx + this.kw + (imy + this.kh) * ww] = !prototype[imx + imy * width];
                }
            }

            for (imy = 0; imy < (cluster.height); imy++)
            {
                for (imx = 0; imx < (cluster.width); imx++)
                {
                    // Keeps only cells where the other shape is set, leaving pixels present in the
                    // other shape but absent from this one.
                    this.differenceMap[imx + this.kw + (imy + this.kh) * ww] &= cluster.prototype[imx + imy * cluster.width];
                }
            }
            // Each marked cell is added once for itself and once for each in-grid neighbour, so it
            // weighs up to five times. A cell at distance d from this shape's set pixels costs (d
            // - 1)^2 each time: 0 right next to the shape, 4 at three cells away.
            for (imy = 0; imy < hh; imy++)
            {
                for (imx = 0; imx < ww; imx++)
                {
                    if (differenceMap[imx + imy * ww]) sum += (this.distanceMap[imx + imy * (ww)] - 1) * (this.distanceMap[imx + imy * (ww)] - 1);
                    if (imx > 0 && differenceMap[imx - 1 + imy * ww]) sum += (this.distanceMap[imx - 1 + imy * (ww)] - 1) * (this.distanceMap[imx - 1 + imy * (ww)] - 1);
                    if (imx < (ww - 1) && differenceMap[imx + 1 + imy * ww]) sum += (this.distanceMap[imx + 1 + imy * (ww)] - 1) * (this.distanceMap[imx + 1 + imy * (ww)] - 1);
                    if (imy > 0 && differenceMap[imx + (imy - 1) * ww]) sum += (this.distanceMap[imx + (imy - 1) * (ww)] - 1) * (this.distanceMap[imx + (imy - 1) * (ww)] - 1);
                    if (imy < (hh - 1) && differenceMap[imx + (imy + 1) * ww]) sum += (this.distanceMap[imx + (imy + 1) * (ww)] - 1) * (this.distanceMap[imx + (imy + 1) * (ww)] - 1);
                }
            }
            
            return sum;
        }
        
        /// <summary>
        /// Spočíst vzdálenost mezi dvěma clustery
        /// </summary>
        /// <param name="cluster">Jeden druhý cluster</param>
        /// <returns>Vzdálenost</returns>
        public double Distance(ClusterItem cluster)
        {
            double a, b;

            // DistanceHelper alone is not symmetric; averaging both directions makes Distance
            // symmetric, which the mirrored distance matrix in CharacterProcessor relies on.
            a = DistanceHelper(cluster);
            b = cluster.DistanceHelper(this);
            return (a + b) / 2;
        }

        /// <summary>
        /// Sloučit cluster s jiným do jednoho
        /// </summary>
        /// <param name="cluster">Cluster, se kterým se má slučovat</param>
        public void MergeWith(ClusterItem cluster)
        {
            this.clusterCount++;
            Math.Max(this.width, cluster.width);
            Math.Max(this.height, cluster.height);
        }

        /// <summary>
        /// Dostane výšku clusteru
        /// </summary>
        public Int32 Height
        {
            get { return height; }

        }

        /// <summary>
        /// Dostane šířku clusteru
        /// </summary>
        public Int32 Width
        {
            get { return width; }
        }

        /// <summary>
        /// Dostane prototyp
        /// </summary>
        public bool[] Prototype
        {
            get { return prototype; }
        }

        /// <summary>
        /// Aktualizovat vzdálenostní mapu
        /// </summary>
        private void updateDistanceMap()
        {
            byte[] distmap1, distmap2;

            // With level true, the seeds are the unset pixels of the shape; with level false, they
            // are the set pixels.
            distmap1 = getDistanceMapTmp(prototype, true);
            distmap2 = getDistanceMapTmp(prototype, false);

            for (int i = 0; i < distmap1.Length; i++)
            {
                // Unset pixels are zero in the first map and take their distance to the nearest
                // set pixel; set pixels and padding keep their distance to the nearest unset
                // interior pixel.
                if (distmap1[i] == 0)
                {
                    distmap1[i] = distmap2[i];
                }
            }

            distanceMap = distmap1;
        }

        /// <summary>
        /// Dostane vzdálenostní mapu pro druhou kombinaci pixelů
        /// </summary>
        /// <param name="prototype">Podoba</param>
        /// <param name="level">Úroveň</param>
        /// <returns>Vzdálenostní tranzformace</returns>
        private byte[] getDistanceMapTmp(bool[] prototype, bool level)
        {

            int hh = (height + 2 * this.kh);
            int ww = (width + 2 * this.kw);
            byte[] tmpMap = new byte[ww * hh];

            int i, j;
            bool bit1;

            for (i = 0; i < (hh); i++)
            {
                for (j = 0; j < (ww); j++)
                {
                    // Only interior cells can be seeds; padding never is, so it always gets a
                    // positive distance.
                    bit1 = (i >= this.kh && i < (hh - this.kh) && j >= this.kw && j < (ww - this.kw))
                        && prototype[(j - this.kw) + (i - this.kh) * this.width] != level;
                    tmpMap[j + (i) * ww] = bit1 ? (byte)1 : (byte)0;
                }
            }


            // Forward pass: each non-seed cell takes the smaller of a cap and one more than its
            // upper and left neighbours. The backward pass repeats this with the lower and right
            // neighbours, giving the city-block distance to the nearest seed.
            for (i = 0; i < hh; i++)
            {
                for (j = 0; j < ww; j++)
                {
                    if (tmpMap[j + i * ww] == 1)
                    {
                        tmpMap[j + i * ww] = 0;
                    }
                    else
                    {
                        // The cap, ww + hh limited to 255, is larger than any in-grid distance, so
                        // it stands for no seed at all and keeps the byte cast in range.
                        tmpMap[j + i * ww] = (byte)Math.Min(ww + hh, 255);
                        if (i > 0) tmpMap[j + i * ww] = (byte)Math.Min(Math.Min(tmpMap[j + i * ww], tmpMap[j + (i - 1) * ww] + 1), 255);
                        if (j > 0) tmpMap[j + i * ww] = (byte)Math.Min(Math.Min(tmpMap[j + i * ww], tmpMap[j - 1 + i * ww] + 1), 255);
                    }
                }
            }

            for (i = hh - 1; i >= 0; i--)
            {
                for (j = ww - 1; j >= 0; j--)
                {
                    if (i + 1 < hh) tmpMap[j + i * ww] = (byte)Math.Min(Math.Min(tmpMap[j + i * ww], tmpMap[j + (i + 1) * ww] + 1), 255);
                    if (j + 1 < ww) tmpMap[j + i * ww] = (byte)Math.Min(Math.Min(tmpMap[j + i * ww], tmpMap[j + 1 + i * ww] + 1), 255);
                }
            }

            return tmpMap;
        }
    }
}
