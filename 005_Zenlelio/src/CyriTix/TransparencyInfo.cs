namespace CyriTix
{
    /// <summary>
    /// Describes transparency aspects of an image.
    /// </summary>
    public class TransparencyInfo
    {
        /// <summary>
        /// Gets/sets the transparent color, red part.
        /// </summary>
        public int Red { get; set; }

        /// <summary>
        /// Gets/sets the transparent color, green part.
        /// </summary>
        public int Green { get; set; }

        /// <summary>
        /// Gets/sets the transparent color, blue part.
        /// </summary>
        public int Blue { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether all pixels below the transparent color (in all color channels) should be transparent.
        /// </summary>
        public bool IsLowerThreshold { get; set; }
    }
}
