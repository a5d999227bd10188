using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Resources
{
    /// <summary>
    /// This class loads the bitmap resources from this assembly only on demand.
    /// </summary>
    public class BitmapResource
    {
        #region private fields

        /// <summary>
        /// Cache of bitmaps keyed by resource name; an entry is filled on the first request for
        /// that key.
        /// </summary>
        private Dictionary<string, BitmapSource> bitmaps;
        private static BitmapResource staticInstance;

        #endregion

        #region private constructor

        /// <summary>
        /// Private constructor for singleton pattern.
        /// </summary>
        private BitmapResource()
        {
            bitmaps = new Dictionary<string, BitmapSource>();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static BitmapResource Instance
        {
            get
            {
                // The instance is created lazily on first access, not when the type loads.
                if (staticInstance == null)
                {
                    staticInstance = new BitmapResource();
                }

                return staticInstance;
            }
        }

        #endregion

        #region indexer accessors

        /// <summary>
        /// Gets the bitmap resource for the associated key.
        /// </summary>
        public BitmapSource this[string key]
        {
            get
            {
                BitmapSource bitmap = null;

                // TryGetValue leaves bitmap null when the key is absent, so absent and stored-null
                // entries are handled alike.
                bitmaps.TryGetValue(key, out bitmap);

                if (bitmap == null)
                {
                    // The result of Load is stored even when null, so a key that fails is loaded
                    // again on each request.
                    bitmaps[key] = bitmap = Load(key);
                }

                return bitmap;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Loads the bitmap resource associated with this key.
        /// </summary>
        /// <param name="key">Key of the resource</param>
        /// <returns>BitmapSource of the bitmap</returns>
        public BitmapSource Load(string key)
        {
            try
            {
                // The key is appended to the pack path, so "open.png" resolves to
                // Resources/open.png inside this assembly.
                Uri uri = new Uri("Zenlelio.Micro;component/Resources/" + key, UriKind.RelativeOrAbsolute);

                Stream stream = System.Windows.Application.GetResourceStream(uri).Stream;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();

                return image;
            }
            catch
            {
                // Any failure, such as an unknown key or an unreadable image, yields null instead
                // of an exception.
                return null;
            }
        }

        #endregion
    }
}
