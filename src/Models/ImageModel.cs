using ScannedDocumentsPostProcessor.Preprocessing;
using System.Drawing;

namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// A picture region of a page: its bitmap and where it was cut from.
    /// </summary>
    class ImageModel : BoxModel
    {
        private Bitmap _image;

        public ImageModel(Bitmap image, ComponentBoundingBox box) : base(box)
        {
            _image = image;
        }

        public Bitmap GetImage()
        {
            return _image;
        }
    }
}
