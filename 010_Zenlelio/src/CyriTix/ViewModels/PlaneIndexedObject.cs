/*
 * Stores one value for each of the three image planes (Xy, Xz, Yz) and exposes them both as named
 * properties that raise change notifications and as a fixed-key dictionary indexed by ImagePlane
 * or by plane name. The three fields are the only storage, so keys can never be added or removed:
 * Add, Remove and Clear throw NotSupportedException, while the indexers, Values, CopyTo and both
 * enumerators read the same slots in the fixed order Xy, Xz, Yz. Writes through an indexer are
 * routed to the property setters, so every change goes through one equality check and one pair of
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Identifies an object over the ImagePlane.
    /// </summary>
    public class PlaneIndexedObject<TItem> : LightweightViewModelBase, IEnumerable<TItem>, IDictionary<ImagePlane, TItem>
    {
        /// <summary>
        /// Backing slots, one per plane; there is no separate key storage, so the key set is always
        /// exactly these three planes.
        /// </summary>
        private TItem xy;
        private TItem xz;
        private TItem yz;

        public PlaneIndexedObject()
        {
        }

        /// <summary>
        /// Every slot gets the same value, so for a reference type all three planes share one
        /// instance until a setter replaces it.
        /// </summary>
        public PlaneIndexedObject(TItem value)
        {
            xy = value;
            xz = value;
            yz = value;
        }

        [CanBeNull]
        public TItem Xy
        {
            get { return xy; }
            set
            {
                // The static object.Equals handles null on either side, so assigning null over
                // null raises no notification.
                TItem oldValue = Xy;
                TItem newValue = value;
                if (!Equals(oldValue, newValue))
                {
                    xy = newValue;
                    OnPropertyChanged("Xy");
                    // "Item[]" is the name WPF watches for indexer binding paths, so bindings such
                    // as [Xy] refresh together with the named property.
                    OnPropertyChanged("Item[]");
                }
            }
        }

        [CanBeNull]
        public TItem Xz
        {
            get { return xz; }
            set
            {
                TItem oldValue = Xz;
                TItem newValue = value;
                if (!Equals(oldValue, newValue))
                {
                    xz = newValue;
                    OnPropertyChanged("Xz");
                    OnPropertyChanged("Item[]");
                }
            }
        }

        [CanBeNull]
        public TItem Yz
        {
            get { return yz; }
            set
            {
                TItem oldValue = Yz;
                TItem newValue = value;
                if (!Equals(oldValue, newValue))
                {
                    yz = newValue;
                    OnPropertyChanged("Yz");
                    OnPropertyChanged("Item[]");
                }
            }
        }

        public ICollection<TItem> Values
        {
            // Builds a new array on every call, so changes to the returned collection never reach
            // the planes, and the array's Add and Remove throw.
            get { return ((IEnumerable<TItem>)this).ToArray(); }
        }

        /// <summary>
        /// Lazily yields the three values in Xy, Xz, Yz order, reading each property only when it
        /// is reached; the default case cannot be hit while the loop stays at three.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            for (int i = 0; i < 3; i++)
            {
                TItem item;
                switch (i)
                {
                    case 0: item = Xy; break;
                    case 1: item = Xz; break;
                    case 2: item = Yz; break;

                    default:
                        throw new IndexOutOfRangeException("Index out of range.");
                }

                yield return item;
            }
        }

        /// <summary>
        /// Compares only the slot named by the key; a key outside the three planes matches nothing
        /// and returns false.
        /// </summary>
        public bool Contains(KeyValuePair<ImagePlane, TItem> item)
        {
            bool result = false;

            switch (item.Key)
            {
                case ImagePlane.XY:
                    result = Equals(Xy, item.Value);
                    break;
                case ImagePlane.XZ:
                    result = Equals(Xz, item.Value);
                    break;
                case ImagePlane.YZ:
                    result = Equals(Yz, item.Value);
                    break;
            }

            return result;
        }

        #region IEnumerable implmentation

        /// <summary>
        /// Untyped enumeration, such as a non-generic foreach, sees the three values rather than
        /// key-value pairs.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IDictionary<ImagePlane,TItem> implementation

        ICollection<ImagePlane> IDictionary<ImagePlane, TItem>.Keys
        {
            // The key collection is rebuilt from the ImagePlane enum on every call.
            get { return (ImagePlane[])Enum.GetValues(typeof(ImagePlane)); }
        }

        void IDictionary<ImagePlane, TItem>.Add(ImagePlane key, TItem value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports every key as present because every plane always has a slot.
        /// </summary>
        bool IDictionary<ImagePlane, TItem>.ContainsKey(ImagePlane key)
        {
            return true;
        }

        bool IDictionary<ImagePlane, TItem>.Remove(ImagePlane key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The getter reads the fields directly and throws ArgumentException for a key outside the
        /// three planes; the setter goes through the properties so the equality check and
        /// notifications apply.
        /// </summary>
        public TItem this[ImagePlane key]
        {
            get
            {
                TItem value;

                switch (key)
                {
                    case ImagePlane.XY:
                        value = xy;
                        break;

                    case ImagePlane.XZ:
                        value = xz;
                        break;

                    case ImagePlane.YZ:
                        value = yz;
                        break;

                    default:
                        throw new ArgumentException("Unknown ImagePlane" + key, "key");
                }

                return value;
            }

            set
            {
                switch (key)
                {
                    case ImagePlane.XY:
                        Xy = value;
                        break;

                    case ImagePlane.XZ:
                        Xz = value;
                        break;

                    case ImagePlane.YZ:
                        Yz = value;
                        break;
                }
            }
        }

        [CanBeNull]
        public TItem this[string plane]
        {
            // Enum.Parse is case-sensitive here: "Xz" resolves to the Xz slot, while "xz" or an
            // unknown name throws ArgumentException.
            get { return this[(ImagePlane)Enum.Parse(typeof(ImagePlane), plane)]; }
            set { this[(ImagePlane)Enum.Parse(typeof(ImagePlane), plane)] = value; }
        }

        bool IDictionary<ImagePlane, TItem>.TryGetValue(ImagePlane key, out TItem value)
        {
            // Always returns true; the lookup uses the indexer getter, so an undefined key throws
            // instead of returning false.
            value = this[key];
            return true;
        }

        #endregion

        #region ICollection<...> implmentation

        int ICollection<KeyValuePair<ImagePlane, TItem>>.Count
        {
            get { return 3; }
        }

        bool ICollection<KeyValuePair<ImagePlane, TItem>>.IsReadOnly
        {
            // False because values can still be replaced through the properties and indexers, even
            // though keys are fixed.
            get { return false; }
        }

        /// <summary>
        /// Forwards to IDictionary.Add, so this also throws NotSupportedException.
        /// </summary>
        void ICollection<KeyValuePair<ImagePlane, TItem>>.Add(KeyValuePair<ImagePlane, TItem> item)
        {
            (this as IDictionary<ImagePlane, TItem>).Add(item.Key, item.Value);
        }

        void ICollection<KeyValuePair<ImagePlane, TItem>>.Clear()
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<ImagePlane, TItem>>.CopyTo(KeyValuePair<ImagePlane, TItem>[] array, int arrayIndex)
        {
            // Writes exactly three pairs from arrayIndex on in Xy, Xz, Yz order; an array of
            // length 5 with arrayIndex 2 is filled at positions 2, 3 and 4.
            int index = arrayIndex;

            array[index++] = new KeyValuePair<ImagePlane, TItem>(ImagePlane.XY, Xy);
            array[index++] = new KeyValuePair<ImagePlane, TItem>(ImagePlane.XZ, Xz);
            array[index++] = new KeyValuePair<ImagePlane, TItem>(ImagePlane.YZ, Yz);
        }

        bool ICollection<KeyValuePair<ImagePlane, TItem>>.Remove(KeyValuePair<ImagePlane, TItem> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Yields the same order as the value enumerator, pairing each value with its plane; this
        /// is what foreach over the dictionary sees.
        /// </summary>
        IEnumerator<KeyValuePair<ImagePlane, TItem>> IEnumerable<KeyValuePair<ImagePlane, TItem>>.GetEnumerator()
        {
            for (int i = 0; i < 3; i++)
            {
                KeyValuePair<ImagePlane, TItem> item;

                switch (i)
                {
                    case 0:
                        item = new KeyValuePair<ImagePlane, TItem>(ImagePlane.XY, Xy);
                        break;

                    case 1:
                        item = new KeyValuePair<ImagePlane, TItem>(ImagePlane.XZ, Xz);
                        break;

                    case 2:
                        item = new KeyValuePair<ImagePlane, TItem>(ImagePlane.YZ, Yz);
                        break;

                    default:
                        throw new IndexOutOfRangeException("Index out of range.");
                }

                yield return item;
            }
        }

        #endregion
    }
}
