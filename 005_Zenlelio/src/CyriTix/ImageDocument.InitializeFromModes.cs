namespace CyriTix
{
    public partial class ImageDocument
    {
        /// <summary>
        /// The form the analysis outputs call: like <see cref="InitializeFrom(ImageDocument, ImageInitializeModes)"/>
        /// when the pixel type is the source's; for another pixel type the sub blocks (each
        /// resolution with <see cref="ImageInitializeModes.AllResolutions"/>) are allocated empty
        /// in that type, with a clone of the source's metadata.
        /// </summary>
        public void InitializeFrom(ImageDocument source, ImageInitializeModes modes, PixelType pixelType)
        {
            if (source.PixelType == pixelType)
            {
                this.InitializeFrom(source, modes | ImageInitializeModes.SubBlocks);
                return;
            }

            this.InitializeFrom(source, pixelType, null, (modes & ImageInitializeModes.AllResolutions) != 0);
        }
    }
}
