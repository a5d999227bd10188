/*
 * Declares plain data carriers that describe what a writer supports: pixel formats and a suggested
 * file extension for image writers, and fixed and free video formats for movie writers.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Interfaces;
    using CyriTix;

    /// <summary>
    /// A struct, so the Capabilities getter hands out a copy; assigning Pixelfmts on that copy
    /// leaves the writer's own value unchanged, although both copies point to the same read-only
    /// collection.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Many existing functions use the name Info. " +
                                                                                                                                       "Additional declaration is needed to differentiate some types here, outside the factory.")]
    public struct ImageWriterCapabilities
    {
        /// <summary>
        /// Gets or sets an instance of a ReadOnlyCollection that contains all supported pixelformats.
        /// </summary>
        public ReadOnlyCollection<PixelFormat> Pixelfmts { get; set; }

        /// <summary>
        /// Gets or sets an instance of a string that contains the suggested file extension, including leading dot (for example ".tif").
        /// </summary>
        public string SuggestedFileExtension { get; set; }
    }

    /// <summary>
    /// Holds both the list of fixed video formats and the limits for free formats.
    /// </summary>
    public class MovieWriterFormatInfo
    {
        /// <summary>
        /// Gets or sets an instance of an called IList that contains all supported image sizes.
        /// </summary>
        /// <value>
        /// The fixed formats.
        /// </value>
        public IList<MovieWriterVideoInfo> FixedFormats { get; set; }

        /// <summary>
        /// Gets or sets the free format limits.
        /// </summary>
        /// <value>
        /// The free format limits.
        /// </value>
        public MovieWriterFreeVideoInfo FreeFormatLimits { get; set; }
    }
}
