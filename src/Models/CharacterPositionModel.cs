using ScannedDocumentsPostProcessor.Preprocessing;

namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// One occurrence of a character on a page: the index of its cluster and the box where the
    /// cluster's shape is drawn.
    /// </summary>
    class CharacterPositionModel : BoxModel
    {
        private int _clusterIndex;

        public CharacterPositionModel(int clusterIndex, ComponentBoundingBox box) : base(box)
        {
            _clusterIndex = clusterIndex;
        }

        public int GetClusterIndex()
        {
            return _clusterIndex;
        }

        public void SetClusterIndex(int clusterIndex)
        {
            _clusterIndex = clusterIndex;
        }
    }
}
