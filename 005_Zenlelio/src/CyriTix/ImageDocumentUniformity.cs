/*
 * IsUniform, which FFT and Resample ask before processing along a dimension (absent): an image is
 * uniform when it is one block, not a mosaic of scenes or blocks, and every full-resolution sub
 * block covers the whole X/Y extent of the image, so each plane along the processing dimension
 * has the same size and place.
 */
namespace CyriTix
{
    public static class ImageDocumentUniformity
    {
        public static bool IsUniform(this ImageDocument document, ImageDimension processingDimension)
        {
            SubsetBounds bounds = document.Bounds;
            if (bounds.IsMultiScene || bounds.IsMultiBlock)
            {
                return false;
            }

            foreach (ImageSubBlock subBlock in document.SubBlocks)
            {
                bool fullResolution = subBlock.PixelBounds.SizeX == subBlock.Bounds.SizeX && subBlock.PixelBounds.SizeY == subBlock.Bounds.SizeY;
                if (fullResolution && (subBlock.Bounds.SizeX != bounds.SizeX || subBlock.Bounds.SizeY != bounds.SizeY))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
