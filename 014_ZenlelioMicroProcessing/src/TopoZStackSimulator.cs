/*
 * Simulates a z-stack from a 2D texture and a Gray32Float height map. The height map yields a
 * vector of stage z positions, and a TopoZStackSimulator3d worker writes the texture into an
 * output with NumberOfSlices planes. Assigning a height map caches those positions and an output
 * scaling. UpdateMetadata uses that scaling to decide whether the microscope model and its optical
 * parameters are offered. During ExecuteCore a FunctionComposer exists, and GetProgressInfo routes
 * progress through it. PreExecuteOverride validates the inputs and recomputes the positions before
 * the base runs.
 */
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The supported pixel types and the natively supported pixel types are the same three gray
    /// formats. The function works on whole images only: no ROIs, no multi-block images and no
    /// in-place processing.
    /// </summary>
    [ImageProcessing(
        2,
        1,
        AffectedImageParts.All,
        IsPixelOperation = false,
        CanProcessRois = false,
        CanProcessInPlace = false,
        CanProcessMultiBlockImages = false,
        SupportedImageTypes = SupportedImageTypes.IImage,
        SupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Gray32Float,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Gray32Float)]
    [Function("TopoZStackSimulator", "Performs the forward model simulation of a z-stack using texture and a topographical map.")]
    public class TopoZStackSimulator : ImageProcessingFunction, IDynamicMetadata
    {
        //---------------------------------------------------------------------
        public TopoZStackSimulator()
        {
            // The items alternate between an Instrument value and its display text, giving one
            // list entry per forward model.
            MetadataListItemCollection m = new MetadataListItemCollection(new object[] {
                Instrument.NoForwardModel, "No microscope forward model",
                Instrument.WideField, "@Instrument_ConventionalMicroscope|ConventionalMicroscope",
                Instrument.Confocal, "@Instrument_ConfocalMicroscope|ConfocalMicroscope"
            });
            
            // construct the function's metadata... (what properties of the function are visible to the user?)
            FunctionPropertyMetadata mdMicroscope = new FunctionPropertyMetadata(nameof(Microscope), m, Instrument.NoForwardModel);
            Metadata.Add(mdMicroscope);

            // The slice count ranges from 2 to 2048 in steps of 1 and defaults to 50.
            FunctionPropertyMetadata mdNumberOfSlices = new FunctionPropertyMetadata(nameof(NumberOfSlices), new RangeMetadata(2, 2048, 1), 50);
            Metadata.Add(mdNumberOfSlices);

            // The NA ranges from 0.05 to 1 in steps of 0.01 and defaults to 0.75. The spherical
            // aberration and pinhole settings below follow the same pattern with their own ranges.
            FunctionPropertyMetadata mdNaObjective = new FunctionPropertyMetadata(nameof(NAObjective), new RangeMetadata(0.05, 1, .01), 0.75);
            Metadata.Add(mdNaObjective);

            FunctionPropertyMetadata mdSphericalAberration = new FunctionPropertyMetadata(nameof(SphericalAberration), new RangeMetadata(-1, 1, .1), 0.0);
            Metadata.Add(mdSphericalAberration);

            FunctionPropertyMetadata mdPinholeSize = new FunctionPropertyMetadata(nameof(PinholeSize), new RangeMetadata(.05, 5, .01), 1.0);
            Metadata.Add(mdPinholeSize);

            // The properties are seeded from the metadata defaults so that the stored values match
            // what the UI shows. For example, NumberOfSlices starts at 50 and Microscope starts at
            // NoForwardModel.
            Microscope = Metadata[nameof(Microscope)].GetDefaultValue<Instrument>();
            NumberOfSlices = Metadata[nameof(NumberOfSlices)].GetDefaultValue<int>();
            NAObjective = Metadata[nameof(NAObjective)].GetDefaultValue<double>();
            SphericalAberration = Metadata[nameof(SphericalAberration)].GetDefaultValue<double>();
            PinholeSize = Metadata[nameof(PinholeSize)].GetDefaultValue<double>();

            // update metadata initially
            UpdateMetadata();
        }

        #region Properties

        /// <summary>
        /// The texture image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Texture
        {
            // Texture occupies slot 0 of InputImages and Heightmap occupies slot 1. Output is slot
            // 0 of OutputImages.
            get { return InputImages.GetItemSafe(0); }
            set { InputImages.SetItemSafe(0, value); }
        }
        
        /// <summary>
        /// The heightmap used for the depth information.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public IImage Heightmap
        {
            get { return InputImages.GetItemSafe(1); }
            set
            {
                // The cached positions and scaling are refreshed only when SetItemSafe returns
                // true.
                if (InputImages.SetItemSafe(1, value))
                {
                    OnHeightmapChanged();
                }
            }
        }

        /// <summary>
        /// The output of the forward model simulation. Contains a texture projected through a heightmap sampled across a number of z-slices.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return OutputImages.GetItemSafe(0); }
            set { OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// The number of z-slices used to generate the output image.
        /// </summary>
        [FunctionProperty]
        public int NumberOfSlices { get; set; }

        /// <summary>
        /// The microscope used for the forward simulation.
        /// </summary>
        [FunctionProperty]
        public Instrument Microscope { get; set; }

        /// <summary>
        /// The numerical aperture of the objective that is forward-simulated.
        /// </summary>
        [FunctionProperty]
        public double NAObjective { get; set; }

        /// <summary>
        /// The radius of the pinhole of the forward-simulated confocal microscope.
        /// </summary>
        [FunctionProperty]
        public double PinholeSize { get; set; }

        /// <summary>
        /// The objective's spherical aberrent wavefront coefficient.
        /// </summary>
        [FunctionProperty]
        public double SphericalAberration { get; set; }

        #endregion Properties

        /// <summary>
        /// The microscope choice is offered only after a height map has produced an output scaling.
        /// Without one, the model is forced to NoForwardModel, so the switch then hides every
        /// optical parameter. A conventional model shows NA and aberration, and a confocal model
        /// also shows the pinhole size.
        /// </summary>
        public void UpdateMetadata()
        {
            if (outputScaling != null)
            {
                Metadata[nameof(Microscope)].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Any previously chosen model is discarded here, not just hidden.
                Microscope = Instrument.NoForwardModel;
                Metadata[nameof(Microscope)].Visibility = System.Windows.Visibility.Collapsed;
            }

            switch (Microscope)
            {
                case Instrument.NoForwardModel:
                    Metadata[nameof(NAObjective)].Visibility = System.Windows.Visibility.Collapsed;
                    Metadata[nameof(SphericalAberration)].Visibility = System.Windows.Visibility.Collapsed;
                    Metadata[nameof(PinholeSize)].Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case Instrument.WideField:
                    Metadata[nameof(NAObjective)].Visibility = System.Windows.Visibility.Visible;
                    Metadata[nameof(SphericalAberration)].Visibility = System.Windows.Visibility.Visible;
                    Metadata[nameof(PinholeSize)].Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case Instrument.Confocal:
                    Metadata[nameof(NAObjective)].Visibility = System.Windows.Visibility.Visible;
                    Metadata[nameof(SphericalAberration)].Visibility = System.Windows.Visibility.Visible;
                    Metadata[nameof(PinholeSize)].Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        #region Processing

        /// <summary>
        /// Pixel-type support is decided by a fresh worker instance, so this check always matches
        /// the worker that Execute3d uses.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            var simulator = new TopoZStackSimulator3d();
            return simulator.SupportsInputPixelType(pixelType);
        }


        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local because ExecuteCore sets it back to null when it
            // finishes. Without the local, the null check and the call could see different values.
            var f = composer;
            ProgressInfo p = base.GetProgressInfo();
            if (f != null)
            {
                return f.GetProgressInfo(p);
            }

            return p;
        }

        protected override void PreExecuteOverride()
        {
            // The order of steps matters. The generic data checks run first, then the
            // dimensionality and pixel-type checks, then the block mode is set and the stage
            // positions are computed. The base pre-execution runs last.
            ClassDataChecks.CheckData(this);

            // check the inputs
            if (Texture.Bounds.Dimensionality != 2 || Heightmap.Bounds.Dimensionality != 2)
            {
                throw new ImageProcessingException("Input images must only have width and height dimensions.");
            }
            // Only the height map is restricted to Gray32Float. The texture may be any pixel type
            // the worker accepts.
            if (Heightmap.PixelType != PixelType.Gray32Float)
            {
                throw new ImageProcessingException("The height map must be of type Gray32Float.");
            }
            if (!SupportsInputPixelType(Texture.PixelType))
            {
                throw new ImageProcessingException("Unsupported texture pixel type.");
            }

            // WholeImage mode along Z makes Execute3d receive whole images rather than tiles.
            BlockMode = Image3dTileMode.WholeImage;
            ProcessingDimension = ImageDimension.Z;

            // calculate the z-stack positions from the heightmap
            stagePositions = GetZPositionList(Heightmap, 15);

            // The stage positions are recomputed from the current height map just above, even
            // though OnHeightmapChanged cached them. This ensures the worker always gets positions
            // that match the image being run.
            base.PreExecuteOverride();
        }

        /// <summary>
        /// The composer is non-null only while ExecuteCore is running.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer = null;
        protected override void ExecuteCore()
        {
            // The finally block clears the composer even when execution throws, so GetProgressInfo
            // falls back to the base progress.
            composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
            }
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // The worker receives only the stage positions taken from this instance.
            TopoZStackSimulator3d func3d = new TopoZStackSimulator3d()
            {
                StagePositions = this.stagePositions
            };

            if (blockContext != null)
            {
                Image3dBorder border = Image3dBorder.Empty;

                // The output is sized only when a block context is supplied. It takes the
                // texture's width, height and pixel type, with NumberOfSlices as its depth. For
                // example, a 512x512 Gray16 texture with 50 slices gives a 512x512x50 Gray16 stack
                // with no border.
                outputs3d[0].Initialize(inputs3d[0].Width, inputs3d[0].Height, NumberOfSlices, inputs3d[0].PixelType, border);
            }

            // The output is cleared to 0 before the worker runs, so any voxel the worker does not
            // write stays zero.
            outputs3d[0].Clear(0);

            // The execute site is handed to the worker only for the duration of this call.
            func3d.ExecuteSite = ExecuteSite;
            func3d.Execute(inputs3d, outputs3d);
            func3d.ExecuteSite = null;
        }
        #endregion

        #region private helper methods

        /// <summary>
        /// This event is triggered when the function's heightmap input property gets assigned.
        /// The classes enclosed Z positions and output image's Scaling are updated.
        /// </summary>
        private void OnHeightmapChanged()
        {
            // Assigning null leaves the cached stage positions and scaling, and the metadata
            // visibility, unchanged.
            if (Heightmap != null)
            {
                // update the function's cached properties and update the metadata model
                stagePositions = GetZPositionList(Heightmap, 15);
                // A non-null scaling is what makes the microscope choice visible in
                // UpdateMetadata.
                outputScaling = Get3dScaling(Heightmap);
                UpdateMetadata();
            }
        }
        #endregion

        private Vector stagePositions;
        private Scaling outputScaling;
    }
}
