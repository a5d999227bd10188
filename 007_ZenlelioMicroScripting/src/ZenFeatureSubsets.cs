/*
 * Script view of the application's FeatureSubsets category: count, active subset, membership by
 * file name, lookup by name or file name, adding and deleting. It keeps no state and reads
 * ApplicationDocumentManager on every call. Each document it hands out is wrapped in a new
 * ZenFeatureSubset. Lookups that miss fall through to ZenFeatureSubset.Load, which normalises the
 * path, checks the category again and then opens and registers the file.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Scripting.Core;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ZenFeatureSubsets
    /// </summary>
    public class ZenFeatureSubsets : StandardOleMarshalObject
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenFeatureSubsets"/> class.
        /// </summary>
        public ZenFeatureSubsets()
        {
        }

        /// <summary>
        /// Gets the number of feature subsets of a feature subset collection.
        /// </summary>
        /// <value>The number of feature subsets.</value>
        public int Count
        {
            get
            {
                return ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].Count;
            }
        }

        /// <summary>
        /// Gets or sets the active feature subset of a feature subset collection.
        /// </summary>
        /// <value>The active featureSubset.</value>
        public ZenFeatureSubset ActiveFeatureSubset
        {
            get
            {
                // If there is no current item, or it is not a FeatureSubsetDocument, the getter
                // returns null.
                FeatureSubsetDocument currentFeatureSubset = ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem as FeatureSubsetDocument;
                if (currentFeatureSubset != null)
                {
                    return new ZenFeatureSubset(currentFeatureSubset);
                }

                return null;
            }

            set
            {
                // A subset with a FileName not yet in the category is added first; in both
                // branches its Core then becomes the current item.
                if (this.Contains(value))
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem = value.Core;
                }
                else
                {
                    this.Add(value);
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem = value.Core;
                }
            }
        }

        /// <summary>
        /// Adds the specified feature subset.
        /// </summary>
        /// <param name="featureSubset">The feature subset.</param>
        public void Add(ZenFeatureSubset featureSubset)
        {
            // A disposed document is skipped without an error.
            if (!featureSubset.Core.IsDisposed)
            {
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].Add(featureSubset.Core);
            }
        }

        /// <summary>
        /// Contains the specified feature subset.
        /// </summary>
        /// <param name="featureSubset">The feature subset.</param>
        /// <returns>
        /// <c>true</c> if the feature subset is already located in
        /// the collection.
        /// </returns>
        public bool Contains(ZenFeatureSubset featureSubset)
        {
            foreach (FeatureSubsetDocument document in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets])
            {
                // Equality of FileName alone decides membership, so two distinct document objects
                // with the same file name count as the same subset.
                if (document.FileName == featureSubset.Core.FileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the feature subset.
        /// </summary>
        /// <param name="name">The name of the feature subset (without file extension).</param>
        /// <returns>
        /// A FeatureSubset.
        /// </returns>
        public ZenFeatureSubset GetByName(string name)
        {
            // Each document's Name is tested against both "Cells" and "Cells" plus the subset
            // extension, and the first one matching either is returned.
            string fileName = name + FeatureSubsetDocument.Extension;
            foreach (FeatureSubsetDocument doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets])
            {
                if (doc.Name == name)
                {
                    return new ZenFeatureSubset(doc);
                }
                else if (doc.Name == fileName)
                {
                    return new ZenFeatureSubset(doc);
                }
            }

            // For example, "Cells" with no match goes to Load. Load appends the extension and
            // places the file under the subset subfolder of My Documents, because a bare name has
            // no existing folder. It searches the category again by file name, and only then opens
            // the file and adds it.
            ZenFeatureSubset set = new ZenFeatureSubset();
            set.Load(name);
            return set;
        }

        /// <summary>
        /// Gets the feature subset.
        /// </summary>
        /// <param name="fileName">The name of the feature subset (with file extension).</param>
        /// <returns>
        /// A FeatureSubset.
        /// </returns>
        public ZenFeatureSubset GetByFileName(string fileName)
        {
            foreach (FeatureSubsetDocument doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets])
            {
                // This is an exact string comparison against the stored FileName; no extension or
                // folder is added to the argument before comparing.
                if (doc.FileName == fileName)
                {
                    return new ZenFeatureSubset(doc);
                }
            }

            // On a miss, the given file name goes through the same Load normalisation as a name
            // would.
            ZenFeatureSubset set = new ZenFeatureSubset();
            set.Load(fileName);
            return set;
        }

        /// <summary>
        /// Delete the specified feature subset (file).
        /// </summary>
        /// <param name="featureSubset">The feature subset.</param>
        public void Delete(ZenFeatureSubset featureSubset)
        {
            // The deletion goes through ZenFeatureSubset.Delete. That method throws when the
            // category holds one document or fewer, and moves the current choice to Default when
            // needed.
            featureSubset.Delete();
        }
    }
}
