/*
 * Holds one barcode: an Id kept in a field and written as an attribute, plus Type and Content
 * stored as element values that read as empty strings when absent. Cloning copies the Id field
 * explicitly because it lives outside the base value store.
 */
using System;

namespace Zenlelio.Micro.Metadata
{
	/*
		<Barcode Id="Barcode:1">
			<Type>Barcode_Code128</Type>
			<Content>000409508</Content>
		</Barcode>
	*/
	public class BarcodeMetadata : MetadataStore
	{
		private string id = "1";

		public string Id
        {
            get { return id; }
			set	{ this.id = value; }
        }

		public string Type
		{
			get { return GetValue<string>("Type", string.Empty); }
			set { SetValue("Type", value); }
		}

		public string Content
		{
			get { return GetValue<string>("Content", string.Empty); }
			set { SetValue("Content", value); }
		}

		public BarcodeMetadata Clone()
		{
			BarcodeMetadata clone = new BarcodeMetadata();
			this.AddClonedItems(clone);
			return clone;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			BarcodeMetadata clone = store as BarcodeMetadata;
			if (clone != null)
			{
				clone.id = this.Id;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			// A missing Id attribute gives an empty string, not the "1" that a new instance starts
			// with.
			this.id = st.GetAttributeValue("Id", string.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SetAttributeValue("Id", this.Id);
		}

        protected override string[] GetSchemaPath()
        {
            return new string[] { "Barcode" };
        }
    }
}
