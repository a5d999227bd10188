using Zenlelio.Micro.Metadata;

namespace CyriTix.Primitives
{
    public abstract partial class ImageProcessingPrimitive
    {
        /// <summary>
        /// The metadata of the output made from referenceImage (a document or an accessor, else
        /// null): a copy of its metadata with the scaling and display setting that this primitive
        /// gives its output (GetScaling, GetDisplaySetting). The FFT, affine and PSF primitives
        /// override it.
        /// </summary>
        public virtual ImageMetadataStore GetMetadata(object referenceImage)
        {
            ImageMetadataStore metadata = referenceImage is ImageDocument
                ? ((ImageDocument)referenceImage).Metadata
                : (referenceImage is ImageAccessor ? ((ImageAccessor)referenceImage).Metadata : null);
            if (metadata == null)
            {
                return null;
            }

            metadata = metadata.Clone();
            metadata.Scaling = GetScaling(metadata.Scaling);
            metadata.DisplaySetting = GetDisplaySetting(metadata.DisplaySetting);
            return metadata;
        }
    }
}
