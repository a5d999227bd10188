/*
 * Keeps an ordered list of OCR results persisted as repeated OCR child elements. Loading clears
 * the list first and saving removes existing child nodes first, so each replaces the previous
 * content, and Clone copies every item.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	public class OCRMetadataCollection : Collection<OCRMetadata>, IXPersistable
	{
		#region IXPersistable Members

		public OCRMetadataCollection Clone()
		{
			OCRMetadataCollection clone = new OCRMetadataCollection();

			foreach (OCRMetadata item in this)
			{
                clone.Add(item.Clone());
			}

			return clone;
		}

		public void LoadFromXml(IXStorage st)
		{
			this.Clear();

			foreach (IXStorage st1 in st.GetElements("OCR"))
			{
				OCRMetadata elem1 = new OCRMetadata();
				elem1.LoadFromXml(st1);
				this.Add(elem1);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			foreach (OCRMetadata item in this)
			{
				st.SaveAddElementData("OCR", item);
			}
		}

		#endregion
	}
}
