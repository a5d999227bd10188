/*
 * Exposes focus fusion of a multi-dimensional image as a one-input, one-output processing function
 * that acts on image subsets. Execute3d runs a fresh TopoMap3d primitive in MapTopography mode on
 * the 3D block and routes its progress through this function's ExecuteSite. The StackAlignment and
 * FusionMethod properties translate user choices into settings on the held RigidRegistration and
 * TopoMap instances. The constructor registers their metadata so they appear as function
 * properties.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Performs maximum informational content based fusion of any image relative to one 
    /// reference image.
    /// </summary>
    /// <remarks>
    /// The reference image must be preselected as a subset of the source.
    /// </remarks>
    [ImageProcessingAttribute(1, 1, AffectedImageParts.ImageStructure)]
    [FunctionAttribute("ContentFusion", "Performs maximum informational content based fusion.")]
    public class ContentFusion : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Handles the internal rigid registration.
        /// </summary>
        private readonly RigidRegistration alignment;
        /// <summary>
        /// Holds the fusion algorithm setting; FusionMethod reads and writes its TopoMapMethod.
        /// </summary>
        private readonly TopoMap topoMap;
        /// <summary>
        /// Backing value of StackAlignment. The constructor does not set it, so it starts at the
        /// enum's zero value while alignment is already configured for Translation.
        /// </summary>
        private AlignmentQuality quality;
        /// <summary>
        /// Read by GetProgressInfo; when null, the base progress information is returned unchanged.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentFusion"/> class.
        /// </summary>
        public ContentFusion()
        {
            this.alignment = new RigidRegistration
            {
                RegistrationMethod = RegistrationMethod.Translation,
                Quality = RegistrationQuality.Medium,
            };

            this.topoMap = new TopoMap { Wavelet = Wavelet.Daubechies, Levels = 3 };

            this.Metadata.Add(
                new FunctionPropertyMetadata(
                    "StackAlignment",
                    MetadataListItemCollection.ForEnum(typeof(AlignmentQuality))));

            MetadataListItemCollection map = new MetadataListItemCollection(
                TopoMapAlgorithm.Wavelets, "@TopoMapMethod_Wavelets|Wavelets",
                TopoMapAlgorithm.ComplexWavelets, "@TopoMapMethod_ComplexWavelets|ComplexWavelets");

            this.Metadata.Add(
                new FunctionPropertyMetadata(
                    "FusionMethod",
                    map,
                    TopoMapAlgorithm.Wavelets,
                    ShowAllMode.ShowNever));

            this.FusionMethod = this.Metadata["FusionMethod"].GetDefaultValue<TopoMapAlgorithm>();

            // The Dimension3rd metadata comes from the base class; only its display text is
            // replaced here.
            this.Metadata["Dimension3rd"].Text = Localizer.Instance.GetString("FunctionProperty_FusionDirection", "Fusion direction");

            // Disable ROI processing. We need to work the clipped image into new image document for subsequent calculations
            this.CanRoiProcessing = false;
        }

        /// <summary>
        /// Gets or sets the alignment quality.
        /// </summary>
        [FunctionProperty]
        public virtual AlignmentQuality StackAlignment
        {
            get
            {
                return this.quality;
            }

            set
            {
                // Setting the current value again does nothing. A new value maps Normal, High and
                // Highest to increasingly general registration models, and any other value leaves
                // the registration method as it was.
                if (this.quality != value)
                {
                    this.quality = value;
                    switch (value)
                    {
                        case AlignmentQuality.Normal:
                            this.alignment.RegistrationMethod = RegistrationMethod.Translation;
                            break;
                        case AlignmentQuality.High:
                            this.alignment.RegistrationMethod = RegistrationMethod.TranslationIsoScaling;
                            break;
                        case AlignmentQuality.Highest:
                            this.alignment.RegistrationMethod = RegistrationMethod.TranslationRotationIsoScaling;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the fusion method.
        /// </summary>
        [FunctionProperty]
        public virtual TopoMapAlgorithm FusionMethod
        {
            get
            {
                return this.topoMap.TopoMapMethod;
            }

            set
            {
                this.topoMap.TopoMapMethod = value;
            }
        }

        /// <summary>
        /// Provides subfunction specific progress meter information.
        /// </summary>
        /// <returns>progress meter information</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // Copying the field first means the null check and the call use the same instance,
            // even if the field is replaced in between.
            ImageProcessingFunction.FunctionComposer composer = this.composer;
            ProgressInfo pi = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(pi);
            }

            return pi;
        }

        /// <summary>
        /// Executes the core of the 3D image processing function.
        /// </summary>
        /// <param name="inputs3d">Input images.</param>
        /// <param name="outputs3d">Output images.</param>
        /// <param name="blockContext">Context run and limiting sizes for block processing.</param>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // GetPrimitive creates a new TopoMap3d on each call, so no primitive state carries
            // over between executions.
            TopoMap3d fn = (TopoMap3d)this.GetPrimitive();
            fn.ExecuteSite = this.ExecuteSite;
            fn.Execute(inputs3d, outputs3d);
            // Clearing the site drops the primitive's link to this function's execution site; if
            // Execute throws, this line is not reached.
            fn.ExecuteSite = null;
        }

        /// <summary>
        /// Get the 3D primitive that will be used for 3D processing.
        /// </summary>
        /// <returns>The primitive.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            return new TopoMap3d() { Pass = TopoMapExecutionMode.MapTopography, TopoMapMethod = this.topoMap.TopoMapMethod, Levels = this.topoMap.Levels };
        }
    }
}
