using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Mosaic
{
    class ImageState
    {
        /// <summary>
        /// Fields have no initializers, so ImageCache starts null until assigned.
        /// </summary>
        public string SourceKey;
        public Dictionary<string, BitmapImage> ImageCache;
        public BitmapImage CurrentImage;
    }
}
