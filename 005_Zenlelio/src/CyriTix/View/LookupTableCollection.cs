/*
 * A collection of lookup tables that offers name lookup and can be loaded from a document's
 * attachments.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Document;

namespace CyriTix.View
{
    public partial class LookupTableCollection : Collection<LookupTable>
    {
        public LookupTableCollection()
        { }

        /// <summary>
        /// The name match ignores case; with duplicate names the first in collection order wins,
        /// and null means no match.
        /// </summary>
        public LookupTable Find(string name)
        {
            foreach (var lut in this)
            { 
                if (string.Equals(lut.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return lut;
                }
            }

            return null;
        }

        /// <summary>
        /// Initialize runs only when an attachment named "Lookuptables" exists with the expected
        /// data format; otherwise this returns false and leaves the collection as it was.
        /// </summary>
        public bool TryInitialize(BinaryDataCollection attachments)
        {
            var data = attachments.Find("Lookuptables");
            if (data == null || data.DataFormat != "CZLUT")
            {
                return false;
            }

            Initialize(data);
            return true;
        }
    }
}
