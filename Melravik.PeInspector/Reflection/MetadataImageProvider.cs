using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Serves the images of the Images folder by their key: the keys of
    /// <see cref="MetadataIconKeys"/> and <see cref="ImageKeys"/>, each the name of a PNG.
    /// Each image is loaded on first use; an unknown key gives null.
    /// </summary>
    internal class MetadataImageProvider : IImageProvider
    {
        private readonly HashSet<string> _keys;
        private readonly Dictionary<string, ImageSource> _images = new Dictionary<string, ImageSource>();

        public MetadataImageProvider()
        {
            _keys = new HashSet<string>(typeof(MetadataIconKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Concat(typeof(ImageKeys).GetFields(BindingFlags.Public | BindingFlags.Static))
                .Select(field => (string)field.GetValue(null)));
        }

        public ImageSource GetImage(string key)
        {
            if (key == null || !_keys.Contains(key))
                return null;

            lock (_images)
            {
                ImageSource image;
                if (!_images.TryGetValue(key, out image))
                {
                    var bitmap = new BitmapImage(new Uri("pack://application:,,,/Melravik.PeInspector;component/Images/" + key + ".png"));
                    // Frozen, so that nodes built on worker threads can use it.
                    bitmap.Freeze();
                    image = bitmap;
                    _images.Add(key, image);
                }
                return image;
            }
        }
    }
}
