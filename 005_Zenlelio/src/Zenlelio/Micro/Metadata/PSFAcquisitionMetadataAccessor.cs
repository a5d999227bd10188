using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Structured access to the acquisition settings of an image that its PSF (point spread
    /// function) needs: objective, magnification, z stack and channels.
    /// </summary>
    public class PSFAcquisitionMetadataAccessor
    {
        private readonly ImageMetadataStore metadata;
        private List<PSFAcquisitionMetadataChannelAccessor> channels;

        public PSFAcquisitionMetadataAccessor(ImageMetadataStore metadata)
        {
            this.metadata = metadata;
        }

        /// <summary>
        /// Gets the accessors of the channels, in the order of the image's channels.
        /// </summary>
        public IList<PSFAcquisitionMetadataChannelAccessor> Channels
        {
            get
            {
                if (this.channels == null)
                {
                    var dimensions = this.metadata.Information.Image.Dimensions;
                    this.channels = dimensions.HasChannels
                        ? dimensions.Channels.Select(channel => new PSFAcquisitionMetadataChannelAccessor(channel)).ToList()
                        : new List<PSFAcquisitionMetadataChannelAccessor>();
                }

                return this.channels;
            }
        }

        /// <summary>
        /// Gets the refractive index of the immersion from the objective settings, else the design
        /// immersion of the objective, or NaN.
        /// </summary>
        public double GetImmersionRefractiveIndexAllowBestGuess()
        {
            var image = this.metadata.Information.Image;
            double value = image.HasObjectiveSettings ? image.ObjectiveSettings.GetImmersionRefractiveIndexAllowBestGuess() : double.NaN;
            if (double.IsNaN(value))
            {
                InstrumentObjectiveMetadata objective = this.GetObjective();
                if (objective != null)
                {
                    value = objective.GetDesignImmersionRefractiveIndexAllowBestGuess();
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the numerical aperture of the detection of a light sheet microscope (the first
        /// channel that has one), or NaN.
        /// </summary>
        public double GetSpimNaDetection()
        {
            var dimensions = this.metadata.Information.Image.Dimensions;
            if (dimensions.HasChannels)
            {
                foreach (DimensionChannelMetadata channel in dimensions.Channels)
                {
                    if (channel.HasSpimDetectionSettings && channel.SpimDetectionSettings.HasNADetection)
                    {
                        return channel.SpimDetectionSettings.NADetection;
                    }
                }
            }

            return double.NaN;
        }

        public bool HasNAObjective
        {
            get { return !double.IsNaN(this.NAObjective); }
        }

        public double NAObjective
        {
            get
            {
                InstrumentObjectiveMetadata objective = this.GetObjective();
                return objective != null ? objective.LensNA : double.NaN;
            }
        }

        public bool HasLateralMagnification
        {
            get { return !double.IsNaN(this.LateralMagnification); }
        }

        /// <summary>
        /// Gets the magnification of the objective (calibrated, else nominal), or NaN.
        /// </summary>
        public double LateralMagnification
        {
            get
            {
                InstrumentObjectiveMetadata objective = this.GetObjective();
                if (objective == null)
                {
                    return double.NaN;
                }

                return objective.HasCalibratedMagnification ? objective.CalibratedMagnification : objective.NominalMagnification;
            }
        }

        /// <summary>
        /// Gets the magnification of the tube lenses (optovar) in the light path, or NaN.
        /// </summary>
        public double OptovarMagnification
        {
            get
            {
                var image = this.metadata.Information.Image;
                if (!image.HasTubeLensReferences)
                {
                    return double.NaN;
                }

                double magnification = double.NaN;
                foreach (InformationImageTubeLensMetadata reference in image.TubeLensReferences)
                {
                    InstrumentTubeLensMetadata tubeLens = reference.GetTubeLens(this.metadata.Information.Instrument);
                    if (tubeLens != null && !double.IsNaN(tubeLens.Magnification))
                    {
                        magnification = double.IsNaN(magnification) ? tubeLens.Magnification : magnification * tubeLens.Magnification;
                    }
                }

                return magnification;
            }
        }

        public bool HasPupilGeometry
        {
            get { return this.PupilGeometry.HasValue; }
        }

        /// <summary>
        /// Gets the pupil geometry of the objective, or null.
        /// </summary>
        public PupilGeometry? PupilGeometry
        {
            get
            {
                InstrumentObjectiveMetadata objective = this.GetObjective();
                return objective != null ? objective.PupilGeometryEnum : null;
            }
        }

        public bool HasWorkingDistance
        {
            get { return !double.IsNaN(this.WorkingDistance); }
        }

        public double WorkingDistance
        {
            get
            {
                InstrumentObjectiveMetadata objective = this.GetObjective();
                return objective != null ? objective.WorkingDistance : double.NaN;
            }
        }

        public bool HasZStackOrientation
        {
            get { return this.GetZStackOrientation().HasValue; }
        }

        /// <summary>
        /// Gets the direction of the z stack from its positions: falling positions move the stage
        /// in and the lens out, equal positions don't move the stage, rising ones move the stage
        /// out and the lens in.
        /// </summary>
        public ZStackOrientation ZStackOrientation
        {
            get { return this.GetZStackOrientation() ?? ZStackOrientation.Unknown; }
        }

        private ZStackOrientation? GetZStackOrientation()
        {
            var dimensions = this.metadata.Information.Image.Dimensions;
            if (!dimensions.HasZ || !dimensions.Z.HasValidData)
            {
                return null;
            }

            ListCategory category = dimensions.Z.Positions.Analyze();
            if ((category & ListCategory.Descending) != 0)
            {
                return ZStackOrientation.StageInLensOut;
            }

            if ((category & ListCategory.Constant) != 0)
            {
                return ZStackOrientation.StageNotMoved;
            }

            return ZStackOrientation.StageOutLensIn;
        }

        private InstrumentObjectiveMetadata GetObjective()
        {
            var image = this.metadata.Information.Image;
            return image.HasObjectiveSettings ? image.ObjectiveSettings.GetObjective(this.metadata.Information.Instrument) : null;
        }
    }
}
