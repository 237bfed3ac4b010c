/*
 * Turns one scanned page into the parts a document is rebuilt from. ProcessPage runs three phases
 * in a fixed order: skew correction, then segmentation of the levelled page into pictures, ruling
 * lines and character boxes, then clustering of the characters. Each phase ends with a report
 * through _stateReporter. The results stay in the fields and are read through the getters; they
 * are null before ProcessPage, and each call replaces all four.
 */
using ScannedDocumentsPostProcessor.Clustering;
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Preprocessing;
using System.Collections.Generic;
using System.Drawing;

namespace ScannedDocumentsPostProcessor.Postprocessing
{
    /// <summary>
    /// Processes one page: corrects its skew, splits it into ruling lines, pictures and characters,
    /// and clusters the characters; results are read through the getters after ProcessPage.
    /// </summary>
    class PageProcessor
    {
        /// <summary>
        /// One step for each phase in EProcessingPhase.
        /// </summary>
        private const int StepsTotal = 3;

        /// <summary>
        /// Called after each phase with that phase, StepsTotal and the step just finished (1 to 3);
        /// ProcessPage calls it without a null check, so it must be set first.
        /// </summary>
        public DocumentProcessor.reportCurrentStateDelegate _stateReporter;
        private ImageModel[] _images;
        private LineModel[] _lines;
        private CharacterPositionModel[] _characterPositions;
        private CharacterClusterModel[] _characterClusters;

        public void ProcessPage(Bitmap page, double documentHeightInches)
        {
            Bitmap levelPage = new SkewCorrector().CorrectSkew(page);
            _stateReporter(EProcessingPhase.SkewCorrection, StepsTotal, 1);

            BitmapSegmenter segmenter = new BitmapSegmenter();
            segmenter.Segment(levelPage, documentHeightInches);
            Bitmap[] imageBitmaps = segmenter.GetImageBitmaps();
            ComponentBoundingBox[] imageBoxes = segmenter.GetImageBoundingBoxes();
            // The bitmap and box arrays are paired by index, so the segmenter must give at least
            // as many boxes as bitmaps.
            _images = new ImageModel[imageBitmaps.Length];
            for (int i = 0; i < imageBitmaps.Length; i++)
            {
                _images[i] = new ImageModel(imageBitmaps[i], imageBoxes[i]);
            }
            _lines = segmenter.GetLines();
            _stateReporter(EProcessingPhase.Segmentation, StepsTotal, 2);

            CharacterProcessor characterProcessor = new CharacterProcessor();
            characterProcessor.Initialize(segmenter.GetCharacterBoundingBoxes(), segmenter.GetBitmapCharacterBoundingBoxLabels(), levelPage.Width);
            // The levelled page can be released here because the character processor was given
            // only boxes, labels and the width, and the segmenter is not used again.
            levelPage.Dispose();
            characterProcessor.Cluster();
            Bitmap[] clusterImages = characterProcessor.GetClusterImages();
            ComponentBoundingBox[] characterBoxes = characterProcessor.GetCharacterBoundingBoxes();

            // The members of a cluster share its representative bitmap, so each distinct bitmap is
            // one cluster.
            Dictionary<Bitmap, int> clusterIndices = new Dictionary<Bitmap, int>();
            List<CharacterClusterModel> clusters = new List<CharacterClusterModel>();
            _characterPositions = new CharacterPositionModel[characterBoxes.Length];
            for (int i = 0; i < characterBoxes.Length; i++)
            {
                int clusterIndex;
                // clusterImages is parallel to characterBoxes. Bitmap keys compare by reference,
                // so clusters are numbered in order of first use: bitmaps A, B, A give indices 0,
                // 1, 0 and the clusters [A, B].
                if (!clusterIndices.TryGetValue(clusterImages[i], out clusterIndex))
                {
                    clusterIndex = clusters.Count;
                    clusterIndices.Add(clusterImages[i], clusterIndex);
                    clusters.Add(new CharacterClusterModel(clusterImages[i]));
                }
                _characterPositions[i] = new CharacterPositionModel(clusterIndex, characterBoxes[i]);
            }
            _characterClusters = clusters.ToArray();
            _stateReporter(EProcessingPhase.Clustering, StepsTotal, StepsTotal);
        }

        public ImageModel[] GetImages()
        {
            return _images;
        }

        public LineModel[] GetLines()
        {
            return _lines;
        }

        /// <summary>
        /// Each position's cluster index points into the array from GetCharacterClusters.
        /// </summary>
        public CharacterPositionModel[] GetCharacterPositions()
        {
            return _characterPositions;
        }

        public CharacterClusterModel[] GetCharacterClusters()
        {
            return _characterClusters;
        }
    }
}
