/*
 * Script view of the application's FeatureSelections category: count, active item, membership
 * test, lookup by name or file name, adding and deleting. It holds no state of its own; every
 * member reads ApplicationDocumentManager directly. Each found document is wrapped in a new
 * ZenFeatureSet, so two reads of the same item give two wrappers over one document. A lookup that
 * finds nothing creates a ZenFeatureSet and calls its Load with the file name.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Scripting.Core;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ZenFeatureSet
    /// </summary>
    public class ZenFeatureSets : StandardOleMarshalObject
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="ZenFeatureSets"/> class.
        /// </summary>
        public ZenFeatureSets()
        {
        }

        /// <summary>
        /// Gets the number of feature sets of a feature set collection.
        /// </summary>
        /// <value>The number of feature sets.</value>
        public int Count
        {
            get
            {
                return ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].Count;
            }
        }

        /// <summary>
        /// Gets or sets the active feature set of a feature set collection.
        /// </summary>
        /// <value>The active featureSet.</value>
        public ZenFeatureSet ActiveFeatureSet
        {
            get
            {
                // The as-cast turns a current item of another type, or no current item, into null,
                // and the getter then returns null.
                FeatureSelectionDocument currentFeatureSet = ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].CurrentItem as FeatureSelectionDocument;
                if (currentFeatureSet != null)
                {
                    return new ZenFeatureSet(currentFeatureSet);
                }

                return null;
            }

            set
            {
                // Membership is decided by file name, so a set whose FileName is already in the
                // category is not added again. Either way, the value's Core becomes the current
                // item.
                if (this.Contains(value))
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].CurrentItem = value.Core;
                }
                else
                {
                    this.Add(value);
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].CurrentItem = value.Core;
                }
            }
        }

        /// <summary>
        /// Adds the specified feature set.
        /// </summary>
        /// <param name="featureSet">The feature set.</param>
        public void Add(ZenFeatureSet featureSet)
        {
            // Disposed documents are skipped silently, with no exception.
            if (!featureSet.Core.IsDisposed)
            {
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].Add(featureSet.Core);
            }
        }

        /// <summary>
        /// Contains the specified feature set.
        /// </summary>
        /// <param name="featureSet">The feature set.</param>
        /// <returns>
        /// <c>true</c> if the feature set is already located in
        /// the collection.
        /// </returns>
        public bool Contains(ZenFeatureSet featureSet)
        {
            // Only FileName is compared; document names and object identity play no part.
            foreach (FeatureSelectionDocument document in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections])
            {
                if (document.FileName == featureSet.Core.FileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the feature set.
        /// </summary>
        /// <param name="name">The name of the feature set (without file extension).</param>
        /// <returns>
        /// A FeatureSet.
        /// </returns>
        public ZenFeatureSet GetByName(string name)
        {
            // A stored Name of either "Cells" or "Cells" plus the extension matches the argument
            // "Cells", and the first document matching either form is returned.
            string fileName = name + FeatureSelectionDocument.Extension;
            foreach (FeatureSelectionDocument doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections])
            {
                if (doc.Name == name)
                {
                    return new ZenFeatureSet(doc);
                }
                else if (doc.Name == fileName)
                {
                    return new ZenFeatureSet(doc);
                }
            }

            // On no match, the name with the extension is handed to Load on a new wrapper.
            ZenFeatureSet set = new ZenFeatureSet();
            set.Load(fileName);
            return set;
        }

        /// <summary>
        /// Gets the feature set.
        /// </summary>
        /// <param name="fileName">The name of the feature set (with file extension).</param>
        /// <returns>
        /// A FeatureSet.
        /// </returns>
        public ZenFeatureSet GetByFileName(string fileName)
        {
            foreach (FeatureSelectionDocument doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections])
            {
                // Here the match is on FileName instead of Name, so the argument must equal the
                // stored file name exactly under ordinal, case-sensitive string equality.
                if (doc.FileName == fileName)
                {
                    return new ZenFeatureSet(doc);
                }
            }

            ZenFeatureSet set = new ZenFeatureSet();
            set.Load(fileName);
            return set;
        }

        /// <summary>
        /// Delete the specified feature set (file).
        /// </summary>
        /// <param name="featureSet">The feature set.</param>
        public void Delete(ZenFeatureSet featureSet)
        {
            // The deletion is done by the feature set itself; this collection adds no checks of
            // its own.
            featureSet.Delete();
        }
    }
}
