/*
 * Grating information of a SIM image: the phase angles, grating period and rotation its metadata
 * report (the H positions and the channel's SIM settings) and its pixel size, optionally with
 * the rotation and the period measured from the image itself.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    public partial class GratingInfo
    {
        /// <summary>
        /// Reads the image's SIM metadata. With determineRotation, a rotation the metadata lacks is
        /// searched on the image (GratingHelper.DetermineGratingRotation); with determinePeriod, the
        /// period is measured on the image's projection profiles (Update's rule: a measurement 3 % or
        /// more off the metadata period gives way to it).
        /// </summary>
        public GratingInfo(IImage image, bool determineRotation, bool determinePeriod)
        {
            this.gratingPeriod = double.NaN;
            this.gratingPeriodMetadata = double.NaN;
            this.gratingRotation = double.NaN;
            this.gratingLinesPerMillimeter = double.NaN;
            this.millimetersPerPixel = double.NaN;

            ImageMetadataStore metadata = image.GetMetadata();
            if (metadata != null)
            {
                PositionDefinition phases = metadata.Information.Image.Dimensions.H.Positions;
                if (phases.HasList && phases.List.NumberOfValues > 0)
                {
                    this.reportedPhases = new double[phases.List.NumberOfValues];
                    for (int i = 0; i < this.reportedPhases.Length; i++)
                    {
                        this.reportedPhases[i] = phases.List.GetValue(i);
                    }
                }

                var channels = metadata.Information.Image.Dimensions.Channels;
                int channel = image.Bounds.ValidC ? image.Bounds.StartC : 0;
                if (channel >= 0 && channel < channels.Count)
                {
                    this.gratingPeriodMetadata = channels[channel].SIMSettings.GratingPeriod;
                    this.gratingRotation = channels[channel].SIMSettings.GratingRotation;
                }

                if (metadata.Scaling != null && metadata.Scaling.Items.Contains("X") && metadata.Scaling["X"] is DistanceUnitItem pixelSize)
                {
                    this.millimetersPerPixel = pixelSize.TotalMillimeters;
                }
            }

            this.gratingPeriod = this.gratingPeriodMetadata;
            if (determineRotation && double.IsNaN(this.gratingRotation))
            {
                this.gratingRotation = GratingHelper.DetermineGratingRotation(image);
            }

            if (determinePeriod)
            {
                this.projectionArray = GratingHelper.GetProjection(image, double.IsNaN(this.gratingRotation) ? 0.0 : this.gratingRotation);
                this.gratingPeriod = GratingHelper.DetermineGratingPeriod(this.projectionArray);
                CheckWithCalibrationGratingPeriod();
            }

            if (!double.IsNaN(this.millimetersPerPixel) && !double.IsNaN(this.gratingPeriod))
            {
                this.gratingLinesPerMillimeter = 1.0 / (this.millimetersPerPixel * this.gratingPeriod);
            }
        }
    }
}
