using System.Drawing;

namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// The one shape that stands for every character of a cluster, black on a transparent
    /// background.
    /// </summary>
    class CharacterClusterModel
    {
        private Bitmap _image;

        public CharacterClusterModel(Bitmap image)
        {
            _image = image;
        }

        public Bitmap GetImage()
        {
            return _image;
        }
    }
}
