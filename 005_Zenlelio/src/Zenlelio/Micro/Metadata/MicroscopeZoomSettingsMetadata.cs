/*
 * Holds a zoom magnification as a double in the base value store, reading NaN when absent. With no
 * fields of its own, it relies on the base class for cloning and persistence.
 */
namespace Zenlelio.Micro.Metadata
{
    public class MicroscopeZoomSettingsMetadata : MetadataStore
    {
        public double Magnification
        {
            get { return GetValue<double>("Magnification", double.NaN); }
            set { SetValue("Magnification", value); }
        }

        public MicroscopeZoomSettingsMetadata Clone()
        {
            MicroscopeZoomSettingsMetadata clone = new MicroscopeZoomSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "MicroscopeZoomSettings" };
        }
    }
}
