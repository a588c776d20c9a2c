using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    class ImageContext
    {
        /// <summary>
        /// Fields have no initializers, so ImageCache starts null until assigned.
        /// </summary>
        public string FilePath;
        public Dictionary<string, BitmapImage> ImageCache;
        public BitmapImage CurrentImage;
    }
}
