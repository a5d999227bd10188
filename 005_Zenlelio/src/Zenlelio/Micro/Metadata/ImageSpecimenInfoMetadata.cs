/*
 * Holds specimen optics values for an image as doubles in the base value store: cover glass and
 * embedding refractive index and thickness, TIRF glass refractive index, and agar cylinder
 * diameter. Each reads as NaN when not stored. There are no Has properties, so callers must test
 * with double.IsNaN rather than ==. With no fields of its own, Clone and persistence depend only
 * on the base class.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ImageSpecimenInfoMetadata : MetadataStore
    {
        public double CoverglassRefractiveIndex
        {
            get { return GetValue<double>("CoverglassRefractiveIndex", double.NaN); }
            set { SetValue("CoverglassRefractiveIndex", value); }
        }

        public double CoverglassThickness
        {
            get { return GetValue<double>("CoverglassThickness", double.NaN); }
            set { SetValue("CoverglassThickness", value); }
        }

        public double EmbeddingRefractiveIndex
        {
            get { return GetValue<double>("EmbeddingRefractiveIndex", double.NaN); }
            set { SetValue("EmbeddingRefractiveIndex", value); }
        }

        public double EmbeddingThickness
        {
            get { return GetValue<double>("EmbeddingThickness", double.NaN); }
            set { SetValue("EmbeddingThickness", value); }
        }

        public double TIRFGlassRefractiveIndex
        {
            get { return GetValue<double>("TIRFGlassRefractiveIndex", double.NaN); }
            set { SetValue("TIRFGlassRefractiveIndex", value); }
        }

        public double DiameterAgarCylinder
        {
            get { return GetValue<double>("DiameterAgarCylinder", double.NaN); }
            set { SetValue("DiameterAgarCylinder", value); }
        }

        public ImageSpecimenInfoMetadata Clone()
        {
            ImageSpecimenInfoMetadata clone = new ImageSpecimenInfoMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "SpecimenInfo" };
        }
    }
}
