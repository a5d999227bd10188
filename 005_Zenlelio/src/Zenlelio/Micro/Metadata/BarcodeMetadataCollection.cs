/*
 * Keeps an ordered list of barcodes persisted as repeated Barcode child elements. Loading clears
 * the list first and saving removes existing child nodes first, so both replace rather than merge,
 * and Clone copies each barcode.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	public class BarcodeMetadataCollection : Collection<BarcodeMetadata>, IXPersistable
	{
		#region IXPersistable Members

		public BarcodeMetadataCollection Clone()
		{
			BarcodeMetadataCollection clone = new BarcodeMetadataCollection();

			foreach (BarcodeMetadata item in this)
			{
                clone.Add(item.Clone());
			}

			return clone;
		}

		public void LoadFromXml(IXStorage st)
		{
			this.Clear();

			foreach (IXStorage st1 in st.GetElements("Barcode"))
			{
				BarcodeMetadata elem1 = new BarcodeMetadata();
				elem1.LoadFromXml(st1);
				this.Add(elem1);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			foreach (BarcodeMetadata item in this)
			{
				st.SaveAddElementData("Barcode", item);
			}
		}

		#endregion
	}
}
