/*
 * Describes one lightsheet condenser. Its numerical aperture sits in the base store, with NaN
 * passed as its default. Name is a plain field that AddClonedItems copies and the XML overrides
 * map to a Name attribute.
 */
namespace Zenlelio.Micro.Metadata
{
	public class InstrumentLightsheetCondenserMetadata : InstrumentMetadataStore
	{
		private string name;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public double LightsheetNA
		{
			get { return GetValue("LightsheetNA", double.NaN); }
			set { SetValue("LightsheetNA", value); }
		}

		public InstrumentLightsheetCondenserMetadata Clone()
		{
			var copy = new InstrumentLightsheetCondenserMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var copy = store as InstrumentLightsheetCondenserMetadata;
			if (copy != null)
			{
				copy.name = name;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			name = st.GetAttributeValue("Name", string.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// Null and empty names are both left out, and LoadFromXmlCore reads a missing
			// attribute back as an empty string, so a null name does not survive a round trip.
			if (!string.IsNullOrEmpty(name))
			{
				st.SetAttributeValue("Name", name);
			}
		}

		protected override string[] GetSchemaPath()
		{
			return new[] { "InstrumentLightsheetCondenser" };
		}
	}
}
