/*
 * Keeps per-channel PSF metadata in list order. Entries can be looked up or created by Id, and
 * resizing gives new entries Ids based on their index. In XML, each channel is an element named
 * "c" plus its list index, and loading also accepts elements named Channel.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Metadata
{
	[DebuggerDisplay("Count = {Count}")]
	public class ProcessingPSFChannelMetadataCollection : Collection<ProcessingPSFChannelMetadata>, IXPersistable
	{
		#region IXPersistable Members

		public ProcessingPSFChannelMetadata Open(string id)
		{
			foreach (var p in this)
			{
				if (p.Id == id) return p;
			}

			var newP = new ProcessingPSFChannelMetadata();
			newP.Id = id;
			Add(newP);
			return newP;
		}

		public ProcessingPSFChannelMetadata Find(string id)
		{
			foreach (var p in this)
			{
				if (p.Id == id) return p;
			}

			return null;
		}

		/// <summary>
		/// Grows by appending fresh entries with Ids for their indices, or shrinks by removing from
		/// the end; an equal size changes nothing.
		/// </summary>
		public void SetSize(int size)
		{
			for (int i = Count; i < size; ++i)
			{
				var newP = new ProcessingPSFChannelMetadata();
				newP.AssignIdForIndex(i);
				Add(newP);
			}

			for (int i = Count - 1; i >= size; --i)
			{
				RemoveAt(i);
			}
		}

		public void SetAt(int index, ProcessingPSFChannelMetadata channel)
		{
			// Pads up to index and then appends, so the channel lands at that index: with Count 2,
			// SetAt(5, x) adds entries 2 to 4 and puts x at 5.
			if (index >= Count)
			{
				SetSize(index);
				Add(channel);
			}
			else
			{
				this[index] = channel;
			}
		}

		public ProcessingPSFChannelMetadataCollection Clone()
		{
			var c = new ProcessingPSFChannelMetadataCollection();

			foreach (var cond in this)
			{
				c.Add(cond.Clone());
			}

			return c;
		}

		public void LoadFromXml(IXStorage st)
		{
			Clear();

			var index = 0;
			foreach (var st1 in st.GetElements(null))
			{
				var n = st1.Name;
				var i = -1;
				// The test is case-sensitive and needs more than one character. "c3" loads with
				// the Id for index 3, while a name like "cX" still loads as a channel but keeps
				// the Id its own load gave it.
				if (n.StartsWith("c", false, CultureInfo.InvariantCulture) && n.Length > 1)
				{
					if (!int.TryParse(n.Substring(1), out i))
					{
						i = -1;
					}
					++index;
					n = "Channel";
				}
				// Elements that neither start with c nor are named Channel are skipped.
				if (n == "Channel")
				{
					var newP = new ProcessingPSFChannelMetadata();
					newP.LoadFromXml(st1);
					if (i >= 0)
					{
						newP.AssignIdForIndex(i);
					}
					Add(newP);
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			var index = 0;
			foreach (var cond in this)
			{
				st.SaveElementData("c" + index.ToString(), cond);
				++index;
			}
		}

		#endregion
	}
}
