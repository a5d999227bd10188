/*
 * Pairs a string key with an optional list of metadata items and an optional range, and gathers
 * such entries in a collection keyed by that string. Clone on both types copies deeply: each entry
 * clones its list and range, keeping nulls as null, and the collection clone adds a clone of each
 * entry in order.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro
{
    public class CombinedMetadata
    {
        private readonly string key;

        private readonly MetadataListItemCollection list;

        private readonly RangeMetadata range;

        public CombinedMetadata(string key, MetadataListItemCollection list)
            : this(key, list, null)
        {
        }

        public CombinedMetadata(string key, RangeMetadata range)
            : this(key, null, range)
        {
        }

        public CombinedMetadata(string key, MetadataListItemCollection list, RangeMetadata range)
        {
            this.key = key;
            this.list = list;
            this.range = range;
        }

        public string Key
        {
            get { return key; }
        }

        public MetadataListItemCollection List
        {
            get { return list; }
        }

        public RangeMetadata Range
        {
            get { return range; }
        }

        public CombinedMetadata Clone()
        {
            return new CombinedMetadata(key, list?.Clone(), range == null ? null : (RangeMetadata)range.Clone());
        }
    }

    public class CombinedMetadataCollection : KeyedCollection<string, CombinedMetadata>
    {
        public CombinedMetadataCollection Clone()
        {
            var clone = new CombinedMetadataCollection();
            foreach (var item in this)
            {
                clone.Add(item.Clone());
            }

            return clone;
        }

        /// <summary>
        /// KeyedCollection reads the key when an entry is added; the fields are readonly, so the
        /// key cannot drift from the lookup.
        /// </summary>
        protected override string GetKeyForItem(CombinedMetadata item)
        {
            return item.Key;
        }
    }
}
