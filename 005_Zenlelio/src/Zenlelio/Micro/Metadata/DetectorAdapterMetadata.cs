/*
 * Describes a detector adapter. Magnification lives in the base key-value store, with NaN passed
 * as its default. Manufacturer metadata is a child object that is created on first read, and the
 * clone, load, save and clear overrides handle it by hand.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
	public class DetectorAdapterMetadata : MetadataStore
	{
		private ManufacturerMetadata manufacturer;

		public double Magnification
		{
			get { return GetValue("Magnification", double.NaN); }
			set { SetValue("Magnification", value); }
		}

		public ManufacturerMetadata Manufacturer
		{
			get
			{
				if (manufacturer == null)
				{
					manufacturer = new ManufacturerMetadata();
				}

				return manufacturer; 
			}
		}

		public DetectorAdapterMetadata Clone()
		{
			var copy = new DetectorAdapterMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var copy = store as DetectorAdapterMetadata;
			if (copy != null)
			{
				// Only a manufacturer that already exists is deep-copied; otherwise the copy
				// creates its own on first read.
				if (manufacturer != null)
				{
					copy.manufacturer = manufacturer.Clone(); 
				}
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;

			switch (st1.Name)
			{
				case "Manufacturer":
					// Loading through the property creates the manufacturer before filling it;
					// element names other than Manufacturer return false.
					st1.LoadElementData(Manufacturer);
					break;

				default:
					result = false;
					break;
			}

			return result;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// Passing the field rather than the property means saving does not itself create a
			// manufacturer.
			st.SaveElementDataOrRemoveElement("Manufacturer", manufacturer);
		}

		protected override string[] GetSchemaPath()
		{
			return new[] {"DetectorAdapter"};
		}

		protected override void ClearCore()
		{
			base.ClearCore();
			// The next read of Manufacturer then builds a fresh, empty instance.
			manufacturer = null;
		}
	}
}
