/*
 * Holds the page-pixel bounding box of an item placed on a page, and exposes its width, height,
 * left edge and bottom edge to the character and picture models built on it.
 */
using ScannedDocumentsPostProcessor.Preprocessing;

namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// Something placed on a page at a ComponentBoundingBox, in page pixels.
    /// </summary>
    abstract class BoxModel
    {
        /// <summary>
        /// Set only by the constructor; subclasses read it only through the getters below.
        /// </summary>
        private ComponentBoundingBox _box;

        protected BoxModel(ComponentBoundingBox box)
        {
            _box = box;
        }

        public int GetWidth()
        {
            return _box.Width;
        }

        public int GetHeight()
        {
            return _box.Height;
        }

        public int GetMinX()
        {
            return _box.MinX;
        }

        public int GetMaxY()
        {
            return _box.MaxY;
        }
    }
}
