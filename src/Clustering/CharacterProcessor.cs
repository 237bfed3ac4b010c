/*
 * Groups the connected components of a scanned page, or symbol models from earlier pages, into
 * clusters of look-alike shapes and gives each component one shared pattern image. Initialize or
 * InitializeForInterPage must run first: each fills _clusters, _clusterData and the box array with
 * one entry per component, and scales every shape into a square of
 * Settings.ClusteringCompareSquareEdgeSize. Cluster then splits the set by height, by pixel count
 * and by width, and compares items only inside the same final group. For every item it writes a
 * pattern bitmap and a re-centred box. GetClusterImages and GetCharacterBoundingBoxes return those
 * results, so they stay null until Cluster has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ScannedDocumentsPostProcessor.Preprocessing;
using ScannedDocumentsPostProcessor.Utils;
using ScannedDocumentsPostProcessor.Models;

namespace ScannedDocumentsPostProcessor.Clustering
{
    class CharacterProcessor
    {
        /// <summary>
        /// The numeric values are not used; GetClusterGroupsInside branches on each of the three
        /// names to choose the sort key, the first denominator and the ratios.
        /// </summary>
        enum EGroupingMeasure { Height = 0, Width = 1, SumOfBlackPixels = 3 };

        /// <summary>
        /// Clustery, jeden pro každý prvek
        /// </summary>
        ClusterItem[] _clusters;

        /// <summary>
        /// Full-size mask per item, indexed by the item's original position (boxIndex) and inside
        /// it by x + y * width, where true marks a pixel that is not part of the shape; Cluster
        /// draws true as transparent.
        /// </summary>
        bool[][] _clusterData;

        /// <summary>
        /// Všechny bounding boxy pro každý prvek
        /// </summary>
        ComponentBoundingBox[] _characterBoundingBoxesOrig;

        /// <summary>
        /// Vzory pro jednotlivé clustery
        /// </summary>
        Bitmap[] _clusterImages;

        /// <summary>
        /// Všechny bounding boxy pro každý prvek
        /// </summary>
        ComponentBoundingBox[] _characterBoundingBoxes;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public CharacterProcessor()
        {
        }
        
        /// <summary>
        /// Inicializovat objekt s daty
        /// </summary>
        /// <param name="characterBoundingBoxes">Všechny bounding boxy nalezených prvků</param>
        /// <param name="bitmapCharacterBoundingBoxLabels">Pole štítků (pro každý pixel)</param>
        /// <param name="bitmapWidth">šířka stránky</param>
        public void Initialize(ComponentBoundingBox[] characterBoundingBoxes, int[] bitmapCharacterBoundingBoxLabels, int bitmapWidth)
        {
            // The caller's box array is kept, not copied, so Cluster later moves and resizes these
            // same boxes in place.
            _characterBoundingBoxesOrig = characterBoundingBoxes;
            _clusters = new ClusterItem[characterBoundingBoxes.Length];
            _clusterData = new bool[characterBoundingBoxes.Length][];

            int i;
            int imx;
            int imy;
            ClusterItem clusterItem;
            ComponentBoundingBox box;

            for (i = 0; i < characterBoundingBoxes.Length; i++)
            {
                box = characterBoundingBoxes[i];
                // Only the box is cut out, so every pixel in it whose label differs from this
                // component's label, whether background or a neighbouring component, becomes true.
                bool[] data = new bool[(box.Width) * (box.Height)];
                _clusterData[i] = data;
                for (imx = 0; imx < box.Width; imx++)
                {
                    for (imy = 0; imy < box.Height; imy++)
                    {
                        // The label array is row-major over the whole page. For example, with page
                        // width 1000, MinX 50 and MinY 20, local (3, 2) reads index 3 + 2000 + 50
                        // + 20000 = 22053.
                        data[imx + imy * (box.Width)] = bitmapCharacterBoundingBoxLabels[imx + (imy * bitmapWidth) + (box.MinX) + (box.MinY * bitmapWidth)] != box.LabelIndex;
                    }
                }

                // True maps to white, so the shape is drawn black on white; the square fit keeps
                // the aspect ratio and pads with white, which puts every item on one common grid.
                Bitmap symbolBmp = BitmapConverter.ColByteArrayToBitmap(BitmapConverter.BoolArrayToColByteArray(_clusterData[i]), box.Width, box.Height);
                Bitmap bmp = BitmapHelper.ResizeImageToSquare(symbolBmp, Settings.ClusteringCompareSquareEdgeSize);
                symbolBmp.Dispose();
                bool[] resizedImage;
                // After the round trip, true marks dark pixels (channel average at most 85), which
                // is the opposite sense from data.
                resizedImage = BitmapConverter.ColByteArrayToBoolArray(BitmapConverter.BitmapToColByteArray(bmp));
                bmp.Dispose();
                // The item gets the box size for its grouping measures and the square mask for
                // comparison; i becomes boxIndex, the only link back to this box and mask once
                // sorting reorders items.
                clusterItem = new ClusterItem(data, box.Width, box.Height, i, resizedImage, Settings.ClusteringCompareSquareEdgeSize);
                _clusters[i] = clusterItem;
            }
        }

        /// <summary>
        /// Inicializovat pro meziobrázkovou analýzu
        /// </summary>
        /// <param name="chClusters">Už nalezené a zpracované modely symbolů pro meziobrázkovou analýzu</param>
        public void InitializeForInterPage(CharacterClusterModel[] chClusters)
        {
            // Builds the same three arrays as Initialize from stored models, so Cluster can run
            // across pages; each box starts at (0, 0), covers the whole model image and has its
            // position as LabelIndex.
            _characterBoundingBoxesOrig = new ComponentBoundingBox[chClusters.Length];
            _clusters = new ClusterItem[chClusters.Length];
            _clusterData = new bool[chClusters.Length][];

            int i;
            ClusterItem clusterItem;

            for (i = 0; i < chClusters.Length; i++)
            {
                _characterBoundingBoxesOrig[i] = new ComponentBoundingBox();
                _characterBoundingBoxesOrig[i].LabelIndex = i;
                _characterBoundingBoxesOrig[i].MinX = 0;
                _characterBoundingBoxesOrig[i].MinY = 0;
                _characterBoundingBoxesOrig[i].MaxX = chClusters[i].GetImage().Width - 1;
                _characterBoundingBoxesOrig[i].MaxY = chClusters[i].GetImage().Height - 1;

                bool[] bwDataInv = BitmapConverter.ColByteArrayToBoolArray(BitmapConverter.BitmapToColByteArray(chClusters[i].GetImage()));
                // Inverting makes true mark light pixels, the same sense as the masks from
                // Initialize, so Cluster's transparent images come out alike.
                for (int j = 0; j < bwDataInv.Length; j++) bwDataInv[j] = !bwDataInv[j];
                _clusterData[i] = bwDataInv;
                // Unlike in Initialize, the model image is resized directly and is not disposed,
                // as it still belongs to the model.
                Bitmap bmp = BitmapHelper.ResizeImageToSquare(chClusters[i].GetImage(), Settings.ClusteringCompareSquareEdgeSize);
                bool[] resizedImage;
                resizedImage = BitmapConverter.ColByteArrayToBoolArray(BitmapConverter.BitmapToColByteArray(bmp));
                bmp.Dispose();
                clusterItem = new ClusterItem(_clusterData[i], chClusters[i].GetImage().Width, chClusters[i].GetImage().Height, i, resizedImage, Settings.ClusteringCompareSquareEdgeSize);
                _clusters[i] = clusterItem;
            }
        }

        /// <summary>
        /// Vytvořít grupy prvků podle skupin prvků z metody GetClusterGroupsInside
        /// </summary>
        /// <param name="measure">Na základě jaké miry se prvky rozdělí do skupin</param>
        /// <param name="clusterGroups">Dosavadní nalezené skupiny prvků, které se mají rozdělit do dalších skupin</param>
        /// <returns>Nová pole skupin prvků rozdělených podle míry</returns>
        ClusterItem[][] GetClusterGroups(EGroupingMeasure measure, ClusterItem[][] clusterGroups)
        {
            // Each input group is split on its own and the pieces are appended in input order, so
            // later passes only refine earlier splits and never join items from different groups.
            List<ClusterItem[]> ls = new List<ClusterItem[]>();
            ClusterItem[][] subgroups;
            foreach (ClusterItem[] clusterItems in clusterGroups)
            {
                // The call sorts clusterItems in place; on the first pass that array is _clusters
                // itself, which is left ordered by height.
                subgroups = GetClusterGroupsInside(measure, clusterItems);
                foreach (ClusterItem[] clusterItem in subgroups)
                {
                    ls.Add(clusterItem);
                }
            }
            return ls.ToArray();
        }

        /// <summary>
        /// Vytvořit podskupiny prvků podle dané míry
        /// </summary>
        /// <param name="measure">Míra na jejím základě se mají skupiny slučovat</param>
        /// <param name="clusters">Body seřazené podle míry</param>
        /// <returns>Více polí s prvky poskupěnými podle míry</returns>
        ClusterItem[][] GetClusterGroupsInside(EGroupingMeasure measure, ClusterItem[] clusters)
        {
            //
            // Seřadit body podle zvolené míry
            //
            if (measure == EGroupingMeasure.Height)
                Array.Sort(clusters, (x, y) => x.imageHeight.CompareTo(y.imageHeight));
            else if (measure == EGroupingMeasure.Width)
                Array.Sort(clusters, (x, y) => x.imageWidth.CompareTo(y.imageWidth));
            else if (measure == EGroupingMeasure.SumOfBlackPixels)
                Array.Sort(clusters, (x, y) => x.pixelCount.CompareTo(y.pixelCount));

            //
            // Vytvořit čitatele a jmenovatele
            //
            double[] ratios = new double[clusters.Length];
            // counter[g] will hold the size of group g; there is at most one group per item, so
            // both arrays are sized by the item count.
            int[] counter = new int[clusters.Length];
            //
            // Vzít jmenovatel jako první
            //

            // A page without characters gives an empty group, which splits into no groups.
            if (clusters.Length == 0)
                return new ClusterItem[0][];

            // Items are sorted ascending, so the first item opens group 0 and every ratio is at
            // least 1.
            double denominator = 0;
            if (measure == EGroupingMeasure.Height)
                denominator = clusters[0].imageHeight;
            else if (measure == EGroupingMeasure.Width)
                denominator = clusters[0].imageWidth;
            else if (measure == EGroupingMeasure.SumOfBlackPixels)
                denominator = clusters[0].pixelCount;

            // Index of the group being filled.
            int h = 0;
            //
            // Vypočítat všechny čitatele a zlomek jednotlivýách čitatelů a jmenovatelů, kde jmenovatele jsou cost E_{i-1}
            //
            for (int i = 0; i < clusters.Length; i++)
            {
                // Each value is divided by the value of the item that opened the current group,
                // not by its predecessor, so slow drift still adds up. With a threshold of 1.2,
                // heights 10, 11, 12, 13 give ratios 1, 1.1, 1.2, 1.3; only 13 exceeds it and
                // opens group 1.
                if (measure == EGroupingMeasure.Height)
                    ratios[h] = clusters[i].imageHeight / denominator;
                else if (measure == EGroupingMeasure.Width)
                    ratios[h] = clusters[i].imageWidth / denominator;
                else if (measure == EGroupingMeasure.SumOfBlackPixels)
                    ratios[h] = clusters[i].pixelCount / denominator;

                //
                // Jmenovatelem je zatím konstanta 
                //

                if (ratios[h] > Settings.ThresholdForCharacterGroupingHeight)
                {
                    // The same threshold setting serves all three measures; the item that exceeds
                    // it opens the next group and becomes that group's reference value.
                    if (measure == EGroupingMeasure.Height)
                        denominator = clusters[i].imageHeight;
                    else if (measure == EGroupingMeasure.Width)
                        denominator = clusters[i].imageWidth;
                    else if (measure == EGroupingMeasure.SumOfBlackPixels)
                        denominator = clusters[i].pixelCount;
                    
                    h++;
                }
                // Counts the item in the group it just opened, or in the current one.
                counter[h]++;
            }
            // Turns the last group index into a group count.
            h++;

            ClusterItem[][] groups = new ClusterItem[h][];
            int at = 0;
            for (int i = 0; i < h; i++)
            {
                // The items are sorted and the counters follow that order, so consecutive slices
                // rebuild the groups; the counters sum to the item count, so each item lands in
                // exactly one group.
                groups[i] = clusters.Skip(at).Take(counter[i]).ToArray();
                at += counter[i];
            }

            return groups;
        }

        /// <summary>
        /// Vytvořit shluky (clustrey) podoby symbolů
        /// </summary>
        public void Cluster()
        {

            // All items start in one group, which is split by height, then each part by pixel
            // count, then by width, so pairwise distances are computed only among items alike on
            // all three measures.
            ClusterItem[][] clusterGroups = new ClusterItem[1][];
            clusterGroups[0] = _clusters;

            //
            // Rozdělit na výškové skupiny
            //
            ClusterItem[][] grouped = GetClusterGroups(EGroupingMeasure.Height, clusterGroups);

            //
            // Rozdělit na podskupiny podle počtu černých pixelů
            //
            grouped = GetClusterGroups(EGroupingMeasure.SumOfBlackPixels, grouped);

            //
            // Rozdělit na šířkové skupiny
            //
            grouped = GetClusterGroups(EGroupingMeasure.Width, grouped);

            ComponentBoundingBox box;

            // Indexed by boxIndex; items of one cluster end up sharing one Bitmap instance.
            Bitmap[] images = new Bitmap[_characterBoundingBoxesOrig.Length];
            int i;
            int m;
            double[] distMatrix;
            int[] clusterMap;

            for (int g = 0; g < grouped.Length; g++)
            {
                ClusterItem[] items = grouped[g];

                // Row-major n by n matrix for this group only; this n squared cost is why the
                // grouping passes come first.
                distMatrix = new double[(items.Length) * (items.Length)];

                for (i = 0; i < items.Length; i++)
                {
                    box = _characterBoundingBoxesOrig[items[i].boxIndex];
                    // Only the upper triangle is computed and then mirrored, since Distance
                    // averages both directions and is symmetric; the diagonal is zero.
                    for (m = i; m < items.Length; m++)
                    {
                        if (m > i)
                        {
                            distMatrix[m * (items.Length) + i] = items[i].Distance(items[m]);
                            distMatrix[i * (items.Length) + m] = distMatrix[m * (items.Length) + i];
                        }
                        else if (i == m)
                        {
                            distMatrix[i * (items.Length) + m] = 0;
                        }
                    }
                }

                // The code reads clusterMap[k] as the index, within items, of the item whose image
                // item k takes; an item may map to itself.
                clusterMap = ClusteringAlgorithm.Cluster(items.Length, distMatrix);
                for (int k = 0; k < items.Length; k++)
                {
                    // An item that already has an image, such as a representative handled earlier,
                    // is left unchanged.
                    if (images[items[k].boxIndex] == null)
                    {
                        if (images[items[clusterMap[k]].boxIndex] == null)
                        {
                            box = _characterBoundingBoxesOrig[items[clusterMap[k]].boxIndex];
                            // Shape pixels become opaque black and all others fully transparent;
                            // the bitmap is built once and reused for every item mapped to this
                            // representative.
                            Bitmap bmp = BitmapConverter.BoolArrayToBitmapTransparent(_clusterData[items[clusterMap[k]].boxIndex], box.Width, box.Height);
                            images[items[clusterMap[k]].boxIndex] = bmp;
                        }
                        images[items[k].boxIndex] = images[items[clusterMap[k]].boxIndex];
                        // The box keeps its centre and takes the representative's width and
                        // height, so the shared image fits it. For example, a 10x12 box at MinX
                        // 100 with an 8x12 representative moves to MinX 101 and spans 101 to 108.
                        _characterBoundingBoxesOrig[items[k].boxIndex].AdjustTo(_characterBoundingBoxesOrig[items[clusterMap[k]].boxIndex]);
                    }
                }
            }
            _clusterImages = images;
            // Both fields refer to the same array, the one given to Initialize or built by
            // InitializeForInterPage.
            _characterBoundingBoxes = _characterBoundingBoxesOrig;
        }

        /// <summary>
        /// Dostane obrázky vzorů symbolů
        /// </summary>
        /// <returns>Pole obrázků vzorů symbolů</returns>
        public Bitmap[] GetClusterImages()
        {
            // Indexed like the box array, with instances shared within a cluster.
            return _clusterImages;
        }

        /// <summary>
        /// Dostane pole schránek prvků
        /// </summary>
        /// <returns>Pole schránek prvků</returns>
        public ComponentBoundingBox[] GetCharacterBoundingBoxes()
        {
            return _characterBoundingBoxes;
        }
    }
}
