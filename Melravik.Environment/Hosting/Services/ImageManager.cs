/*
 * Maps keys to resource paths inside one assembly and caches each image once it is built.
 * AddImageResource registers or replaces a path and drops any cached image for that key, so the
 * next GetImage call rebuilds it from the new path. GetImage checks the cache first, then the path
 * table, and builds an image only on a miss.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// Serves images that are resources of one assembly, by key. Each image is loaded on first use.
    /// </summary>
    internal class ImageManager : IImageProvider
    {
        private readonly string _assemblyName;
        private readonly Dictionary<string, string> _paths = new Dictionary<string, string>();
        private readonly Dictionary<string, ImageSource> _images = new Dictionary<string, ImageSource>();

        public ImageManager(Assembly resourceAssembly)
        {
            if (resourceAssembly == null)
                throw new ArgumentNullException("resourceAssembly");

            _assemblyName = resourceAssembly.GetName().Name;
        }

        public void AddImageResource(string key, string relativePath)
        {
            _paths[key] = relativePath;
            // Without this removal, a key registered again would keep serving the image loaded
            // from its old path.
            _images.Remove(key);
        }

        /// <summary>
        /// Returns null for an unknown key.
        /// </summary>
        public ImageSource GetImage(string key)
        {
            ImageSource image;
            if (key == null)
                return null;
            if (_images.TryGetValue(key, out image))
                return image;

            string path;
            if (!_paths.TryGetValue(key, out path))
                return null;

            var bitmap = new BitmapImage(new Uri(string.Format("pack://application:,,,/{0};component/{1}", _assemblyName, path)));
            // Freezing makes the cached bitmap read-only and usable from any thread, since the
            // same instance is handed to every caller.
            bitmap.Freeze();
            _images[key] = bitmap;
            return bitmap;
        }
    }
}
