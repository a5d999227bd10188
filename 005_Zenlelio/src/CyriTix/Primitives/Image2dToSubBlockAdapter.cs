namespace CyriTix.Primitives
{
    using System;
    using System.Linq;


    /// <summary>Helper class to generate ImageSubBlocks from Image2d instances.</summary>
    public static class Image2dToSubBlockAdapter
    {
        /// <summary>Creates a new SubBlock wrapping the image2d</summary>
        /// <param name="image2d">The image to use.</param>
        public static ImageSubBlock CreateSubBlock(Image2d image2d)
        {
            // The sub-block shares the image's memory through this unit instead of holding a copy
            // of the pixels.
            Image2dBasedMemoryUnit memoryUnit = new Image2dBasedMemoryUnit(image2d);

            BinaryData data = new BinaryData(memoryUnit);

            // Pixel type and bounds are taken from the image, so the sub-block describes exactly
            // the wrapped image.
            var subBlock = new ImageSubBlock(image2d.PixelType, new SubsetBounds(image2d.Width, image2d.Height));
            subBlock.SetData(data);

            return subBlock;
        }

        /// <summary>Gets the Image2d wrapped by the SubBlock</summary>
        /// <param name="subBlock">The subblock.</param>
        public static Image2d GetEmbeddedImage2d(ImageSubBlock subBlock)
        {
            BinaryData data = subBlock.Data;

            // Data may not wrapped by an Image2d based memory unit
            return (data.Memory as Image2dBasedMemoryUnit)?.Image2d;
        }
    }
}
