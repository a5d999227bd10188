/*
 * Holds timeline elements in order, deep-copies each one on Clone, and persists them as repeated
 * TimelineElement children. LoadFromXml clears the list first, so loading replaces the content.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	public class TimelineElementMetadataCollection : Collection<TimelineElementMetadata>, IXPersistable
	{
		#region IXPersistable Members

		public TimelineElementMetadataCollection Clone()
		{
			var c = new TimelineElementMetadataCollection();

			foreach (var e in this)
			{
				c.Add(e.Clone());
			}

			return c;
		}

		public void LoadFromXml(IXStorage st)
		{
			Clear();

			foreach (var st1 in st.GetElements("TimelineElement"))
			{
				var e = new TimelineElementMetadata();
				e.LoadFromXml(st1);
				Add(e);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();

			foreach (var e in this)
			{
				st.SaveAddElementData("TimelineElement", e);
			}
		}

		#endregion
	}
}
