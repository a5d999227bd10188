using System;
using System.Windows.Media;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Represents a collection of <see cref="ColorScheme"/> objects.
    /// </summary>
    public class ColorSchemeCollection : DocumentCollection<ColorScheme>
    {
        /// <summary>
        /// Name of the folder that holds colour scheme files for this collection.
        /// </summary>
        public static readonly string SubFolder = "Color Schemes";

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorSchemeCollection"/> class.
        /// This constructor can only be used by the template engine.
        /// </summary>
        public ColorSchemeCollection()
            : base("ColorScheme", SubFolder)
        {
        }
        /// <summary>
        /// Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1"></see> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The <see cref="ColorScheme"/> object to insert.</param>
        /// <exception cref="T:System.ArgumentException"><see cref="ColorScheme"/> has already added.</exception>
        protected override void InsertItem(int index, ColorScheme item)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                // Duplicates are detected by FileName, compared ordinally (case-sensitive), not by
                // ColorSchemeName.
                if (this[i].FileName.Equals(item.FileName, StringComparison.Ordinal))
                {
                    throw new ArgumentException("A ColorScheme with the same name has already been added.");
                }
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes all elements from the <see cref="T:System.Collections.ObjectModel.Collection`1"></see>.
        /// </summary>
        protected override void ClearItems()
        {
            // Removes one item at a time from the end, so every removal goes through RemoveAt and
            // its RemoveItem path instead of a bulk clear.
            for (int i = Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        /// <summary>
        /// When overridden in a derived class, creates a new document item object in memory.
        /// </summary>
        /// <returns>The new document object.</returns>
        protected override ColorScheme CreateNewItemCore()
        {
            return new ColorScheme();
        }

        /// <summary>
        /// When overridden, gets all the supported file extensions for opening.
        /// </summary>
        /// <returns>An array of supported file extensions.</returns>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { ColorScheme.Extension };
        }

        /// <summary>
        /// When overridden, gets all the supported file extensions for saving.
        /// </summary>
        /// <returns>An array of supported file extensions.</returns>
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { ColorScheme.Extension };
        }
    }
}
