/*
 * Holds one OCR result: an Id field written as an attribute, plus Content stored as an element
 * value that reads as an empty string when absent. The Id sits outside the base value store, so
 * AddClonedItems copies it and the XML overrides load and write it.
 */
namespace Zenlelio.Micro.Metadata
{
	/*
		<OCR Id="OCR:1">
			<Content>Test Cell Line</Content>
		</OCR>
	*/
	public class OCRMetadata : MetadataStore
	{
		private string id = "1";

		public string Id
        {
            get { return id; }
			set	{ this.id = value; }
        }

		public string Content
		{
			get { return GetValue<string>("Content", string.Empty); }
			set { SetValue("Content", value); }
		}

		public OCRMetadata Clone()
		{
			OCRMetadata clone = new OCRMetadata();
			this.AddClonedItems(clone);
			return clone;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			OCRMetadata clone = store as OCRMetadata;
			if (clone != null)
			{
				clone.id = this.Id;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			// A missing attribute gives an empty string, not the initial "1".
			this.id = st.GetAttributeValue("Id", string.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SetAttributeValue("Id", this.Id);
		}

        protected override string[] GetSchemaPath()
        {
            return new string[] { "OCR" };
        }
    }
}
