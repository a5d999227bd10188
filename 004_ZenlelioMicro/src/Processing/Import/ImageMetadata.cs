/*
 * Collects metadata values keyed by ZviTagIds while images are read, and stores each value as text
 * with certain control characters stripped. AddOrUpdate either replaces a tag's value or appends
 * to it. A fixed static table pairs some tag ids with integer keys.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using CyriTix;
    using Zenlelio.Micro.Metadata;

    internal class ImageMetadata : Dictionary<ZviTagIds, object>
    {
        /// <summary>
        /// Returns the shared static table itself, so any change a caller makes is seen by every
        /// other caller.
        /// </summary>
        internal static Dictionary<ZviTagIds, int> Mappings
        {
            get
            {
                return ImageMetadata.MappingTable;
            }
        }

        public void AddOrUpdate(ZviTagIds tagId, object value, bool append = true)
        {
            // Null values are dropped without touching an existing entry.
            if (value == null)
            {
                return;
            }

            value = Unescape(value.ToString());

            if (this.ContainsKey(tagId))
            {
                if (append && this[tagId] != null)
                {
                    // In append mode the new text is added after ", " unless the stored text
                    // already contains it as a substring. With "abc" stored, appending "b" changes
                    // nothing, while appending "xyz" gives "abc, xyz".
                    if (!this[tagId].ToString().Contains(value.ToString()))
                    {
                        this[tagId] = this[tagId] + ", " + value;
                    }
                }
                else
                {
                    this[tagId] = value;
                }
            }
            else
            {
                this.Add(tagId, value);
            }
        }

        private static string Unescape(string value)
        {
            StringBuilder sb = new StringBuilder(value);
            // Only these five characters are removed; tabs and all other control characters are
            // kept.
            sb.Replace("\0", string.Empty)     // Null
              .Replace("\a", string.Empty)     // Bell
              .Replace("\b", string.Empty)     // Backspace
              .Replace("\r", string.Empty)     // Carriage return
              .Replace("\n", string.Empty);    // Newline
            return sb.ToString();
        }

        private static readonly Dictionary<ZviTagIds, int> MappingTable = new Dictionary<ZviTagIds, int>()
                                                                        {
                                                                            { ZviTagIds.ImageDepth, 315 },
                                                                            { ZviTagIds.ItemFilepath, 269 },
                                                                            { ZviTagIds.ItemName, 270 },
                                                                            { ZviTagIds.DocumentComments, 272 },
                                                                            { ZviTagIds.DocumentAuthor, 305 },
                                                                            { ZviTagIds.DocumentKeywords, 306 }
                                                                        };
    }
}
