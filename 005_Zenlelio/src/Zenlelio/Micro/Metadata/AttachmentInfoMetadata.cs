/*
 * Holds one attachment entry, made of an Id attribute and an optional label, and reads and writes
 * it as XML through the MetadataStore override hooks. The label is created only on first access,
 * so HasLabel checks the field directly. Loading fills the label when a Label child element
 * appears. Saving passes the field, so no label is created just by writing.
 */
using System;

namespace Zenlelio.Micro.Metadata
{
	/*
		<AttachmentInfo Id="LabelInfo:1">
		  <Label>
			<DisplayRotationAngle>180</DisplayRotationAngle>
			<Barcodes>
			  <Barcode Id="Barcode:1">
				<Type>Barcode_Code128</Type>
				<Content>000409508</Content>
			  </Barcode>
			</Barcodes>
			<OCRs>
			  <OCR Id="OCR:1">
				<Content>Test Cell Line</Content>
			  </OCR>
			</OCRs>
		  </Label>
		</AttachmentInfo>
	*/

	public class AttachmentInfoMetadata : MetadataStore
	{
		/// <summary>
		/// New instances start with "1", but LoadFromXmlCore sets an empty string when the Id
		/// attribute is missing, for example on an element written without one.
		/// </summary>
		private string id = "1";

		public string Id
        {
            get { return id; }
			set	{ this.id = value; }
        }

		private AttachmentLabelInfoMetadata label = null;
		public AttachmentLabelInfoMetadata Label
		{
			get
			{
				// Reading Label once is enough to make HasLabel true, even if nothing is then
				// stored in the new label.
				if (label == null)
				{
					label = new AttachmentLabelInfoMetadata();
				}
				return label;
			}
		}

        public bool HasLabel
        {
            get { return this.label != null; }
        }

		public AttachmentInfoMetadata Clone()
		{
			AttachmentInfoMetadata clone = new AttachmentInfoMetadata();
            this.AddClonedItems(clone);
			return clone;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
            base.AddClonedItems(store);

			AttachmentInfoMetadata clone = store as AttachmentInfoMetadata;
			if (clone != null)
			{
				clone.id = this.Id;
				// The label is cloned only when one exists, so a clone of an entry without a label
				// still reports HasLabel false.
				if (this.HasLabel)
				{
					clone.label = this.Label.Clone();
				}
			}
		}

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class gets the first chance at each child element, and only the names it
            // does not handle reach the switch. Returning false tells the caller that the name was
            // not recognised here.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool loaded = true;
            switch (st1.Name)
            {
                case ("Label"):
                    st1.LoadElementData(this.Label);
                    break;
                default:
                    loaded = false;
                    break;
            }
            return loaded;
        }

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			this.id = st.GetAttributeValue("Id", string.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SetAttributeValue("Id", this.Id);
			// The field is passed rather than the Label property, so saving never creates an empty
			// label as a side effect.
			st.SaveElementDataOrRemoveElement("Label", this.label);
		}

        protected override string[] GetSchemaPath()
        {
            return new string[] { "AttachmentInfo" };
        }
    }
}
