/*
 * Describes a label: a rotation angle stored as a plain value, plus collections of barcodes and
 * OCR results that are created on first access. The Find methods return the first barcode or OCR
 * without creating anything. The Open methods create the collection, and a first entry if needed.
 * The Has properties count only non-empty collections, so an empty collection made just by reading
 * Barcodes or OCRs is neither cloned nor saved.
 */
namespace Zenlelio.Micro.Metadata
{
	public class AttachmentLabelInfoMetadata : MetadataStore
	{
		public double DisplayRotationAngle
		{
			// NaN marks an angle that was never stored.
			get { return GetValue<double>("DisplayRotationAngle", double.NaN); }
			set { SetValue("DisplayRotationAngle", value); }
		}

		private BarcodeMetadataCollection barcodes = null;
		public BarcodeMetadataCollection Barcodes
		{
			get
			{
				if (barcodes == null)
				{
					this.barcodes = new BarcodeMetadataCollection();
				}

				return barcodes;
			}
		}

        public bool HasBarcodes
        {
            get
            {
                return barcodes != null && barcodes.Count > 0;
            }
        }

		private OCRMetadataCollection ocrs = null;
		public OCRMetadataCollection OCRs
		{
			get
			{
				if (ocrs == null)
				{
					this.ocrs = new OCRMetadataCollection();
				}

				return ocrs;
			}
		}

        public bool HasOCRs
        {
            get
            {
                return ocrs != null && ocrs.Count > 0;
            }
        }

		/// <summary>
		/// Returns null when the collection is missing or empty, and never creates it.
		/// </summary>
		public BarcodeMetadata FindBarcode()
		{
			if (barcodes != null && barcodes.Count > 0)
			{
				return barcodes[0];
			}
			return null;
		}

		/// <summary>
		/// Always returns a barcode: either the first existing one, or a new one with Id
		/// "Barcode:1" added to an empty collection. Barcodes after the first are never returned
		/// here.
		/// </summary>
		public BarcodeMetadata OpenBarcode()
		{
			if (barcodes == null)
			{
				barcodes = new BarcodeMetadataCollection();
			}

			if (barcodes.Count > 0)
			{
				return barcodes[0];
			}

			BarcodeMetadata meta = new BarcodeMetadata();
			meta.Id = "Barcode:1";
			barcodes.Add(meta);

			return meta;
		}

		public OCRMetadata FindOCR()
		{
			if (ocrs != null && ocrs.Count > 0)
			{
				return ocrs[0];
			}
			return null;
		}

		/// <summary>
		/// Follows the same pattern as OpenBarcode, but seeds an empty collection with an OCR whose
		/// Id is "OCR:1".
		/// </summary>
		public OCRMetadata OpenOCR()
		{
			if (ocrs == null)
			{
				ocrs = new OCRMetadataCollection();
			}

			if (ocrs.Count > 0)
			{
				return ocrs[0];
			}

			OCRMetadata meta = new OCRMetadata();
			meta.Id = "OCR:1";
			ocrs.Add(meta);

			return meta;
		}

		public AttachmentLabelInfoMetadata Clone()
		{
			AttachmentLabelInfoMetadata clone = new AttachmentLabelInfoMetadata();
			this.AddClonedItems(clone);
			return clone;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
            base.AddClonedItems(store);

			AttachmentLabelInfoMetadata clone = store as AttachmentLabelInfoMetadata;
			if (clone != null)
			{
				// An empty collection is skipped, so the clone keeps a null field rather than an
				// empty copy.
				if (this.HasBarcodes)
				{
					clone.barcodes = this.barcodes.Clone();
				}
				if (this.HasOCRs)
				{
					clone.ocrs = this.ocrs.Clone();
				}
			}
		}

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool loaded = true;
            switch (st1.Name)
            {
                case ("Barcodes"):
                    st1.LoadElementData(this.Barcodes);
                    break;
                case ("OCRs"):
                    st1.LoadElementData(this.OCRs);
                    break;
                default:
                    loaded = false;
                    break;
            }
            return loaded;
        }

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// The Has flag is passed along, so an empty collection is handled the same way as a
			// missing one when writing.
			st.SaveElementDataOrRemoveElement("Barcodes", barcodes, this.HasBarcodes);
			st.SaveElementDataOrRemoveElement("OCRs", ocrs, this.HasOCRs);
		}

        protected override string[] GetSchemaPath()
        {
            return new string[] { "LabelInfo" };
        }
    }
}
