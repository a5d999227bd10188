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
			string indexText = st.GetAttributeValue("Index", string.Empty);
			int[] keys = null;
			if (!string.IsNullOrEmpty(indexText))
			{
				keys = PropertyConverter.GetInt32ArrayFromInvariantString(indexText);
			}
			string dateTimeText = st.GetAttributeValue("DateTime", string.Empty);
			IList<string> dateTexts = null;
			if (!string.IsNullOrEmpty(dateTimeText))
			{
				dateTexts = PropertyConverter.GetStringListFromString(dateTimeText, null);
			}
			if (keys == null || dateTexts == null || keys.Length != dateTexts.Count)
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
			for (int i = 0; i < keys.Length; i++)
			{
				DateTime dateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(dateTexts[i], utcNow);
				if (dateTime != utcNow)
				{
					// Indexer assignment means a repeated index keeps the last time read for it.
					this.AcquisitionTimeDir[keys[i]] = dateTime;
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			if (this.AcquisitionTimeDir == null || this.AcquisitionTimeDir.Count == 0)
			{
				return;
			}
			int[] keys = new int[this.AcquisitionTimeDir.Keys.Count];
			// Keys are copied once so the Index string and the DateTime list are built in the same
			// order and stay paired by position.
			this.AcquisitionTimeDir.Keys.CopyTo(keys, 0);
			string indexText = PropertyConverter.GetInvariantStringFromInt32Array(keys);
			List<string> dateTexts = new List<string>();
			for (int i = 0; i < keys.Length; i++)
			{
				int key = keys[i];
				dateTexts.Add(PropertyConverter.GetRoundTripFormatStringFromDateTime(this.AcquisitionTimeDir[key]));
			}
			st.SetAttributeValue("Index", indexText);
			st.SetAttributeValue("DateTime", PropertyConverter.GetInvariantStringFromStringList(dateTexts));
		}
	}
}
