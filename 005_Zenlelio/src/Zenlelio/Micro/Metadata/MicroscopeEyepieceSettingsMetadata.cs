/*
 * Holds the total eyepiece magnification as a double in the base value store, reading NaN when
 * absent. With no fields of its own, it takes cloning and persistence entirely from the base
 * class.
 */
namespace Zenlelio.Micro.Metadata
{
    public class MicroscopeEyepieceSettingsMetadata : MetadataStore
    {
        public double TotalMagnification
        {
            get { return GetValue<double>("TotalMagnification", double.NaN); }
            set { SetValue("TotalMagnification", value); }
        }

        public MicroscopeEyepieceSettingsMetadata Clone()
        {
            MicroscopeEyepieceSettingsMetadata clone = new MicroscopeEyepieceSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "MicroscopeEyepieceSettings" };
        }
    }
}
