/*
 * Keeps acquisition times keyed by an integer index and stores them as two parallel XML
 * attributes, Index and DateTime, in round-trip format. Loading merges into any existing
 * dictionary, and saving writes nothing when the dictionary is null or empty.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	public class AcquisitionTimeStorage : CustomStorageItem, IXPersistable
	{
		public Dictionary<int, DateTime> AcquisitionTimeDir
		{
			get;
			set;
		}

		public AcquisitionTimeStorage() : base("AcquisitionTimeStorage")
		{
		}

		public AcquisitionTimeStorage(string name) : base(name)
		{
		}

		public void LoadFromXml(IXStorage st)
		{
			// Loading stops without changes when Index is missing, when either list is empty, or
			// when the two lists differ in length.
			if (!st.HasAttribute("Index"))
			{
				return;
			}
			string attributeValue = st.GetAttributeValue("Index", string.Empty);
			int[] array = null;
			if (!string.IsNullOrEmpty(attributeValue))
			{
				array = PropertyConverter.GetInt32ArrayFromInvariantString(attributeValue);
			}
			string attributeValue2 = st.GetAttributeValue("DateTime", string.Empty);
			IList<string> list = null;
			if (!string.IsNullOrEmpty(attributeValue2))
			{
				list = PropertyConverter.GetStringListFromString(attributeValue2, null);
			}
			if (array == null || list == null || array.Length != list.Count)
			{
				return;
			}
			if (this.AcquisitionTimeDir == null)
			{
				this.AcquisitionTimeDir = new Dictionary<int, DateTime>();
			}
			// The current time is the parse fallback. An entry whose parse returns exactly this
			// value is skipped, so unparsable times are dropped while the other entries still
			// load.
			DateTime utcNow = DateTime.UtcNow;
			for (int i = 0; i < array.Length; i++)
			{
				DateTime dateTimeFromRoundTripFormatString = PropertyConverter.GetDateTimeFromRoundTripFormatString(list[i], utcNow);
				if (dateTimeFromRoundTripFormatString != utcNow)
				{
					// Indexer assignment means a repeated index keeps the last time read for it.
					this.AcquisitionTimeDir[array[i]] = dateTimeFromRoundTripFormatString;
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			if (this.AcquisitionTimeDir == null || this.AcquisitionTimeDir.Count == 0)
			{
				return;
			}
			int[] array = new int[this.AcquisitionTimeDir.Keys.Count];
			// Keys are copied once so the Index string and the DateTime list are built in the same
			// order and stay paired by position.
			this.AcquisitionTimeDir.Keys.CopyTo(array, 0);
			string invariantStringFromInt32Array = PropertyConverter.GetInvariantStringFromInt32Array(array);
			List<string> list = new List<string>();
			int[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				int key = array2[i];
				list.Add(PropertyConverter.GetRoundTripFormatStringFromDateTime(this.AcquisitionTimeDir[key]));
			}
			st.SetAttributeValue("Index", invariantStringFromInt32Array);
			st.SetAttributeValue("DateTime", PropertyConverter.GetInvariantStringFromStringList(list));
		}
	}
}
