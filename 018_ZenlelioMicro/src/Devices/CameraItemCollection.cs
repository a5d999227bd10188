/*
 * Keeps an ordered list of CameraItem values whose indexes and identifiers are meant to be unique,
 * and converts it to and from a compact string and IXStorage. The string form is
 * index|identifier|displayText for each item, with items separated by commas and &, comma and bar
 * escaped inside the text parts; FromString reverses this. Every Add call made inside this class
 * goes through the checking Add, so FromString, Clone and LoadFromXml throw ArgumentException on a
 * duplicate index or identifier. Code outside the class cannot reach that protected method and
 * gets List.Add instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices
{
	/// <summary>
	/// Represents a collection of <see cref="CameraItem">CameraItems</see>. 
	/// </summary>
    public class CameraItemCollection : List<CameraItem>, ICloneable, IXPersistable
	{
		#region Public methods

		/// <summary>
		/// Create a CameraItemCollection from a string
		/// </summary>
		/// <param name="s"></param>
		public static CameraItemCollection FromString(string s)
		{
			CameraItemCollection newValue = new CameraItemCollection();
			// A null s throws here. An empty s gives one empty entry, which the length check below
			// skips, so the result is an empty collection.
			string[] items = s.Split(',');
			foreach (string item in items)
			{
				string[] itemParts = item.Split('|');
				// Entries without exactly two bars are dropped silently. Example: "1|Mono8|Mono
				// 8,2|a&comma;b|A" gives {1,"Mono8"} with display text "Mono 8" and {2,"a,b"} with
				// display text "A".
				if (itemParts.Length == 3)
				{
                    newValue.Add(new CameraItem(PropertyConverter.GetInt32FromString(itemParts[0], 0),
						itemParts[1].Replace("&bar;", "|").Replace("&comma;", ",").Replace("&amp;", "&"),
						itemParts[2].Replace("&bar;", "|").Replace("&comma;", ",").Replace("&amp;", "&")));
				}
			}
			return newValue;
		}

        public static CameraItemCollection ItemsSourceFromString(string s)
        {
            CameraItemCollection retVal = FromString(s);
            if (retVal.Count == 0)
            {
                // Guarantees a non-empty source for a list control by adding a placeholder with
                // index 0 and identifier "0".
                retVal.Add(new CameraItem(0, "0", "<empty>"));
            }
            return retVal;
        }
		#endregion

		#region Methods
		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="other">
		/// Another object to compare to.
		/// </param>
		/// <filterpriority>2</filterpriority>
		public override bool Equals(object other)
		{
			CameraItemCollection otherItem = other as CameraItemCollection;
			if (otherItem == null || otherItem.Count != Count)
			{
				return false;
			}

			// Comparison is by position, so the same items in another order are unequal.
			for (int i = 0; i < this.Count; i++)
			{
				if (!otherItem[i].Equals(this[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
            int hash = Count;
            foreach (CameraItem item in this)
            {
                hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
            }
            return hash;
		}

        /// <summary>
        /// Creates a clone of this <see cref="CameraItemCollection"/>
        /// </summary>
        /// <returns>
        /// A new <see cref="CameraItemCollection"/>, which is a clone of the current collection.
        /// </returns>
        public object Clone()
        {
            CameraItemCollection clonedCollection = new CameraItemCollection();
            foreach (CameraItem item in this)
            {
                // Each item is cloned, so changing a cloned item's DisplayText leaves the source
                // item unchanged.
                clonedCollection.Add((CameraItem)item.Clone());
            }
            return clonedCollection;
        }
		#endregion

        /// <summary>
        /// Saves the state of this object to the specified IXStorage.
        /// </summary>
        /// <param name="st">The IXStorage in which the state of this object is to be saved.</param>
        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (CameraItem item in this)
            {
                st.SaveAddElementData(_CameraItem, item);
            }
        }

        /// <summary>
        /// Loads the state of this object from the specified IXStorage.
        /// </summary>
        /// <param name="st">The IXStorage in which the state of this object is stored.</param>
        public void LoadFromXml(IXStorage st)
        {
            IXStorage[] nodes = st.GetElements(_CameraItem);
            // The list is cleared only after the elements are read. An item with a repeated index
            // or identifier makes Add throw, and the items loaded before it stay in the list.
            Clear();
            for (int i = 0; i < nodes.Length; i++)
            {
                CameraItem item = new CameraItem();
                nodes[i].LoadElementData(item);
                Add(item);
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (CameraItem value in this)
            {
                // Add inter-value comma
                if (buffer.Length > 0)
                {
                    buffer.Append(",");
                }

                // Add this value
                buffer.Append(PropertyConverter.GetInvariantStringFromInt32(value.Index));
                buffer.Append("|");
                // & is escaped first, so the & of the &comma; and &bar; entities inserted next is
                // not escaped again.
                buffer.Append(value.Identifier.Replace("&", "&amp;").Replace(",", "&comma;").Replace("|", "&bar;"));
                buffer.Append("|");
                buffer.Append(value.DisplayText.Replace("&", "&amp;").Replace(",", "&comma;").Replace("|", "&bar;"));
            }
            return buffer.ToString();
        }

		#region Add

		/// <summary>
		/// Adds an element to the collection. It checks if an item with such an index or identifier already exists.
		/// </summary>
		/// <param name="newItem">The object to add.</param>
		/// <exception cref="T:System.ArgumentException">
		///		Thrown if an item with such an index or identifier already exists in the collection.
		/// </exception>
		protected void Add(CameraItem newItem)
		{
			// Linear scan, so adding n items costs O(n²) comparisons; for each existing item the
			// index check runs before the identifier check.
			foreach (CameraItem test in this)
			{
				if (test.Index == newItem.Index)
				{
                    throw new ArgumentException("CameraItem.Index must be unique");
				}
				if (test.Identifier == newItem.Identifier)
				{
                    throw new ArgumentException("CameraItem.Identifier must be unique");
				}
			}

			// Reached only when neither the index nor the identifier is already present.
			base.Add(newItem);
		}
		#endregion

        #region _CameraItem
			private const string _CameraItem = "CameraItem";
		#endregion
    }
}
