/*
 * Added (absent from the first commit): what the VivaTome calibrations read from a calibration
 * image (the output of ElnerioCalibration). The center line is the column it split the views at
 * (the SIM metadata's ElnerioCenterValue). The processed image (ElnerioProcessing's output) is
 * the region both views cover: the intersection of the cut rectangles that the calibration
 * writes for each channel; the calibration is valid only when that region is not empty.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System.Windows;

    using CyriTix;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Utilities;

    internal static class VivaTomeCalibrationHelpers
    {
        /// <summary>
        /// The center line the calibration image was made with; -1 when it holds none.
        /// </summary>
        internal static int GetCenterLinePosition(this ImageDocument calibrationImage)
        {
            if (calibrationImage == null || calibrationImage.Metadata == null || !calibrationImage.Metadata.Information.Processing.SIM.HasElnerioCenterValue)
            {
                return -1;
            }

            return calibrationImage.Metadata.Information.Processing.SIM.ElnerioCenterValue.Value;
        }

        /// <summary>
        /// The size of the images that processing with this calibration gives; isValid tells
        /// whether the calibration defines one (a 0 x 0 size when not).
        /// </summary>
        internal static Size GetSizeOfProcessedImage(this ImageDocument calibrationImage, ref bool isValid)
        {
            isValid = false;
            if (calibrationImage == null || calibrationImage.Metadata == null)
            {
                return new Size();
            }

            bool found = false;
            Int32Rect region = Int32Rect.Empty;
            foreach (ImageMetadataNode node in calibrationImage.Metadata.MetadataNodes)
            {
                if (node.Information.Processing.SIM.HasElnerioCutRectangle)
                {
                    Int32Rect cut = node.Information.Processing.SIM.ElnerioCutRectangle;
                    if (cut.Width <= 0 || cut.Height <= 0)
                    {
                        // A channel whose views don't overlap leaves nothing to process.
                        return new Size();
                    }

                    region = found ? region.Intersect(cut) : cut;
                    found = true;
                }
            }

            if (!found || region.Width <= 0 || region.Height <= 0)
            {
                return new Size();
            }

            isValid = true;
            return new Size(region.Width, region.Height);
        }
    }
}
