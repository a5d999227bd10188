using System;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Represents a collection of <see cref="ChartSetting"/> objects.
    /// </summary>
    public class ChartSettingCollection : DocumentCollection<ChartSetting>
    {
        /// <summary>
        /// Name of the folder that holds chart setting files for this collection.
        /// </summary>
        public static readonly string SubFolder = "Chart Settings";

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSettingCollection"/> class.
        /// This constructor can only be used by the template engine.
        /// </summary>
        public ChartSettingCollection()
            : base("ChartSetting", SubFolder)
        {
        }

        /// <summary>
        /// Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1"></see> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The <see cref="ChartSetting"/> object to insert.</param>
        /// <exception cref="T:System.ArgumentException"><see cref="ChartSetting"/> has already added.</exception>
        protected override void InsertItem(int index, ChartSetting item)
        {
            // Names are compared ordinally, so names that differ only in letter case both get in.
            // Duplicates throw before anything is inserted.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].Name.Equals(item.Name, StringComparison.Ordinal))
                {
                    throw new ArgumentException("A ChartSetting with the same name has already been added.");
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
            // its RemoveItem path instead of a bulk clear, and no remaining index shifts.
            for (int i = Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        /// <summary>
        /// When overridden in a derived class, creates a new document item object in memory.
        /// </summary>
        /// <returns>
        /// The new document object.
        /// </returns>
        protected override ChartSetting CreateNewItemCore()
        {
            return new ChartSetting();
        }

        /// <summary>
        /// When overridden, gets all the supported file extensions for opening.
        /// </summary>
        /// <returns>
        /// An array of supported file extensions.
        /// </returns>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { ChartSetting.Extension };
        }

        /// <summary>
        /// When overridden, gets all the supported file extensions for saving.
        /// </summary>
        /// <returns>
        /// An array of supported file extensions.
        /// </returns>
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { ChartSetting.Extension };
        }
    }
}
