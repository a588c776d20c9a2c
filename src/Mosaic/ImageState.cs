using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Mosaic
{
    class ImageState
    {
        /// <summary>
        /// Fields have no initializers, so LoadedImages starts null until assigned.
        /// </summary>
        public string CollageJson;
        public Dictionary<string, BitmapImage> LoadedImages;
        public BitmapImage BackgroundImage;
    }
}
