using System;
using System.Collections.ObjectModel;

namespace CyriTix
{
    /// <summary>
    /// The attachments of an image: binary data found by name.
    /// </summary>
    public class BinaryDataCollection : Collection<BinaryData>
    {
        /// <summary>
        /// Finds the first attachment with the given name.
        /// </summary>
        /// <returns>The attachment, or null if there is none.</returns>
        public BinaryData Find(string name)
        {
            foreach (var item in this)
            {
                if (item != null && string.Equals(item.Name, name, StringComparison.Ordinal))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the attachment, replacing an attachment of the same name.
        /// </summary>
        public void AddOrReplace(BinaryData item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var existing = Find(item.Name);
            if (existing == null)
            {
                Add(item);
            }
            else
            {
                this[IndexOf(existing)] = item;
            }
        }
    }
}
