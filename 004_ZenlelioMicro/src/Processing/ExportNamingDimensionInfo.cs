/*
 * Maps each image dimension to its naming offset, start and size, which ExportNamingGenerator uses
 * to shift indices and to set zero-padding widths in file names. The channel dimension can also
 * carry channel metadata, so that a single enabled channel can be named by its channel name.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections.Generic;
    using CyriTix;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// Class to hold Dimension Info Data for naming conventions
    /// </summary>
    internal class ExportNamingDimensionInfo
    {
        /// <summary>
        /// Holds the dimension infos
        /// </summary>
        private readonly Dictionary<ImageDimension, DimensionInfo> dimensionInfos;
        public ExportNamingDimensionInfo()
        {
            dimensionInfos = new Dictionary<ImageDimension, DimensionInfo>();
        }

        /// <summary>
        /// The dictionary is exposed directly, so callers can read entries and also change them
        /// after using the Add methods.
        /// </summary>
        public IDictionary<ImageDimension, DimensionInfo> DimensionInfos
        {
            get
            {
                return this.dimensionInfos;
            }
        }

        /// <summary>
        /// Adds the dimensions.
        /// </summary>
        /// <param name="dim">The dim.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="start">The start.</param>
        /// <param name="size">The size.</param>
        public void AddDimension(ImageDimension dim, int offset, int start, int size)
        {
            var dimInfo = new DimensionInfo()
                              {
                                  Offset = offset, 
                                  Start = start, 
                                  Size = size
                              };
            // Dictionary.Add throws ArgumentException when the dimension was already added, so
            // each dimension can be registered only once.
            this.dimensionInfos.Add(dim, dimInfo);
        }

        /// <summary>
        /// Special Method for adding ChannelDimensionInfo
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="start">The start.</param>
        /// <param name="size">The size.</param>
        /// <param name="info">The info.</param>
        public void AddChannelDimension(int offset, int start, int size, DimensionChannelMetadataCollection info)
        {
            var dimInfo = new ChannelDimensionInfo()
            {
                Offset = offset,
                Start = start,
                Size = size,
                ChannelMetadataCollection = info
            };
            // Stored under the Channel key like any other dimension, but as a
            // ChannelDimensionInfo, which the generator needs to look up channel names; a channel
            // added through AddDimension leaves the names unavailable.
            this.dimensionInfos.Add(ImageDimension.C, dimInfo);
        }

        /// <summary>
        /// Offset is added to zero-based indices before they are written, so Offset 1 turns index 0
        /// into 1. Start, Size and Offset together set the digit count; for example Start 0, Size
        /// 100 and Offset 0 give 99, which needs two digits.
        /// </summary>
        public class DimensionInfo
        {
            /// <summary>
            /// Gets or sets the offset.
            /// </summary>
            /// <value>The offset.</value>
            public int Offset { get; set;}

            /// <summary>
            /// Gets or sets the start.
            /// </summary>
            /// <value>The start.</value>
            public int Start { get; set; }

            /// <summary>
            /// Gets or sets the size.
            /// </summary>
            /// <value>The size.</value>
            public int Size { get; set; }
        }

        /// <summary>
        /// For holding and retrieving channel information
        /// </summary>
        public class ChannelDimensionInfo : DimensionInfo
        {
            /// <summary>
            /// Gets or sets the channel names.
            /// </summary>
            /// <value>The channel names.</value>
            public DimensionChannelMetadataCollection ChannelMetadataCollection
            {
                get;
                set;
            }
        }
    }
}
