/*
 * Holds a list of subset bounds that can be saved to and reloaded from structured storage, one
 * child element per entry. Loading replaces the contents, and saving rewrites all child nodes.
 */
using System.Collections.Generic;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Holds a list of Subset bounds.
    /// This is used for bi-direction stitching tilesets.
    /// </summary>
    public class FusionBoundsList : List<SubsetBounds>, IXPersistable
    {
        /// <summary>
        /// Loads itself from a structured storage.
        /// </summary>
        /// <param name="st">The structured storage.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace the list rather than append to it.
            Clear();

            IXStorage[] children = st.GetElements();

            // Every child element becomes one entry in storage order, and element names are not
            // checked.
            foreach (IXStorage child in children)
            {
                SubsetBounds s = new SubsetBounds();
                s.LoadFromXml(child);
                Add(s);
            }
        }

        /// <summary>
        /// Save itself to a storage.
        /// </summary>
        /// <param name="st">The structured storage.</param>
        public void SaveToXml(IXStorage st)
        {
            int nr = 0;

            // Existing nodes are removed first so that items from an earlier, longer save do not
            // remain.
            st.RemoveNodes();
            foreach (SubsetBounds s in this)
            {
                if (s != null)
                {
                    // Null entries are skipped and the pre-increment numbers the rest from one
                    // without gaps, so [a, null, b] is saved as Item1 and Item2 and reloads as two
                    // entries.
                    s.SaveToXml(st.OpenElement("Item" + ++nr));
                }
            }
        }
    }
}
