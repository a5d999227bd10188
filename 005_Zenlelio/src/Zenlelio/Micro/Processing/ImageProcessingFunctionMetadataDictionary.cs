/*
 * Narrows the metadata dictionary to image processing functions; the owning function passed to the
 * base is what Add reads value-type property defaults from by reflection.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    [Serializable]
    public class ImageProcessingFunctionMetadataDictionary : FunctionMetadataDictionary
    {
        public ImageProcessingFunctionMetadataDictionary()
        {
        }

        public ImageProcessingFunctionMetadataDictionary(ImageProcessingFunction imageProcessingFunction)
            : base(imageProcessingFunction)
        {
        }

        new public void Add(ImageProcessingFunctionPropertyMetadata value)
        {
            base.Add(value);
        }
    }
}
