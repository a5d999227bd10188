/*
 * Computes a theoretical PSF or OTF as an output image from optical settings held in one shared
 * TheoreticalPSF instance, which nearly every public property reads from or writes to.
 * Channel-specific values (wavelengths, pinhole size, light-sheet NA) sit in its ChannelParameters
 * list; the per-channel properties clamp the index when reading and, for a negative index, write
 * to every channel. A run goes PreExecuteOverride, then ExecuteImageAccessor2dArray for each
 * output channel, then Execute2d, which builds a PSFGenerator2d primitive on a cloned parameter
 * set, and finally PostExecuteOverride. Scales changed for multiview data in PreExecuteOverride
 * are put back in PostExecuteOverride. Light-sheet instruments run two computation passes, and
 * three helper functions crop, convert and multiply the results into the output.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Computes a PSF or OTF using the information provided by a function input image or via open function parameters 
    /// provided when not connected to an image (e.g. in the UI).
    /// </summary>
    /// <remarks>
    /// The computation optimally uses the meta data provided with an image (image provider, tube lens magnification, objective lens, 
    /// pinhole/slit diameter etc.). In case no input image is connected the different meta data parameters must be set manually via 
    /// function properties or via the function dialog (e.g. in the mStudio running functions dialog when no image is connected). Required 
    /// meta data values are depending on the actual PSF/OTF type.
    /// </remarks>
    [Function("PSFGenerator", "Computation of a point spread function (PSF)")]
    public partial class PSFGenerator : ImageProcessingFunction
    {
        /// <summary>
        /// Single source of the optical parameters: most public properties forward straight to it,
        /// and GetPrimitive hands it (or a clone of it) to the primitive, so replacing it changes
        /// every property at once.
        /// </summary>
        private TheoreticalPSF theoreticalPsf;
        /// <summary>
        /// Runs delegated and sub-functions and merges their progress into GetProgressInfo; while
        /// it is null, only the base progress is reported.
        /// </summary>
        private FunctionComposer composer;
        /// <summary>
        /// Set from the output bounds at the start of each channel's execution and passed on by
        /// GetPrimitive as the primitive's CurrentImageChannel.
        /// </summary>
        private int currentChannel;
        /// <summary>
        /// Axial and transverse scales saved in PreExecuteOverride and restored in
        /// PostExecuteOverride, because multiview runs overwrite both scales for the length of the
        /// run.
        /// </summary>
        private double tmpAs;
        private double tmpTs;
        /// <summary>
        /// Share of the overall progress bar given to composer work; ExecuteImageAccessor2dArray
        /// divides it by TotalLoopCount, and the light-sheet path divides it by 5 for its sub-steps
        /// and multiplies it back afterwards.
        /// </summary>
        private double progWeight;
        /// <summary>
        /// Passed unchanged to every primitive as its OversamplingLimit.
        /// </summary>
        private int oversamplingLimit = 128;
        #region ctor

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public PSFGenerator()
        {
            // Turns off delayed invocation, so property changes on this generator are not queued
            // for a later run.
            AllowDelayedInvokation = false;

            // initialize metadata values which are dependent on other generator parameters
            theoreticalPsf = new TheoreticalPSF(null);

            // Add custom functions properties to metadata dictionary
            // initial custom metadata
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IlluminationWavelength", new RangeMetadata(10, 1000, 0.5)));
            // Each RangeMetadata registered here bounds the UI input for the property of the same
            // name; the metadata key must match the property name exactly, because it is later
            // looked up by that string (for example this.Metadata["PinholeSize"]).
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("DetectionWavelength", new RangeMetadata(10, 1000, 0.5)));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("PinholeSize", new RangeMetadata(0.01, 20, 0.5)));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("NALightSheet", new RangeMetadata(0.01, 0.8, 0.01, 0.1)));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Info"));
            // Every selectable result type carries the Polar flag; the last argument of the
            // following Type metadata, Psf | Polar, is the default that the constructor later
            // reads back through GetDefaultValue.
            MetadataListItemCollection list = new MetadataListItemCollection(PsfTypes.Psf | PsfTypes.Polar, "@PSFType_Psf, Polar|Polar PSF", PsfTypes.Otf | PsfTypes.Polar, "@PSFType_Otf, Polar|Polar OTF", PsfTypes.SliceOtf | PsfTypes.Polar, "@PSFType_SliceOtf, Polar|Polar slice OTF");
            this.Metadata.Add(new FunctionPropertyMetadata("Type", list, PsfTypes.Psf | PsfTypes.Polar));
            list = new MetadataListItemCollection(PupilGeometry.Circular, "@PupilGeometry_Circular|Circular", PupilGeometry.PhaseRing1, "@PupilGeometry_PhaseRing1|PhaseRing 1", PupilGeometry.PhaseRing2, "@PupilGeometry_PhaseRing2|PhaseRing 2", PupilGeometry.PhaseRing3, "@PupilGeometry_PhaseRing3|PhaseRing 3");
            this.Metadata.Add(new FunctionPropertyMetadata("PupilGeometry", list));

            // Offers scalar or vectorial diffraction theory; the chosen value is stored on
            // theoreticalPsf through the Theory property.
            list = new MetadataListItemCollection(Zenlelio.Micro.Processing.Numerics.DiffractionTheory.Scalar, "@PSFSource_ScalarTheory|Scalar", Zenlelio.Micro.Processing.Numerics.DiffractionTheory.Vectorial, "@PSFSource_VectorialTheory|Vectorial");
            this.Metadata.Add(new FunctionPropertyMetadata("Theory", list));

            this.Metadata.Add(new FunctionPropertyMetadata("NAObjective", new RangeMetadata(0.05, 1.8, 0.01, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("TransverseScale", new RangeMetadata(0.01, 10, 0.01, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("AxialScale", new RangeMetadata(0.01, 10, 0.01, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("ImmersionRefractiveIndex", new RangeMetadata(1, 1.8, 0.001, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("CoverSlipRefractiveIndex", new RangeMetadata(1, 1.8, 0.001, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("EmbeddingRefractiveIndex", new RangeMetadata(1, 1.8, 0.001, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("DesignImmersionRefractiveIndex", new RangeMetadata(1, 1.8, 0.001, 0.1)));
            this.Metadata.Add(new FunctionPropertyMetadata("DesignCoverSlipRefractiveIndex", new RangeMetadata(1, 1.8, 0.001, 0.1)));

            this.Metadata.Add(new FunctionPropertyMetadata("CoverSlipThickness", new RangeMetadata(50, 250, 0.5)));
            this.Metadata.Add(new FunctionPropertyMetadata("DesignCoverSlipThickness", new RangeMetadata(50, 250, 0.5)));
            this.Metadata.Add(new FunctionPropertyMetadata("EmbeddingThickness", new RangeMetadata(0, 1000, 0.5)));
            this.Metadata.Add(new FunctionPropertyMetadata("DesignWorkingDistance", new RangeMetadata(0, 1000, 0.5)));
            // The extra 0.01 argument is the default for ExtendThreshold; the constructor assigns
            // it to the property a few lines below.
            this.Metadata.Add(new FunctionPropertyMetadata("ExtendThreshold", new RangeMetadata(0.001, 1.0, 0.001), 0.01));
            this.Metadata.Add(new FunctionPropertyMetadata("GratingFrequency", new RangeMetadata(0.1, 5000.0, 0.01)));
            this.Metadata.Add(new FunctionPropertyMetadata("TransversePlane"));
            this.Metadata.Add(new FunctionPropertyMetadata("ForceToNonAberrated"));
            this.Metadata.Add(new FunctionPropertyMetadata("FuseMultiviewPSF"));
            this.Metadata.Add(new FunctionPropertyMetadata("Dimension"));
            this.Metadata.Add(new FunctionPropertyMetadata("Orientation"));
            // A full frame and a full volume per call, with no ROI support, because the PSF is
            // generated as a whole image and not from input pixels.
            TileMode = Image2dTileMode.FullFrame;
            BlockMode = Image3dTileMode.FullVolume;
            CanRoiProcessing = false;
            // Type and ExtendThreshold are auto-properties, so their metadata defaults have to be
            // copied in here; otherwise they would keep the CLR defaults of zero.
            this.Type = this.Metadata["Type"].GetDefaultValue<PsfTypes>();
            ExtendThreshold = this.Metadata["ExtendThreshold"].GetDefaultValue<double>();
            FuseMultiviewPSF = true;
            theoreticalPsf.CreateDebugDummyPSF();
            // These three parameters are hidden at first; which of them a given setup needs
            // depends on the PSF type, as the class remarks say.
            this.Metadata["PinholeSize"].Visibility = Visibility.Collapsed;
            this.Metadata["NALightSheet"].Visibility = Visibility.Collapsed;
            this.Metadata["GratingFrequency"].Visibility = Visibility.Collapsed;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the input image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            // Slot 0 of InputImages; the image is only a source of metadata, since
            // GetInputSubsetImageAccessors returns null.
            get { return InputImages.GetItemSafe(0); }
            set
            {
                // OnInputChanged runs only when SetItemSafe reports a change, so assigning the
                // same image again does not rebuild anything.
                if (InputImages.SetItemSafe(0, value))
                {
                    OnInputChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the output image.
        /// </summary>
        /// <remarks>The image dimensions and pixel type are defined by the generator.</remarks>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return OutputImages.GetItemSafe(0); }
            set
            {
                OutputImages.SetItemSafe(0, value);
            }
        }

        /// <summary>
        /// Gets or sets the illumination wavelength in nanometers.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.MultiChannelParameter)]
        public double IlluminationWavelength
        {
            get 
            {
                // Clamps the channel index into [0, Count-1]: with 3 channels, index -1 reads
                // channel 0 and index 5 reads channel 2; with no channels the result is -1, which
                // the next check turns into NaN.
                int channelIndex = Math.Min(theoreticalPsf.ChannelParameters.Count - 1, Math.Max(0, MultiChannelParameterIndex));
                if (channelIndex < 0)
                {
                    return double.NaN;
                }
                return theoreticalPsf.ChannelParameters[channelIndex].IlluminationWavelength; 
            }
            set
            {
                // A negative index stands for "all channels", so the value is written to every
                // channel; a non-negative index is used without clamping, unlike the getter.
                if (MultiChannelParameterIndex < 0)
                {
                    foreach (PSFChannelParameter parameters in theoreticalPsf.ChannelParameters)
                    {
                        parameters.IlluminationWavelength = value;
                    }
                }
                else
                {
                    // Writes only the selected channel; the other channels keep their own
                    // wavelength.
                    theoreticalPsf.ChannelParameters[MultiChannelParameterIndex].IlluminationWavelength = value;
                }                
            }
        }

        /// <summary>
        /// Gets or sets the detection wavelength in nanometers.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.MultiChannelParameter)]
        public double DetectionWavelength
        {
            get 
            {
                // Same clamping as IlluminationWavelength: an empty channel list yields NaN
                // instead of an index exception.
                int channelIndex = Math.Min(theoreticalPsf.ChannelParameters.Count - 1, Math.Max(0, MultiChannelParameterIndex));
                if (channelIndex < 0)
                {
                    return double.NaN;
                }
                return theoreticalPsf.ChannelParameters[channelIndex].DetectionWavelength;
            }
            set
            {
                // A negative index broadcasts the detection wavelength to all channels.
                if (MultiChannelParameterIndex < 0)
                {
                    foreach (PSFChannelParameter parameters in theoreticalPsf.ChannelParameters)
                    {
                        parameters.DetectionWavelength = value;
                    }
                }
                else
                {
                    theoreticalPsf.ChannelParameters[MultiChannelParameterIndex].DetectionWavelength = value;
                }  
            }
        }

        /// <summary>
        /// Gets or sets the pinhole or slit size in times Airy disk diameter.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.MultiChannelParameter)]
        public double PinholeSize
        {
            get 
            {
                // Clamped read of the pinhole size; NaN when there are no channels.
                int channelIndex = Math.Min(theoreticalPsf.ChannelParameters.Count - 1, Math.Max(0, MultiChannelParameterIndex));
                if (channelIndex < 0)
                {
                    return double.NaN;
                }
                return theoreticalPsf.ChannelParameters[channelIndex].PinholeSize;
            }
            set
            {
                // A negative index applies the pinhole size to every channel.
                if (MultiChannelParameterIndex < 0)
                {
                    foreach (PSFChannelParameter parameters in theoreticalPsf.ChannelParameters)
                    {
                        parameters.PinholeSize = value;
                    }
                }
                else
                {
                    theoreticalPsf.ChannelParameters[MultiChannelParameterIndex].PinholeSize = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Light Sheet NA
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.MultiChannelParameter)]
        public double NALightSheet
        {
            get
            {
                // Clamped read of the light-sheet NA; NaN when there are no channels.
                int channelIndex = Math.Min(theoreticalPsf.ChannelParameters.Count - 1, Math.Max(0, MultiChannelParameterIndex));
                if (channelIndex < 0)
                {
                    return double.NaN;
                }
                return theoreticalPsf.ChannelParameters[channelIndex].NALightSheet;
            }
            set
            {
                // A negative index applies the light-sheet NA to every channel.
                if (MultiChannelParameterIndex < 0)
                {
                    foreach (PSFChannelParameter parameters in theoreticalPsf.ChannelParameters)
                    {
                        parameters.NALightSheet = value;
                    }
                }
                else
                {
                    theoreticalPsf.ChannelParameters[MultiChannelParameterIndex].NALightSheet = value;
                }
            }
        }

        /// <summary>
        /// Gets a string with additional information.
        /// </summary>
        /// <remarks>
        /// Used to display information like automatically computed PSF size.
        /// </remarks>
        [FunctionProperty(FunctionPropertyCategories.MultiChannelParameter)]
        public string Info
        {
            get
            {
                // Clamped read as for the wavelengths, but an empty channel list gives an empty
                // string instead of NaN.
                int channelIndex = Math.Min(theoreticalPsf.ChannelParameters.Count - 1, Math.Max(0, MultiChannelParameterIndex));
                if (channelIndex < 0)
                {
                    return string.Empty;
                }
                // Formats the selected channel's Info object through ToString; there is no setter,
                // so this text can only come from the channel parameters.
                return theoreticalPsf.ChannelParameters[channelIndex].Info.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the PSF result type (complex PSF or amplitude OTF)
        /// </summary>
        [FunctionProperty]
        public PsfTypes Type { get; set; }

        /// <summary>
        /// Gets or sets the psf pupil geometry.
        /// </summary>
        [FunctionProperty]
        public PupilGeometry PupilGeometry
        {
            // From here on, each non-channel property is a plain pass-through to theoreticalPsf,
            // with no validation or change notification in this class.
            get { return theoreticalPsf.PupilGeometry; }
            set { theoreticalPsf.PupilGeometry = value; }
        }

        /// <summary>
        /// Gets or sets the internal PSF calculation source (scalar or vectorial)
        /// </summary>
        [FunctionProperty]
        public Zenlelio.Micro.Processing.Numerics.DiffractionTheory Theory
        {
            get { return theoreticalPsf.Theory; }
            set { theoreticalPsf.Theory = value; }
        }

        /// <summary>
        /// Gets the z-stack orientation.
        /// </summary>
        [FunctionProperty()]
        public ZStackOrientation Orientation
        {
            // Read-only here; Synchronize is the only place in this class that changes it, through
            // ForceOrientation.
            get { return this.theoreticalPsf.Orientation; }
        }

        /// <summary>
        /// Gets or sets the NA of the utilized objective.
        /// </summary>
        [FunctionProperty]
        public double NAObjective
        {
            get { return theoreticalPsf.NAObjective; }
            set { theoreticalPsf.NAObjective = value; }
        }

        /// <summary>
        /// Gets or sets the Refractivity Index of the immersion used during image acquisition.
        /// </summary>
        [FunctionProperty]
        public double ImmersionRefractiveIndex
        {
            get { return theoreticalPsf.ImmersionRefractiveIndex; }
            set { theoreticalPsf.ImmersionRefractiveIndex = value; }
        }

        /// <summary>
        /// Gets or sets the Refractivity Index of the immersion used for objective lens design.
        /// </summary>
        [FunctionProperty]
        public double DesignImmersionRefractiveIndex
        {
            get { return theoreticalPsf.DesignImmersionRefractiveIndex; }
            set { theoreticalPsf.DesignImmersionRefractiveIndex = value; }
        }
        
        /// <summary>
        /// Gets or sets the Refractivity Index of the coverslip used during image acquisition. 
        /// </summary>
        /// <remarks>
        /// There is no wrong value, as long as it is properly described here.
        /// </remarks>
        [FunctionProperty]
        public double CoverSlipRefractiveIndex
        {
            get { return theoreticalPsf.CoverSlipRefractiveIndex; }
            set { theoreticalPsf.CoverSlipRefractiveIndex = value; }
        }

        /// <summary>
        /// Gets or sets the Refractivity Index of the coverslip for which the objective lens was designed.
        /// </summary>
        /// <remarks>
        /// There is no wrong value, as long as it is properly described here.
        /// </remarks>
        [FunctionProperty]
        public double DesignCoverSlipRefractiveIndex
        {
            get { return theoreticalPsf.DesignCoverSlipRefractiveIndex; }
            set { theoreticalPsf.DesignCoverSlipRefractiveIndex = value; }
        }

        /// <summary>
        /// Gets or sets the thickness of the coverslip used during image acquisition.
        /// </summary>
        [FunctionProperty]
        public double CoverSlipThickness
        {
            get { return theoreticalPsf.CoverSlipThickness; }
            set { theoreticalPsf.CoverSlipThickness = value; }
        }

        /// <summary>
        /// Gets or sets the thickness of the coverslip, for which the objective lens was designed.
        /// </summary>
        [FunctionProperty]
        public double DesignCoverSlipThickness
        {
            get { return theoreticalPsf.DesignCoverSlipThickness; }
            set { theoreticalPsf.DesignCoverSlipThickness = value; }
        }

        /// <summary>
        /// Gets or sets the Refractivity Index of the embedding material.
        /// </summary>
        [FunctionProperty]
        public double EmbeddingRefractiveIndex
        {
            get { return theoreticalPsf.EmbeddingRefractiveIndex; }
            set { theoreticalPsf.EmbeddingRefractiveIndex = value; }
        }

        /// <summary>
        /// Gets or sets the thickness, in microns, of the embedding material in which the cells are observed.
        /// </summary>
        [FunctionProperty]
        public double EmbeddingThickness
        {
            get { return theoreticalPsf.EmbeddingThickness; }
            set { theoreticalPsf.EmbeddingThickness = value; }
        }

        /// <summary>
        /// Gets or sets the working distance for which the objective was designed.
        /// </summary>
        [FunctionProperty]
        public double DesignWorkingDistance
        {
            get { return theoreticalPsf.DesignWorkingDistance; }
            set { theoreticalPsf.DesignWorkingDistance = value; }
        }

        /// <summary>
        /// Gets or sets the transverse pixel/voxel size.
        /// </summary>
        [FunctionProperty]
        public double TransverseScale
        {
            get { return theoreticalPsf.TransverseScale; }
            set { theoreticalPsf.TransverseScale = value; }
        }

        /// <summary>
        /// Gets or sets the axial (z) interdistance of observation planes.
        /// </summary>
        [FunctionProperty]
        public double AxialScale
        {
            get { return theoreticalPsf.AxialScale; }
            set { theoreticalPsf.AxialScale = value; }
        }

        /// <summary>
        /// Gets or sets the spatial period/frequency of the grating structured illumination in µm or µm^-1.
        /// </summary>
        [FunctionProperty]
        public double GratingFrequency
        {
            get { return theoreticalPsf.GratingFrequency; }
            set { theoreticalPsf.GratingFrequency = value; }
        }

        /// <summary>
        /// Forces a non-aberrated PSF to be created (e.g. high Refractivity Index mismatch).
        /// </summary>
        [FunctionProperty]
        public bool ForceToNonAberrated
        {
            get { return theoreticalPsf.ForceToNonAberrated; }
            set { theoreticalPsf.ForceToNonAberrated = value; }
        }

        /// <summary>
        /// Gets or sets whether a 2d representation of the transverse plane is computed instead of whole 3d space.
        /// </summary>
        [FunctionProperty]
        public bool TransversePlane { get; set; }

        /// <summary>
        /// Gets or sets the extend threshold. Used for crop support.
        /// </summary>
        [FunctionProperty]
        public double ExtendThreshold { get; set; }

        /// <summary>
        /// Gets the dimension.
        /// </summary>
        [FunctionProperty]
        public PsfDimension Dimension
        {
            // Read-only here; a two-dimensional value also forces TransversePlane on in
            // GetPrimitive.
            get { return theoreticalPsf.Dimension; }
        }
        #endregion

        // fuse multiview PSFs together
        [FunctionProperty]
        public bool FuseMultiviewPSF { get; set; }

        #region internal public properties
        /// <summary>
        /// Gets or sets the channel/wavelength specific parameters.
        /// </summary>
        public PSFChannelParameterCollection ChannelParameters
        {
            get { return theoreticalPsf.ChannelParameters; }
            set 
            {
                // Assigns only when a different collection instance is supplied, so setting the
                // current collection again does not run the TheoreticalPSF setter a second time.
                if (!object.ReferenceEquals(theoreticalPsf.ChannelParameters, value))
                {
                    theoreticalPsf.ChannelParameters = value;
                }
            }
        }

        /// <summary>
        /// Gets the optovar magnification.
        /// </summary>
        /// <value>The optovar magnification in the excitation beam path.</value>
        public double OptovarMagnification
        {
            get { return theoreticalPsf.OptovarMagnification; }
        }

        /// <summary>
        /// Gets the objective lens magnification.
        /// </summary>
        /// <value>The objective lens magnification.</value>
        public double ObjectiveMagnification
        {
            get { return theoreticalPsf.ObjectiveMagnification; }
        }

        /// <summary>
        /// Gets or sets the grating period.
        /// </summary>
        /// <value>The grating period.</value>
        public double GratingPeriod
        {
            get { return theoreticalPsf.GratingPeriod; }
            set { theoreticalPsf.GratingPeriod = value; }
        }

        /// <summary>
        /// Gets or sets the processing bounds.
        /// </summary>
        /// <value>The bounds.</value>
        public SubsetBounds Bounds { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public PSFParameter PsfParameter 
        {
            get { return theoreticalPsf; }
            // The explicit cast means a PSFParameter that is not a TheoreticalPSF throws
            // InvalidCastException; null passes through.
            protected set { theoreticalPsf = (TheoreticalPSF) value; }
        }

        /// <summary>
        /// Gets a value indicating whether the generator has all required input meta data set.
        /// </summary>
        /// <value><c>true</c> if the input meta data valid; otherwise, <c>false</c>.</value>
        public bool ValidInputMetadata { get; protected set; }

        #endregion

        #region properties

        /// <summary>
        /// Gets a value indicating whether the generator uses technical PSFs instead of theoretical values.
        /// </summary>
        /// <value><c>true</c> if [technical PSF]; otherwise, <c>false</c>.</value>
        public bool HasExternalPsf
        {
            get
            {
                // Returns true at the first channel that has an external PSF channel; an empty
                // channel list gives false.
                foreach (PSFChannelParameter channel in theoreticalPsf.ChannelParameters)
                {
                    if (channel.ExternalPsfChannel != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the generator requests using a reference image to define
        /// certain parameters.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [request image reference information]; otherwise, <c>false</c>.
        /// </value>
        protected bool HasReferenceImage { get; set; }


        #endregion

        #region methods

        /// <summary>
        /// Invoked whenever the property Input changes value.
        /// </summary>
        protected virtual void OnInputChanged()
        {
            OnPropertyChanged("Input");
        }

        /// <summary>
        /// Updates the multi channel parameters.
        /// </summary>
        /// <param name="images">The images to check the channel dimension for.</param>
        /// <remarks>The channel parameter list is rebuild according to the channel information and function input parameters on exit.</remarks>
        public void UpdateMultiChannelParameters(ObservableCollection<IImage> images)
        {
            // Dirty handling is switched off while channels are rebuilt and values republished, so
            // these internal updates are not treated as user edits; the previous setting is
            // restored afterwards.
            bool checkDirty = UseDirtyHandling;
            UseDirtyHandling = false;
            // The rebuild has to come before GetParameterValues, which republishes the values of
            // the channel list that now exists.
            InitializeMultiChannelParameters(images);
            GetParameterValues();
            UseDirtyHandling = checkDirty;
        }

        /// <summary>
        /// Creates a copy of the choosen channel.
        /// </summary>
        /// <param name="channelIndex">Index.</param>
        public virtual object CloneChannel(int channelIndex)
        {
            // Returns null when the index is not in the collection; otherwise returns a new
            // generator holding only that channel.
            if (theoreticalPsf.ChannelParameters.Contains(channelIndex))
            {
                PSFGenerator generator = new PSFGenerator();
                // The new generator first gets a full clone of the shared parameters, so that the
                // channel below can be bound to that clone as its owner.
                generator.theoreticalPsf = theoreticalPsf.Clone();

                // The channel is cloned against the new generator's TheoreticalPSF, then becomes
                // that generator's only channel.
                PSFChannelParameter par = theoreticalPsf.ChannelParameters[channelIndex].Clone(generator.theoreticalPsf);
                generator.theoreticalPsf.ChannelParameters.Clear();
                generator.theoreticalPsf.ChannelParameters.Add(par);
                // Indices are reset because the single remaining channel may have had a non-zero
                // index in the source.
                generator.theoreticalPsf.ResetIndizes();
                return generator;
            }
            return null;
        }

        /// <summary>
        /// Synchronize the wavelengths this psf is based on with another PSFGenerator.
        /// </summary>
        /// <param name="other">Other psf generator to synchronize with.</param>
        public void Synchronize(PSFGenerator other)
        {
            // Copies the shared optical, sampling and result-type settings from other; values in
            // ChannelParameters are not copied, so each generator keeps its own per-channel
            // values.
            theoreticalPsf.AxialScale = other.AxialScale;
            theoreticalPsf.DesignCoverSlipRefractiveIndex = other.DesignCoverSlipRefractiveIndex;
            theoreticalPsf.DesignCoverSlipThickness = other.DesignCoverSlipThickness;
            theoreticalPsf.DesignImmersionRefractiveIndex = other.DesignImmersionRefractiveIndex;
            // This is overwritten a few lines below with other.ForceToNonAberrated, so the final
            // value always comes from other.
            theoreticalPsf.ForceToNonAberrated = false;
            theoreticalPsf.CoverSlipRefractiveIndex = other.CoverSlipRefractiveIndex;
            theoreticalPsf.CoverSlipThickness = other.CoverSlipThickness;
            theoreticalPsf.DesignWorkingDistance = other.DesignWorkingDistance;
            theoreticalPsf.EmbeddingRefractiveIndex = other.EmbeddingRefractiveIndex;
            theoreticalPsf.EmbeddingThickness = other.EmbeddingThickness;
            theoreticalPsf.ForceToNonAberrated = other.ForceToNonAberrated;
            ExtendThreshold = other.ExtendThreshold;
            theoreticalPsf.GratingPeriod = other.GratingPeriod;
            theoreticalPsf.ImmersionRefractiveIndex = other.ImmersionRefractiveIndex;
            theoreticalPsf.NAObjective = other.NAObjective;
            theoreticalPsf.PupilGeometry = other.PupilGeometry;
            theoreticalPsf.Theory = other.Theory;
            TransversePlane = other.TransversePlane;
            theoreticalPsf.TransverseScale = other.TransverseScale;
            Type = other.Type;
            // Dimension and orientation are read from other's TheoreticalPSF directly; the public
            // Dimension and Orientation properties have no setters.
            theoreticalPsf.Dimension = other.theoreticalPsf.Dimension;
            theoreticalPsf.ForceOrientation(other.theoreticalPsf.Orientation);
        }

        /// <summary>
        /// Gets the RI scaling corrective factor
        /// </summary>
        /// <returns></returns>
        public double GetRIScalingCorrection()
        {
            double nostag = PsfParameter.ImmersionRefractiveIndex;
            double nsample = PsfParameter.EmbeddingRefractiveIndex;
            // With aberrations forced off, or with either index unknown (NaN), no correction is
            // applied and the factor is 1.0.
            if (ForceToNonAberrated || double.IsNaN(nostag) || double.IsNaN(nsample))
            { return 1.0; }
            // Ratio of embedding to immersion index; for example 1.33 / 1.518 gives about 0.876.
            double zoomscal = nsample / nostag; // correct ni/ns mismatch
            return zoomscal;
        }

        /// <summary>
        /// All function main parameters are implemented via ChannelParameters. Override this method and return always true
        /// to enable meta information dialog in MultiChannelparameter mode.
        /// </summary>
        /// <returns></returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            // Always true, because every main parameter lives in ChannelParameters and the meta
            // information dialog needs this in multi-channel mode.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the specified image pixel type is supported.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        ///   <c>true</c> if [is pixel type supported] [the specified pixel type]; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Supported pixel types are decided by a new, unconfigured PSFGenerator2d primitive,
            // so they always match what Execute2d can produce.
            return new Zenlelio.Micro.Processing.Primitives.PSFGenerator2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Gets the progress information.
        /// </summary>
        /// <returns>The progress information.</returns>
        /// <remarks>In case the function is a composer the progress information is a composition of all child function bars.</remarks>
        public override ProgressInfo GetProgressInfo()
        {
            // Reads the field once into a local, so the null check and the call below see the same
            // instance even if the field changes meanwhile.
            FunctionComposer composer = this.composer;

            ProgressInfo progressInfo = base.GetProgressInfo();

            if (composer != null)
            { 
                // The composer merges its child functions' progress into the base progress.
                return composer.GetProgressInfo(progressInfo);
            }

            return progressInfo;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Gets the number of channels to iterate.
        /// </summary>
        /// <param name="image">The input image.</param>
        /// <returns>The maximum of the current and the output image channe count.</returns>
        protected override int GetMultiChannelCount(IImage image)
        {
            int channelCount = base.GetMultiChannelCount(image);
            int outputChannelCount = base.GetMultiChannelCount(this.Output);

            // The number of parameter channels also counts, so every configured channel is
            // processed even without an input image.
            int paramcnt = this.PsfParameter.ChannelParameters.Count;

            // Largest of the three counts: for example, input 2, output 1 and parameters 3 gives 3
            // channel iterations.
            return Math.Max(paramcnt, Math.Max(channelCount, outputChannelCount));
        }

        /// <summary>
        /// Prepares the execution.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Saves the scales before any change, so PostExecuteOverride can restore the values
            // the user set.
            this.tmpAs = this.AxialScale;
            this.tmpTs = this.TransverseScale;

            // For multiview channels both scales become the smaller of the two: axial 0.5 and
            // transverse 0.1 give 0.1 for both. AxialScale is reduced first, then copied into
            // TransverseScale.
            if (this.PsfParameter.HasMultiviewChannels)
            {
                this.AxialScale = Math.Min(this.AxialScale, this.TransverseScale);
                this.TransverseScale = this.AxialScale;
            }
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Gets the input image subset accessors.
        /// </summary>
        /// <param name="splitMode">The split mode.</param>
        /// <returns>Always null.</returns>
        /// <remarks>The input of the psf generator is irrelevant for computation. No tile or block based access required.</remarks>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return null;
        }

        /// <summary>
        /// Finishes the execution.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // Restores the scales overwritten in PreExecuteOverride; the Output casts below throw
            // InvalidCastException if Output is not an ImageDocument.
            this.AxialScale = this.tmpAs;
            this.TransverseScale = this.tmpTs;

            ((ImageDocument)this.Output).DocumentSubType = "PSF";
            // The PSF subtype is set before base post-processing, and the data-changed event is
            // raised only after it, so listeners see the finished document.
            base.PostExecuteOverride();
            ((ImageDocument)this.Output).RaiseDataChanged();
        }

        /// <summary>
        /// Gets the current parameter values.
        /// </summary>
        /// <returns>The output parameter values.</returns>
        protected override string[] GetParameterValues()
        {
            // With a reference image the values come from that image; only without one are the
            // channel values published, keyed by each channel's own index.
            if (!this.HasReferenceImage)
            {
                foreach (PSFChannelParameter channelParameter in this.PsfParameter.ChannelParameters)
                {
                    SetChannelParameterValue("IlluminationWavelength", channelParameter.IlluminationWavelength, channelParameter.ChannelIndex);
                    SetChannelParameterValue("DetectionWavelength", channelParameter.DetectionWavelength, channelParameter.ChannelIndex);
                    SetChannelParameterValue("PinholeSize", channelParameter.PinholeSize, channelParameter.ChannelIndex);
                    SetChannelParameterValue("NALightSheet", channelParameter.NALightSheet, channelParameter.ChannelIndex);
                }
            }

            // Base builds the returned strings from the values published above.
            return base.GetParameterValues();
        }


        /// <summary>
        /// Executes the PSF computation using the provided image accessor subsets.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Channel index taken from the output bounds; GetPrimitive hands it on as the
            // primitive's CurrentImageChannel.
            this.currentChannel = outputImageAccessorArray[0].Bounds.StartC;
            this.ProgressMessage = string.Format("PSF channel {0}...", this.currentChannel);
            //Enable single 'TILE' to cover output for processing as the speed is sufficient and memory efficiency drops from factor 3 to 2.
            this.UseTiling = false;

            //Enforce tiling for granular progress bar updates for large volumes...
            this.TileMode = Image2dTileMode.AutoTiling;

            // The base 2D execution runs through the composer with no input accessors, and its
            // progress weight is spread over the channel loop, e.g. a weight of 1 over 4 loops
            // gives 0.25 per call.
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, null, outputImageAccessorArray, this.progWeight / this.TotalLoopCount);
        }

        /// <summary>
        /// Executes the specified 2D input and output images.
        /// </summary>
        /// <param name="inputs2d">The inputs2d.</param>
        /// <param name="outputs2d">The outputs2d.</param>
        /// <param name="tileContext">The tile context.</param>
        /// <remarks>Will use the primitive PSFGenerator2d to compute 2d PSF/OTF slices or 3d without need of tiling.</remarks>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // The primitive works on a cloned parameter set, so anything it changes during
            // generation does not reach the shared theoreticalPsf.
            Micro.Processing.Primitives.PSFGenerator2d generator = GetPrimitive(true);
            generator.TileContext = tileContext;
            generator.Output = outputs2d[0];
            // ExecuteSite is shared only for the duration of Execute and is cleared afterwards, so
            // the short-lived primitive does not keep a reference to this function's site.
            generator.ExecuteSite = this.ExecuteSite;
            generator.Execute();
            generator.ExecuteSite = null;
        }

        
        #endregion

        #region private methods

        /// <summary>
        /// Generates the PSF; light sheet instruments are computed in two passes which are combined.
        /// </summary>
        private void InternalGeneratePsf()
        {
            // Light-sheet setups run two passes with SpimPass 1 and 2; every other instrument
            // takes the single ExecuteCore at the end of the method.
            if (theoreticalPsf.Instrument == Instrument.LightSheet)
            {
                // The weight is divided by 5 so that each of the three sub-functions below reports
                // a fifth of the usual share; it is multiplied back before returning.
                progWeight /= 5.0;
                PsfTypes originalType = Type;
                // Both passes compute a polar PSF whatever type was chosen; the original type is
                // restored once the passes are combined.
                Type = PsfTypes.Psf | PsfTypes.Polar;

                theoreticalPsf.SpimPass = 1;
                base.ExecuteCore();
                // The first pass's Output is handed to MeridionalSection, which writes into a new
                // ImageDocument, so the second pass may reuse Output.
                MeridionalSection section = new MeridionalSection
                {
                    Input = Output,
                    Output = new ImageDocument(),
                    Dimension3rd = ThirdProcessingDimension.None
                };
                composer.ExecuteSubFunction(section, progWeight);

                // The second pass writes into the same Output, which replaces the first-pass data;
                // that data survives only in the section's result.
                theoreticalPsf.SpimPass = 2;
                base.ExecuteCore();
                // The second pass result is converted to a PSF in a separate document before the
                // two are combined.
                PSFConverter converter = new PSFConverter
                {
                    Input = Output,
                    Output = new ImageDocument(),
                    DestinationType = PsfTypes.Psf
                };
                composer.ExecuteSubFunction(converter, progWeight);

                // The converted second pass and the first-pass section are multiplied, and the
                // product is written into Output as the final result.
                OrthogonalMultiplication multiplication = new OrthogonalMultiplication
                {
                    Input = converter.Output,
                    Input2 = section.Output,
                    Output = Output
                };
                composer.ExecuteSubFunction(multiplication, progWeight);

                // Pass marker and type are reset, so later non-light-sheet runs, and the
                // properties seen by the user, are not affected by this method.
                theoreticalPsf.SpimPass = 0;
                Type = originalType;
                progWeight *= 5.0;
                return;
            }

            base.ExecuteCore();
        }

        /// <summary>
        /// Creates the primitive PSF generator configured with the current parameters.
        /// </summary>
        /// <param name="clone">Whether the primitive works on a copy of the PSF parameters.</param>
        /// <returns>The configured primitive.</returns>
        private Micro.Processing.Primitives.PSFGenerator2d GetPrimitive(bool clone)
        {
            // Sets up one primitive from the current state; TransversePlane is on either when it
            // is asked for or when the dimension is two-dimensional, and Bounds and currentChannel
            // are taken as they are at this moment.
            Micro.Processing.Primitives.PSFGenerator2d generator = new Micro.Processing.Primitives.PSFGenerator2d
            {
                PSF = clone ? theoreticalPsf.Clone() : theoreticalPsf,
                PSFType = Type,
                TransversePlane = TransversePlane || Dimension == PsfDimension.TwoDimensional,
                ExtendThreshold = ExtendThreshold,
                CurrentImageChannel = currentChannel,
                Bounds = Bounds,
                OversamplingLimit = oversamplingLimit
            };
            return generator;
        }

        #endregion

        /// <summary>
        /// Combines two complex images in the XZ processing dimension without tiling; used only by
        /// the light-sheet path to merge the two passes.
        /// </summary>
        private class OrthogonalMultiplication : ImageProcessingFunction2In1Out
        {
            public OrthogonalMultiplication()
            {

            }

            public override bool SupportsInputPixelType(PixelType pixelType)
            {
                // Only complex pixels are accepted, matching the polar PSF data produced by both
                // light-sheet passes.
                return pixelType == PixelType.Gray64ComplexFloat;
            }

            protected override void PreExecuteOverride()
            {
                // Processing dimension and tiling are set before the base preparation, so that
                // preparation already uses them.
                this.ProcessingDimension = ImageDimension.XZ;
                this.UseTiling = false;
                base.PreExecuteOverride();
            }

            protected override void PreExecute3d(BlockContext blockContext)
            {
                base.PreExecute3d(blockContext);
                // Keeps the original X, Y, Z and Width but passes Depth for both remaining box
                // extents, so the box handed to processing has its last two extents equal to the
                // input depth.
                blockContext.InputBoundingBox = new Int32Box(blockContext.InputBoundingBox.X, blockContext.InputBoundingBox.Y, blockContext.InputBoundingBox.Z, blockContext.InputBoundingBox.Width, blockContext.InputBoundingBox.Depth, blockContext.InputBoundingBox.Depth);
                blockContext.InputBox = blockContext.InputBoundingBox;
            }
        }

        /// <summary>
        /// Border utility with fixed top, right and bottom borders of zero; the left border is set
        /// from the input size just before execution.
        /// </summary>
        private class MeridionalSection : BorderUtility
        {
            public MeridionalSection()
            {
                // Borders are sized relative to the image size; the left value depends on the
                // actual input and is therefore set in PreExecuteOverride, not here.
                BorderMode = BorderMode.Reflect;
                Top = 0;
                Right = 0;
                Bottom = 0;
                ShowTiles = false;
            }

            protected override void PreExecuteOverride()
            {
                ImageDocument input = this.Input as ImageDocument;
                if (input != null)
                {
                    // The left border is one less than the input's x size, e.g. 255 for a
                    // 256-pixel-wide input; when the input is not an ImageDocument, Left keeps its
                    // previous value.
                    this.Left = input.Bounds.SizeX - 1;
                }
                base.PreExecuteOverride();
            }
        }
    }
}
