/*
 * Carries the per-picture inputs that ExportNamingGenerator reads to build one file name: subset
 * bounds, display setting, export mode, naming dimension info, and the XY and channel-name
 * switches.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using CyriTix.View;

    /// <summary>
    /// Struct to hold per picture information relevant for naming
    /// </summary>
    internal struct ExportNamingPictureInfo
    {
        public ImageProcessingInfo ImgProcessingInfo;

        public SubsetBounds Bounds { get; set; } 

        public DisplaySetting DispSetting;

        public ExportNamingDimensionInfo NamingDimensionInfo { get; set; }

        public bool UseXYForNaming { get; set; }

        public bool UseChannelNames { get; set; }
    }
}
