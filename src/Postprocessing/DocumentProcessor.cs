/*
 * Collects the results of a multi-page scan one page at a time and keeps one shared set of
 * character clusters across all pages. ProcessNextPage runs a PageProcessor on the bitmap, stores
 * that page's images, lines and character positions, shifts the positions' cluster indices past
 * the clusters already held, appends the page's clusters and then re-clusters the whole set.
 * mergeCharacterClusters builds the merged cluster list and an old-to-new index map, which
 * recalculateCharacterPositions applies to the positions of every stored page. Progress from each
 * PageProcessor is rescaled to the whole document in reportStatus and passed on to _stateReporter.
 */
using ScannedDocumentsPostProcessor.Clustering;
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Preprocessing;
using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScannedDocumentsPostProcessor.Postprocessing
{
    class DocumentProcessor
    {
        /// <summary>
        /// Must be assigned before ProcessNextPage whenever the page processor reports progress,
        /// since reportStatus invokes it without a null check.
        /// </summary>
        public reportCurrentStateDelegate _stateReporter;
        private int _pageCount;
        private List<CharacterClusterModel> _characterClustersList;
        private List<CharacterPositionModel[]> _characterPositionsList;
        private List<ImageModel[]> _imagesList;
        private List<LineModel[]> _linesList;
        private List<int> _height;
        private List<int> _width;
        /// <summary>
        /// Expected number of pages, used only to scale progress totals.
        /// </summary>
        private int _pagesTotal;

        public int GetPageCount()
        {
            return _pageCount;
        }

        /// <summary>
        /// Page indices start at 0, in the order pages were passed to ProcessNextPage.
        /// </summary>
        public int GetPageHeight(int pageIndex)
        {
            return _height[pageIndex];
        }

        public int GetPageWidth(int pageIndex)
        {
            return _width[pageIndex];
        }

        /// <summary>
        /// Returns a copy of the list; the cluster index stored in a character position is a
        /// position in this array.
        /// </summary>
        public CharacterClusterModel[] GetCharacterClusters()
        {
            return _characterClustersList.ToArray();
        }

        public CharacterPositionModel[] GetCharacterPositions(int pageID)
        {
            return _characterPositionsList[pageID].ToArray();
        }

        public ImageModel[] GetImages(int pageID)
        {
            return _imagesList[pageID].ToArray();
        }

        public LineModel[] GetLines(int pageID)
        {
            return _linesList[pageID].ToArray();
        }

        public DocumentProcessor(int pagesTotal)
        {
            _pagesTotal = pagesTotal;
            _pageCount = 0;
            _characterClustersList = new List<CharacterClusterModel>();
            _characterPositionsList = new List<CharacterPositionModel[]>();
            _imagesList = new List<ImageModel[]>();
            _linesList = new List<LineModel[]>();
            _width = new List<int>();
            _height = new List<int>();
        }

        /// <summary>
        /// Turns per-page progress into document progress. Example: with 3 pages and 10 steps per
        /// page, step 4 of the second page is reported as 14 of 30.
        /// </summary>
        private void reportStatus(EProcessingPhase phase, int stepsTotal, int stepsCurrent)
        {
            _stateReporter(phase, stepsTotal * _pagesTotal, ((_pageCount - 1) * stepsTotal) + (stepsCurrent));
        }

        public void ProcessNextPage(Bitmap bitmap)
        {
            // Incremented first so reportStatus already treats this page as the current one.
            _pageCount++;
            _height.Add(bitmap.Height);
            _width.Add(bitmap.Width);
            PageProcessor pageProc = new PageProcessor();
            pageProc._stateReporter += reportStatus;
            pageProc.ProcessPage(bitmap, Settings.DefaultDocumentHeight);
            ImageModel[] images = pageProc.GetImages();
            _imagesList.Add(images);
            LineModel[] lines = pageProc.GetLines();
            _linesList.Add(lines);
            CharacterPositionModel[] positions = pageProc.GetCharacterPositions();
            _characterPositionsList.Add(positions);
            // Shifts page-local cluster indices past the clusters already held: if 40 clusters
            // exist, the page's cluster 0 becomes 40, matching where its clusters are appended
            // below.
            int previousClusterCount = _characterClustersList.Count;
            for (int i = 0; i < positions.Length; i++)
            {
                CharacterPositionModel position = positions[i];
                position.SetClusterIndex(position.GetClusterIndex() + previousClusterCount);

            }
            CharacterClusterModel[] clusters = pageProc.GetCharacterClusters();
            for (int i = 0; i < clusters.Length; i++)
            {
                _characterClustersList.Add(clusters[i]);
            }

            // Runs after every page, so the cluster set and all stored positions are renumbered
            // each time.
            mergeCharacterClusters();
        }


        private void mergeCharacterClusters()
        {
            CharacterProcessor cp = new CharacterProcessor();
            cp.InitializeForInterPage(_characterClustersList.ToArray());
            cp.Cluster();

            Bitmap[] bitmaps = cp.GetClusterImages();
            ComponentBoundingBox[] boxes = cp.GetCharacterBoundingBoxes();

            // clusterPositions[i] records the new cluster index for old cluster i, together with
            // the box at the same index.
            CharacterPositionModel[] clusterPositions = new CharacterPositionModel[boxes.Length];
            // Bitmaps are keyed by object identity, so old clusters that received the same bitmap
            // instance share one new index; new indices follow first-seen order.
            Dictionary<Bitmap, int> clusters = new Dictionary<Bitmap, int>();
            for (int i = 0; i < boxes.Length; i++)
            {
                if (!clusters.ContainsKey(bitmaps[i]))
                {
                    clusters.Add(bitmaps[i], clusters.Count);
                }
                clusterPositions[i] = new CharacterPositionModel(clusters[bitmaps[i]], boxes[i]);
            }

            // New cluster k is built from the bitmap whose index is k.
            CharacterClusterModel[] characterClusters = new CharacterClusterModel[clusters.Count];
            foreach (KeyValuePair<Bitmap, int> pair in clusters)
            {
                characterClusters[pair.Value] = new CharacterClusterModel(pair.Key);
            }

            List<CharacterClusterModel> clusterList = new List<CharacterClusterModel>();
            for (int i = 0; i < characterClusters.Length; i++)
            {
                clusterList.Add(characterClusters[i]);
            }
            // The clustering drew a new bitmap for every cluster, so the old ones are released.
            foreach (CharacterClusterModel oldCluster in _characterClustersList)
            {
                oldCluster.GetImage().Dispose();
            }
            _characterClustersList = clusterList;

            recalculateCharacterPositions(clusterPositions);
        }

        /// <summary>
        /// Each stored position's old index must be below clusterPositions.Length, or the
        /// dictionary lookup throws KeyNotFoundException. Example: if old clusters 3 and 7 shared a
        /// bitmap that received new index 2, positions holding 3 or 7 both become 2.
        /// </summary>
        private void recalculateCharacterPositions(CharacterPositionModel[] clusterPositions)
        {
            Dictionary<int, int> indexChanges = new Dictionary<int, int>();

            for (int i = 0; i < clusterPositions.Length; i++)
            {
                CharacterPositionModel pos = clusterPositions[i];
                indexChanges.Add(i, pos.GetClusterIndex());
            }

            foreach (CharacterPositionModel[] array in _characterPositionsList)
            {
                foreach (CharacterPositionModel pos in array)
                {
                    pos.SetClusterIndex(indexChanges[pos.GetClusterIndex()]);
                }
            }
        }

        public delegate void reportCurrentStateDelegate(EProcessingPhase phase, int stepsTotal, int stepsCurrent);
    }
}
