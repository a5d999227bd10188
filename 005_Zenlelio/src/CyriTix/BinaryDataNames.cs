namespace CyriTix
{
    /// <summary>
    /// Names of the attachments that an image file holds besides its pixels.
    /// </summary>
    public static class BinaryDataNames
    {
        /// <summary>The small preview image of the file.</summary>
        public const string Thumbnail = "Thumbnail";

        /// <summary>The preview image of the whole image.</summary>
        public const string Preview = "Preview";

        /// <summary>The image of the slide label.</summary>
        public const string Label = "Label";

        /// <summary>The overview image of the whole slide.</summary>
        public const string SlidePreview = "SlidePreview";

        /// <summary>The prescan image of the slide.</summary>
        public const string Prescan = "Prescan";
    }
}
