/*
 * Keeps an ordered list of topography data items persisted as repeated TopographyDataItem child
 * elements. Loading clears the list and builds one new item per element. Saving removes existing
 * child nodes and writes one element per item, so neither merges with earlier content, and Clone
 * copies every item.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	public class TopographyDataItemMetadataCollection : Collection<TopographyDataItemMetadata>, IXPersistable
	{
		#region IXPersistable Members

		public TopographyDataItemMetadataCollection Clone()
		{
			TopographyDataItemMetadataCollection clone = new TopographyDataItemMetadataCollection();

			foreach (TopographyDataItemMetadata item in this)
			{
                clone.Add(item.Clone());
			}

			return clone;
		}

		public void LoadFromXml(IXStorage st)
		{
			this.Clear();

			foreach (IXStorage st1 in st.GetElements("TopographyDataItem"))
			{
				TopographyDataItemMetadata elem1 = new TopographyDataItemMetadata();
                elem1.LoadFromXml(st1);
				this.Add(elem1);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			foreach (TopographyDataItemMetadata item in this)
			{
                st.SaveAddElementData("TopographyDataItem", item);
			}
		}

		#endregion
	}
}
