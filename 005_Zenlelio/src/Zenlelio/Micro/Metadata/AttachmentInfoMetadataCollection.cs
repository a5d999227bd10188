/*
 * Keeps an ordered list of attachment entries and persists it as repeated AttachmentInfo child
 * elements, replacing the previous content on both load and save. Lookups scan the entries in
 * order and use the first one that has a label.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	/*
	<AttachmentInfoCollection>
		<AttachmentInfo Id="LabelInfo:1">...</AttachmentInfo>
		<AttachmentInfo Id="LabelInfo:2">...</AttachmentInfo>
		...
	</AttachmentInfoCollection>
	*/
	public class AttachmentInfoMetadataCollection : Collection<AttachmentInfoMetadata>, IXPersistable
	{
		public AttachmentLabelInfoMetadata FindLabelInfo()
		{
			foreach (AttachmentInfoMetadata meta in this)
			{
				if (meta.HasLabel)
				{
					return meta.Label;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike FindLabelInfo, this never returns null. When no entry has a label, it appends a
		/// new entry with Id "Label:1", and reading that entry's Label creates the label.
		/// </summary>
		public AttachmentLabelInfoMetadata OpenLabelInfo()
		{
			foreach (AttachmentInfoMetadata meta in this)
			{
				if (meta.HasLabel)
				{
					return meta.Label;
				}
			}
			AttachmentInfoMetadata meta1 = new AttachmentInfoMetadata();
			meta1.Id = "Label:1";
			Add(meta1);
			return meta1.Label;
		}

		#region IXPersistable Members

		public AttachmentInfoMetadataCollection Clone()
		{
			AttachmentInfoMetadataCollection clone = new AttachmentInfoMetadataCollection();

			foreach (AttachmentInfoMetadata item in this)
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		public void LoadFromXml(IXStorage st)
		{
			this.Clear();

			foreach (IXStorage st1 in st.GetElements("AttachmentInfo"))
			{
				AttachmentInfoMetadata elem1 = new AttachmentInfoMetadata();
				elem1.LoadFromXml(st1);
				this.Add(elem1);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Removing the existing child nodes first keeps stale entries from surviving next to
			// the newly written ones.
			st.RemoveNodes();
			foreach (AttachmentInfoMetadata item in this)
			{
				st.SaveAddElementData("AttachmentInfo", item);
			}
		}

		#endregion
	}
}
