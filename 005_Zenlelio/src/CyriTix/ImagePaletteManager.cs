using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

using CyriTix.View;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// Manages different instances of <see cref="ImagePalette"/>s.
    /// </summary>
    public class ImagePaletteManager
    {
        // thread-safe singleton
        private static readonly Lazy<ImagePaletteManager> lazy =
            new Lazy<ImagePaletteManager>(() => new ImagePaletteManager());

        private ImagePaletteManager()
        { }

        /// <summary>
        /// Gets the singleton instance of ImagePaletteManager.
        /// </summary>
        public static ImagePaletteManager Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Creates an <see cref="ImagePalette" /> from a <see cref="LookupTableCollection"/>.
        /// </summary>
        /// <param name="lookupTables">The source lookup table collection.</param>
        /// <param name="name">The name of the lookup table.</param>
        /// <returns>
        /// The <see cref="ImagePalette"/> or <code>null</code> if the lookup table does not exist.
        /// </returns>
        public ImagePalette FromLookupTable(LookupTableCollection lookupTables, string name)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // A missing name returns null before any palette is allocated.
            View.LookupTable lut = lookupTables.Find(name);
            if (lut == null)
            {
                return null;
            }

            ImagePalette result = new ImagePalette();
            // This samples every 16th lookup-table index and scales by 1/16. For example, i = 255
            // reads index 4080, and a value of 4095 gives 255.94, which truncates to 255.
            // Lookup-table values should stay at or below 4095 so the byte cast stays in range.
            ImagePalette.PaletteEntry[] entries = new ImagePalette.PaletteEntry[256];
            int step = 16;
            float scale = 0.0625f;
            for (int i = 0; i < 256; i++)
            {
                int lutIndex = i * step;
                entries[i].Red = (byte)(lut.GetRed(lutIndex) * scale);
                entries[i].Green = (byte)(lut.GetGreen(lutIndex) * scale);
                entries[i].Blue = (byte)(lut.GetBlue(lutIndex) * scale);
            }

            result.Items = entries;
            sw.Stop();

            return result;
        }

        /// <summary>
        /// A private sub-class which derives from a keyed collection of with case-insensitive original values.
        /// </summary>
        private sealed class OpenImagePaletteCollection : CaseInsensitiveObservableKeyedCollection<string, ImagePalette>
        {
            /// <summary>
            /// Returns this instance as an array.
            /// </summary>
            /// <returns>The items as an array.</returns>
            public ImagePalette[] GetArray()
            {
                var result = new ImagePalette[this.Count];
                for (int i = 0; i < this.Count; i++)
                {
                    result[i] = this[i];
                }

                return result;
            }

            /// <summary>
            /// Gets the key for item.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns>The key for the specified item.</returns>
            protected override string GetKeyForItem(ImagePalette item)
            {
                return item.Name;
            }
        }

        private OpenImagePaletteCollection openItems = new OpenImagePaletteCollection();

        #region recently used

        /// <summary>
        /// Limit of <see cref="ImagePalette"/>s in the recently used cache.
        /// </summary>
        private const int MaxRecentlyUsed = 5;

        /// <summary>
        /// List of most recently used colors.
        /// </summary>
        private OpenImagePaletteCollection recentlyUsedItems = new OpenImagePaletteCollection();

        /// <summary>
        /// Lock for accessing the recent color collection.
        /// </summary>
        private object lockRecentlyUsed = new object();

        /// <summary>
        /// Tries to the open the <see cref="ImagePalette"/> specified by name.
        /// </summary>
        /// <param name="name">
        /// The name of the <see cref="ImagePalette"/>. This may be either a path to a color file,
        /// a the name from the standard file locations, or the name of as embedded color palette.
        /// </param>
        /// <returns>Return you an instance of the <see cref="ImagePalette"/> or <code>null</code> if none can be found.</returns>
        public ImagePalette TryOpen(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // The lookup is case-insensitive. A palette opened once is returned as the same
            // instance on every later call, with no reload.
            lock (openItems)
            {
                if (openItems.Contains(name))
                {
                    return openItems[name];
                }
            }

            ImagePalette result = new ImagePalette();

            lock (lockRecentlyUsed)
            {
                // Names containing an underscore skip the embedded resources and go straight to
                // the data folders.
                if (!name.Contains("_"))
                {
                    try
                    {
                        // embedded resource
                        Uri uri = new Uri("Zenlelio.Micro;Component/Imaging/View/LUT/" + name + ".col", UriKind.RelativeOrAbsolute);
                        using (var stream = System.Windows.Application.GetResourceStream(uri).Stream)
                        {
                            result.Load(stream);
                        }
                    }
                    catch
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }

            // color map files
            if (result == null)
            {
                // The folders are searched in this order: user, then workgroup, then program
                // documents. Only the first match is used.
                var files = ApplicationEnvironment.Instance.FindFiles("Data",
                        new[] { SpecialFolder.UserDocuments, SpecialFolder.WorkgroupDocuments, SpecialFolder.ProgramDocuments },
                        name, new[] { "col" }, FindFileModes.FirstMatch);
                if (files.Count > 0)
                {
                    result = new ImagePalette();
                    result.Load(files[0].FileInfo.FullName);
                }
            }

            if (result != null)
            {
                // The cache key is the file name without its extension. A full path and a bare
                // name that refer to the same file therefore share one entry.
                result.Name = Path.GetFileNameWithoutExtension(name);
                lock (openItems)
                {
                    // Another thread may have added the same name after the Contains check
                    // above. The first stored instance is kept in the cache, even though this call
                    // returns its own instance.
                    if (!openItems.Contains(result.Name))
                    {
                        openItems.Add(result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns you an array of <see cref="ImagePalette"/>s which have been used recently.
        /// </summary>
        /// <returns>The recently used palettes.</returns>
        public ImagePalette[] GetRecentlyUsedItems()
        {
            ImagePalette[] result;

            lock (lockRecentlyUsed)
            {
                result = recentlyUsedItems.GetArray();
            }

            return result;
        }

        /// <summary>
        /// Adds the specified <see cref="ImagePalette"/> to the recently used list.
        /// </summary>
        /// <param name="palette">The palette.</param>
        public void AddToRecentlyUsedItems(ImagePalette palette)
        {
            lock (lockRecentlyUsed)
            {
                // if already existing, remove it -> it'll be re-inserted later at the right position
                recentlyUsedItems.Remove(palette.Name);

                // The list is trimmed to 4 entries, dropping the oldest from the end, before the
                // new one goes in, so the count never exceeds 5. The duplicate is removed first,
                // so re-adding an existing palette drops no other entry.
                while (recentlyUsedItems.Count >= MaxRecentlyUsed)
                {
                    recentlyUsedItems.RemoveAt(recentlyUsedItems.Count - 1);
                }

                // An existing entry with the same name (case-insensitive) has already been removed
                // above. The newest entry always sits at index 0.
                recentlyUsedItems.Insert(0, palette);
            }
        }
        #endregion
    }
}
