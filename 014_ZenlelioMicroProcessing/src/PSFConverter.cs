/*
 * Converts a PSF or OTF image into another storage format chosen by DestinationType, reading the
 * source type and axis scaling from the input document's metadata whenever the input changes.
 * PreExecuteOverride picks tiling from whether the source and destination types match. ExecuteCore
 * then either runs the nested DFT3d through a FunctionComposer (Cartesian-to-Cartesian) or defers
 * to the base run, which reaches Execute3d. Each run builds a fresh PSFConverterPrimitive from the
 * current fields through GetPrimitive. The composer exists only during ExecuteCore and is shared
 * with DFT3d and GetProgressInfo.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using static CyriTix.View.PSFViewerPlugin;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// A function for converting between different PSF types.
    /// </summary>
    [FunctionAttribute("PSFConverter", "Converts PSF/OTF into other storage format. Some conversions encounter numerical loss!")]
    public class PSFConverter : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Held weakly and set only by the container constructor; DFT3d checks whether its target
        /// is a PSFDisplay to decide whether to flatten the input into a copy first.
        /// </summary>
        private WeakReference containerFunction;
        #region member
        PsfTypes dstType = PsfTypes.Psf;
        PsfTypes srcType;
        /// <summary>
        /// Axis scales in micrometres, filled by OnInputChanged; they stay 1.0 when the input
        /// carries no matching scaling item.
        /// </summary>
        double scaleR = 1;
        double scaleZ = 1;
        /// <summary>
        /// Reset to 1.0 at the start of every run; it is passed to the primitive as Factor and
        /// decides whether ExecuteCore appends a multiplication after an inverse transform.
        /// </summary>
        double scaleFactor = 1;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PSFConverter"/> class.
        /// </summary>
        public PSFConverter()
            : base()
        {
            // Flat pairs of enum value and display text, one pair per selectable destination
            // format.
            var targetTypes = new MetadataListItemCollection(new object[]{
                 PsfTypes.PolarPsf, "@PSFType_PSF, Polar|Polar PSF",
                 PsfTypes.Psf, "@PSFType_PSF|Cartesian PSF",
                 PsfTypes.PolarOtf, "@PSFType_OTF, Polar|Polar OTF",
                 PsfTypes.Otf, "@PSFType_OTF|Cartesian OTF",
                 PsfTypes.PolarSliceOtf, "@PSFType_SliceOTF, Polar|Polar slice OTF",
                 PsfTypes.SliceOtf, "@PSFType_SliceOTF|Cartesian slice OTF",
            });
            this.Metadata.Add(new FunctionPropertyMetadata("DestinationType", targetTypes, PsfTypes.PolarPsf));
            // Replaces the PsfStandard field initializer with the metadata default, so a converter
            // built here starts with PolarPsf.
            this.DestinationType = this.Metadata["DestinationType"].GetDefaultValue<PsfTypes>();
            this.Metadata["Dimension3rd"].Visibility = System.Windows.Visibility.Collapsed;
            this.CanRoiProcessing = false;
        }

        /// <summary>
        /// Registers DestinationType without a choice list or default, so dstType keeps its
        /// PsfStandard initializer; Dimension3rd stays visible and ROI processing is left as the
        /// base sets it.
        /// </summary>
        public PSFConverter(object containerFunction)
            : base()
        {
            this.Metadata.Add(new FunctionPropertyMetadata("DestinationType"));
            this.containerFunction = new WeakReference(containerFunction);
        }

        #region FunctionBase properties
        /// <summary>
        /// Gets or sets the type of the destination PSF.
        /// </summary>
        /// <value>The type of the destination PSF.</value>
        [FunctionProperty()]
        public PsfTypes DestinationType
        {
            get { return this.dstType; }
            set { this.dstType = value; }
        }

        /// <summary>
        /// Is complex exapnsion of out-of-focus values enabled.
        /// </summary>
        public bool ComplexExpansion
        {
            // True whenever the input's PSF metadata marks it as complex expanded, whatever the
            // stored flag says; the setter changes only the stored flag.
            get { return GetIsInputComplexExpanded(Input) || this.complexExpansion; }
            set { this.complexExpansion = value; }
        }
        #endregion

        #region FunctionBase functions
        /// <summary>
        /// Convert a PSF/OTF into a different PSF/OTF format
        /// </summary>
        /// <param name="inputPsf"></param>
        /// <param name="outputPsf"></param>
        /// <param name="dstType">Psf type used for the conversion</param>
        public static void ConvertPSF(IImage inputPsf, IImage outputPsf, PsfTypes dstType)
        {
            var psf = new PSFConverter();
            psf.Input = inputPsf;
            psf.Output = outputPsf;
            psf.dstType = dstType;
            // Z stacks are processed with Z as the third dimension; single planes get none.
            psf.Dimension3rd = inputPsf.Bounds.IsZStack ? ThirdProcessingDimension.Z : ThirdProcessingDimension.None;
            psf.Execute();

            // Errors surface through LastError rather than from Execute, so they are rethrown here
            // for static callers.
            if (psf.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted("ConvertPSF", psf);
            }
        }
        #endregion

        #region FunctionBase overrides
        /// <summary>
        /// Gets the progress info for this function.
        /// </summary>
        /// <returns>Progress information</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // Copied to a local because ExecuteCore sets the field to null in its finally block;
            // reading it once keeps the null check and the call on the same object.
            var c = this.composer;
            var info = base.GetProgressInfo();

            return (c != null) ? c.GetProgressInfo(info) : info;
        }
        #endregion

        #region PSF Type Helper

        /// <summary>
        /// Gets the type of the source PSF.
        /// </summary>
        /// <value>The type of the source PSF.</value>
        protected PsfTypes SourceType { get { return this.srcType; } }
        private ImageProcessingFunction.FunctionComposer composer;
        private bool complexExpansion = false;
        #endregion

        /// <summary>
        /// Handels changes of main input.
        /// </summary>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            var inputDoc = this.Input as ImageDocument;
            if (inputDoc != null)
            {
                var psf = inputDoc.Metadata.Information.Processing.PSF;
                // Only an ImageDocument input is checked; any other input leaves the source type
                // and scales from the previous input.
                if (!psf.HasType) { throw new ArgumentException("Input must be a PSF/OTF image!"); }
                this.srcType = psf.Type.Value;
                var rScale = inputDoc.Metadata.Scaling["X"] as DistanceUnitItem;
                // When bit 0x100 of the source type is set, the second scale is read from the Y
                // axis instead of Z.
                var zScale = inputDoc.Metadata.Scaling[((int)this.srcType & 0x100) == 0 ? "Z" : "Y"] as DistanceUnitItem;

                this.scaleR = rScale != null ? rScale.TotalMicrometers : 1.0;
                this.scaleZ = zScale != null ? zScale.TotalMicrometers : 1.0;
            }
        }

        protected override void PreExecuteOverride()
        {
            // Clears only the stored flag; the ComplexExpansion property can still return true
            // from the input metadata.
            if (PSFTypeHelper.IsPolar(this.dstType) || PSFTypeHelper.IsSpatial(this.dstType))
                this.complexExpansion = false;
            scaleFactor = 1.0;
            base.PreExecuteOverride();
            
            // An unchanged type is processed in XY tiles, while a real conversion needs the whole
            // XYZ volume in one block with tiling off.
            if (this.srcType == this.dstType)
            {
                this.BlockMode = Image3dTileMode.XY;
                this.UseTiling = true;
            }
            else
            {
                BlockMode = Image3dTileMode.XYZ;
                this.UseTiling = false;
            }
        }

        protected override void ExecuteCore()
        {
            // Must exist before DFT3d is built, because its constructor runs ChangePixelType
            // through this composer.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);

            try
            {
                PSFConverterPrimitive primitive = (PSFConverterPrimitive)this.GetPrimitive();

                // Only Cartesian-to-Cartesian conversions take the Fourier path; every other
                // conversion goes through the base run.
                if (primitive.GetConversionType() == ConversionType.CartesianToCartesian)
                {
                    // Receives the stored complexExpansion field, not the property, so complex
                    // expansion marked only in the input metadata is not requested here.
                    DFT3d dft3d = new DFT3d(this.Input, this.Output, this, this.complexExpansion);
                    SubsetBounds bounds = primitive.GetBounds(this.Input as ImageDocument);

                    switch (primitive.GetTransformType())
                    {
                        case TransformType.PsfToOtf:
                            dft3d.Inverse = false;
                            // Z stacks are transformed over all three axes, single planes over XY
                            // only.
                            dft3d.Dimension = bounds.IsZStack ? ProcessingDimensions.XYZ : ProcessingDimensions.XY;
                            break;

                        case TransformType.OtfToPsf:
                            dft3d.Inverse = true;
                            dft3d.Dimension = bounds.IsZStack ? ProcessingDimensions.XYZ : ProcessingDimensions.XY;
                            break;

                        // Slice conversions always transform XY only, even for a Z stack.
                        case TransformType.SliceOtfToPsf:
                            dft3d.Inverse = true;
                            dft3d.Dimension = ProcessingDimensions.XY;
                            break;

                        case TransformType.PsfToSliceOtf:
                            dft3d.Inverse = false;
                            dft3d.Dimension = ProcessingDimensions.XY;
                            break;

                        default:
                            base.ExecuteCore();
                            return;
                    }

                    // Example: an inverse transform with scaleFactor 2 gives factor 0.5, so the
                    // DFT and a multiply by 2 each get half; a forward transform, or scaleFactor
                    // 1, gives 1.0 and no multiply.
                    double factor = dft3d.Inverse && this.scaleFactor != 1.0 ? 0.5f : 1.0f;

                    this.composer.ExecuteSubFunction(dft3d, factor);

                    if (factor == 0.5)
                    {
                        // Multiplies the transformed output in place, since input and output are
                        // the same image.
                        MultiplyConstant mult = new MultiplyConstant() { Input = this.Output, Output = this.Output, Operand = this.scaleFactor };
                        this.composer.ExecuteSubFunction(mult, factor);
                    }
                }
                else
                {
                    base.ExecuteCore();
                }
            }
            finally
            {
                // Clearing the composer also makes GetProgressInfo fall back to the base progress
                // between runs.
                this.composer = null;
            }
        }

        /// <summary>
        /// Beim Ausführen einer Funktion genau einmal aufgerufen, nachdem die Ausführung beendet
        /// wurde. Nach dem Rückgabewert der Funktion ist diese Methode aufgerufen und alle
        /// notwendigen Manipulationen und Aktionen abgeschlossen.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            var output = this.Output as ImageDocument;
            if (output != null)
            {
                // Marks the result as a PSF document whichever path produced it.
                output.DocumentSubType = "PSF";
            }
            base.PostExecuteOverride();
        }

        protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
        {
            PSFConverterPrimitive primitive = (PSFConverterPrimitive)this.GetPrimitive();
            PixelType pixelType = primitive.GetOutputPixelType();
            // The output block takes the box size of this block and the pixel type the primitive
            // reports for the destination format, with a default border.
            output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, pixelType, new Image3dBorder());
            primitive.BlockContext = blockContext;
            primitive.Input = input3d;
            primitive.Output = output3d;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute();
            // The primitive is discarded after each block; clearing the site drops its link to
            // this run.
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// Erzeugt die Beschreibungsklasse für diesen Funktionstyp.
        /// </summary>
        /// <returns></returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Snapshot of the current settings; ComplexExpansion goes through the property, so
            // input metadata counts here.
            PSFConverterPrimitive result = new PSFConverterPrimitive()
            {
                DestinationPSFType = this.DestinationType,
                SourcePSFType = this.SourceType,
                ComplexExpansion = this.ComplexExpansion,
                Factor = scaleFactor,
                ScaleR = this.scaleR,
                ScaleZ = this.scaleZ
            };

            return result;
        }

        /// <summary>
        /// Konvertiert ein Bild in ein komplex erweitertes PSF/OTF. Es wird aber nur Positive Koordinaten berechnet.
        /// Die restlichen Elemente liegen in der Periode
        /// </summary>
        private class DFT3d : FFT
        {
            private WeakReference container;
            /// <summary>
            /// Output scaling captured before the transform and written back afterwards, replacing
            /// whatever scaling the base run leaves on the output.
            /// </summary>
            private Document.Scaling outputScaling;

            public DFT3d(IImage input, IImage output, object container, bool complexExpansion)
            {
                this.IsJobmanagerVisible = false;
                var container2 = container as PSFConverter;
                // With a PSFDisplay as container, the input is first flattened into a new
                // document, so the transform and the subtype changes below touch the copy rather
                // than the displayed image.
                if (container2 != null && container2.containerFunction != null &&
                    container2.containerFunction.Target is PSFDisplay)
                {
                    var copyImage = new CopyImageFlat { Input = input, Output = new ImageDocument(), IsJobmanagerVisible = this.IsJobmanagerVisible };
                    copyImage.Execute();
                    if (copyImage.LastError != null)
                    {
                        ProcessingExceptionHelper.ThrowIfFaulted(this, copyImage);
                    }
                    this.Input = copyImage.Output;
                }
                else
                {
                    this.Input = input; ;
                }
                this.ComplexExpansion = complexExpansion;
                // Complex expansion needs complex pixels, so a real input is first converted to
                // Float32Complex into a new document.
                if (complexExpansion && !this.Input.PixelType.IsComplex())
                {
                    var output2 = new ImageDocument();
                    ChangePixelType changePixelType = new ChangePixelType() { Input = this.Input, Output = output2, PixelType = PixelType.Gray64ComplexFloat, IsJobmanagerVisible = this.IsJobmanagerVisible };

                    if (container2 != null)
                    {
                        // Relies on the container's composer, which PSFConverter.ExecuteCore
                        // creates before constructing this object.
                        container2.composer.ExecuteSubFunction(changePixelType, 0);
                    }
                    else
                    {
                        changePixelType.Execute();
                        if (changePixelType.LastError != null)
                        {
                            ProcessingExceptionHelper.ThrowIfFaulted(this, changePixelType);
                        }
                    }
                    this.Input = changePixelType.Output;
                }
                // Uses the original input's bounds; PreExecuteOverride recomputes this from
                // Dimension before running.
                this.Dimension3rd = input.Bounds.IsZStack ? ThirdProcessingDimension.Z : ThirdProcessingDimension.None;

                this.Output = output;
                // Block shifting with no normalization; any later scaling is left to the caller,
                // as in ExecuteCore's multiply step.
                this.BlockShift = true;
                this.Normalization = FTNormalization.None;
                this.UseDirtyHandling = false;

                this.container = new WeakReference(container);
            }

            public bool Inverse
            {
                get { return this.IsInvers; }
                set { this.IsInvers = value; }
            }

            public ProcessingDimensions Dimension
            {
                get { return base.Dimension; }
                set { base.Dimension = value; }
            }

            public bool ComplexExpansion { get; set; }

            protected override void PreExecuteOverride()
            {
                var inputDoc = this.Input as ImageDocument;
                if (inputDoc != null)
                {
                    // Changes the input document's subtype for the run; PostExecuteOverride sets
                    // it to "PSF" again afterwards.
                    if (this.IsInvers) inputDoc.DocumentSubType = "DFT";
                    else inputDoc.DocumentSubType = null;
                }

                var outputDoc = this.Output as ImageDocument;
                if (outputDoc != null)
                {
                    this.outputScaling = outputDoc.Metadata.Scaling.Clone();
                }

                // Recomputed from the requested dimension, so a slice conversion of a Z stack runs
                // with no third dimension.
                this.Dimension3rd = Dimension == ProcessingDimensions.XYZ ? ThirdProcessingDimension.Z : ThirdProcessingDimension.None;
                
                base.PreExecuteOverride();
            }

            /// <summary>
            /// Beim Ausführen einer Funktion genau einmal aufgerufen, nachdem die Ausführung beendet
            /// wurde. Nach dem Rückgabewert der Funktion ist diese Methode aufgerufen und alle
            /// notwendigen Manipulationen und Aktionen abgeschlossen.
            /// </summary>
            protected override void PostExecuteOverride()
            {
                base.PostExecuteOverride();
                var inputDoc = this.Input as ImageDocument;
                if (inputDoc != null) inputDoc.DocumentSubType = "PSF";
                var outputDoc = this.Output as ImageDocument;
                if (outputDoc != null && this.outputScaling != null) outputDoc.Metadata.Scaling = this.outputScaling.Clone();
            }
        }

        private bool GetIsInputComplexExpanded(IImage image)
        {
            if (image is ImageDocument)
            {
                var doc = image as ImageDocument;
                var psf = doc.Metadata.Information.Processing.PSF;
                // The metadata flag is compared with true, so a missing value counts as not
                // expanded; non-document inputs also give false.
                return psf.ComplexExpansion == true;
            }
            return false;
        }
    }
}
