namespace ScannedDocumentsPostProcessor
{
    /// <summary>
    /// Fixed settings of the processing.
    /// </summary>
    static class Settings
    {
        /// <summary>
        /// Edge in pixels of the square into which every character is fitted before characters are
        /// compared; larger characters are shrunk into it, smaller ones centred. 24 holds a 12 pt
        /// character of a 150 dpi scan unshrunk.
        /// </summary>
        public const int ClusteringCompareSquareEdgeSize = 24;

        /// <summary>
        /// Characters sorted by height, black pixel count or width start a new group when the measure
        /// exceeds that of the group's first character by more than this ratio.
        /// </summary>
        public const double ThresholdForCharacterGroupingHeight = 1.2;

        /// <summary>
        /// Pairs of characters farther apart than this distance (ClusterItem.Distance) are never
        /// merged into one cluster. ClusterItem.Distance weighs a mismatched pixel next to an edge
        /// as 0, so the thin letters of 11 pt text scanned at 150 dpi lie close: from 2.5 (distances
        /// come in halves) an "o" and an "e" share a shape, so 2 is the largest value that keeps such
        /// letters apart.
        /// </summary>
        public const double ClusteringMaxDistance = 2;

        /// <summary>
        /// Height of the scanned page in inches, the height of A4 (297 mm); the PDF's pages are A4.
        /// </summary>
        public const double DefaultDocumentHeight = 297 / 25.4;

        /// <summary>
        /// Largest width or height of a character in inches; larger components are pictures.
        /// </summary>
        public const double MaxPhysicalCharacterDimension = 0.5;

        /// <summary>
        /// Largest tilt of a page, in degrees either way from level, that the skew correction looks
        /// for.
        /// </summary>
        public const double HoughTransformMaxTheta = 6;

        /// <summary>
        /// Number of angles the Hough transform tries from -HoughTransformMaxTheta to
        /// +HoughTransformMaxTheta; 241 gives a step of 0.05 degrees.
        /// </summary>
        public const int HoughTransformRangeTheta = 241;
    }
}
