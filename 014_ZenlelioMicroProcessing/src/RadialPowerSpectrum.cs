/*
 * Wraps a swappable radial power spectrum primitive as a pipeline function that turns an input
 * image into a Float32 image with one spectrum row per plane. PreExecuteOverride checks that input
 * and output are set and sizes the output from TransformBounds. ExecuteCore then splits the input
 * into 2D blocks and runs the primitive on every plane of each block. It passes the resulting
 * spectra to an output assembler at the transformed bounds. PostExecuteOverride finally refreshes
 * each output channel's display range so the float values show up.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Zenlelio.Micro;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Binning and IsLogarithmic are not stored here but forwarded to the current primitive, so
    /// they must be carried over whenever that primitive is replaced.
    /// </summary>
    [Function("RadialPowerSpectrum")]
    internal sealed class RadialPowerSpectrum : FunctionBase, IDynamicMetadata
    {
        /// <summary>
        /// Starts as the managed implementation; only the UseIppImplementation setter replaces it.
        /// </summary>
        [NotNull]
        private RadialPowerSpectrum2dBase primitive = new global::Zenlelio.Micro.Processing.Primitives.RadialPowerSpectrum2d();

        public RadialPowerSpectrum()
        {
            this.Dimension3rd = ThirdProcessingDimension.Z;
            this.Binning = 1;
            // The metadata entry for Dimension3rd is collapsed and defaults to None, although the
            // constructor sets the property itself to Z.
            base.Metadata.Add(new FunctionPropertyMetadata("Dimension3rd", MetadataListItemCollection.ForEnum(typeof(ThirdProcessingDimension)), ThirdProcessingDimension.None, ShowAllMode.ShowAlways) { Visibility = Visibility.Collapsed });
        }

        /// <summary>
        /// The attribute allows 1 to 20, while the primitive's own setter only rejects values below
        /// one.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 2), ValueRange(true, MinInclusive=1.0, MaxInclusive=20.0)]
        public int Binning
        {
            get => 
                this.primitive.Binning;
            set
            {
                this.primitive.Binning = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
        public ThirdProcessingDimension Dimension3rd { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input { get; set; }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public bool IsLogarithmic
        {
            get => 
                this.primitive.IsLogarithmic;
            set
            {
                this.primitive.IsLogarithmic = value;
            }
        }

        /// <summary>
        /// Reported as true only when the current primitive is the IPP type.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
        public bool UseIppImplementation
        {
            get => 
                (this.primitive is global::Zenlelio.Micro.Processing.Primitives.RadialPowerSpectrum2dIpp);
            set
            {
                if (value != this.UseIppImplementation)
                {
                    RadialPowerSpectrum2dBase newPrimitive;
                    // Copying IsLogarithmic and Binning into the new instance keeps earlier
                    // settings after the swap; setting the same value again builds nothing.
                    newPrimitive = value ? ((RadialPowerSpectrum2dBase) new global::Zenlelio.Micro.Processing.Primitives.RadialPowerSpectrum2dIpp { IsLogarithmic = this.IsLogarithmic, Binning = this.Binning }) : ((RadialPowerSpectrum2dBase) new global::Zenlelio.Micro.Processing.Primitives.RadialPowerSpectrum2d { IsLogarithmic = this.IsLogarithmic, Binning = this.Binning });
                    this.primitive = newPrimitive;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output { get; set; }

        void IDynamicMetadata.UpdateMetadata()
        {
            // Without an input, an empty SubsetBounds is passed, so the updater still runs.
            new Dimension3rdMetadataUpdater().UpdateMetadata(this, (this.Input != null) ? this.Input.Bounds : new SubsetBounds());
        }

        /// <summary>
        /// Maps input bounds to output bounds. X becomes the spectrum length and Y holds one row
        /// per processed plane; all other dimensions are kept from the clone.
        /// </summary>
        public SubsetBounds TransformBounds(SubsetBounds inputBounds)
        {
            SubsetBounds bounds = inputBounds.Clone();
            // Uses the shorter half-extent plus one, divided by the binning with integer division.
            // For 512 by 256 with binning 2 this gives min(257, 129) / 2 = 64 bins.
            bounds.SetSize(ImageDimension.X, Math.Min((inputBounds.SizeX / 2) + 1, (inputBounds.SizeY / 2) + 1) / this.Binning);
            // With no third dimension, the whole block gives a single output row at Y = 0.
            if (this.Dimension3rd == ThirdProcessingDimension.None)
            {
                bounds.StartY = 0;
                bounds.SizeY = 1;
            }
            else
            {
                // The chosen dimension is collapsed to one position, and its start and size move
                // into Y. For example, ten Z slices become ten spectrum rows.
                ImageDimension imageDimension = ImagingExtensions.ToImageDimension(this.Dimension3rd);
                bounds.SetStart(imageDimension, 0);
                bounds.SetSize(imageDimension, 1);
                bounds.StartY = inputBounds.GetStart(imageDimension);
                bounds.SizeY = inputBounds.GetSize(imageDimension);
            }
            return bounds;
        }

        /// <summary>
        /// Relies on PreExecuteOverride having sized Output, since the global offset below reads
        /// Output.Bounds.
        /// </summary>
        protected override void ExecuteCore()
        {
            ISplittingStrategy subblockSplittingStrategy2d = SplittingStrategyFactory.Default.GetSubblockSplittingStrategy2d();
            // Auto-cropping wraps the 2D subblock strategy so every accessor handed out covers a
            // single plane region.
            subblockSplittingStrategy2d = SplittingStrategyFactory.Default.WithAutoCropping(subblockSplittingStrategy2d);
            BoundsTransform transform = new BoundsTransform(new Func<SubsetBounds, SubsetBounds>(this.TransformBounds), ThirdProcessingDimension.None);
            transform.SetGlobalOffset(this.Input.Bounds, this.Output.Bounds);
            CopyPixelsOutputAssembler outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(this.Output.CreateAccessor(), false);
            IList<Image2d> spectra = new List<Image2d>();
            IList<Image2d> fftImages = new List<Image2d>();
            try
            {
                // The primitive is read once, so this run keeps using the same instance for every
                // block.
                RadialPowerSpectrum2dBase primitive = this.GetPrimitive();
                Image2dFactory factory = new Image2dFactory {
                    PixelComponentExtractor = Components.NonSplittingComponentExtractor.Instance
                };
                ImageAccessor[] accessorArray = subblockSplittingStrategy2d.Split(this.Input.CreateAccessor()).ToArray<ImageAccessor>();
                // Progress rises once per block before that block is processed. With four blocks
                // it reads 25, 50, 75 and then 100 while the last block is still running.
                double progressStep = 100.0 / accessorArray.Length;
                double progress = 0.0;
                foreach (ImageAccessor accessor in accessorArray)
                {
                    // Only images whose pixel type the primitive supports are created, with no
                    // border, because the FFT runs on the plane as it is.
                    Image2d[] imageArray = factory.CreateInputImages(accessor, new Func<PixelType, bool>(primitive.SupportsInputPixelType), Image2dBorder.Empty).ToArray<Image2d>();
                    base.ProgressPercentage = (int) (progress += progressStep);
                    for (int i = 0; i < imageArray.Length; i++)
                    {
                        this.CheckCancel();
                        // The spectrum and FFT buffers grow to the largest image count seen and
                        // are reused by index across blocks; the Initialize calls below size them
                        // again for each input.
                        if (i >= spectra.Count)
                        {
                            spectra.Add(new Image2d());
                            fftImages.Add(new Image2d());
                        }
                        Image2d input = imageArray[i];
                        Image2d spectrum = spectra[i];
                        Image2d fftImage = fftImages[i];
                        primitive.InitializeFftImage(input, fftImage);
                        primitive.InitializePowerSpectrumImage(input, spectrum, this.Binning);
                        primitive.Input = input;
                        primitive.FftImage = fftImage;
                        primitive.RadialPowerSpectrum = spectrum;
                        primitive.Execute();
                    }
                    // All spectra of the block are handed over together, placed at the block's
                    // bounds after TransformBounds and the global offset.
                    outputAssembler.Add(spectra, transform.Transform(accessor.Bounds));
                    factory.Release(imageArray);
                }
                factory.Clear();
            }
            finally
            {
                // The reused buffers are disposed here whether the loop ends normally or by an
                // exception.
                spectra.DisposeAll();
                fftImages.DisposeAll();
            }
        }

        /// <summary>
        /// Only ImageDocument outputs get their display settings refreshed; other IImage outputs
        /// are left untouched.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            ImageDocument image = this.Output as ImageDocument;
            if (image != null)
            {
                for (int i = 0; i < this.Output.Bounds.SizeC; i++)
                {
                    ChannelSetting setting = image.Metadata.DisplaySetting.Channels[i];
                    SubsetBounds bounds = new SubsetBounds();
                    bounds.StartC = i;
                    ImageAccessor accessor = image.CreateAccessor(bounds);
                    setting.SetCurrentImageAccessor(accessor);
                    setting.InitializeRange(image.PixelType.GetComponentBitCount(), image.PixelType);
                    // The histogram is read and discarded between range initialisation and
                    // UpdateFactorAndOffset; keep this order when changing the sequence.
                    _ = setting.Histogram;
                    setting.UpdateFactorAndOffset();
                    setting.SetMinMax();
                }
            }
        }

        /// <summary>
        /// Runs before ExecuteCore and fixes the output geometry. An ImageDocument output is
        /// reinitialised as Float32 with the transformed bounds, whatever it held before.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            ImageDocument document;
            if (this.Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(base.Name);
            }
            if (this.Output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(base.Name);
            }
            SubsetBounds bounds = this.Input.Bounds;
            SubsetBounds outputBounds = this.TransformBounds(bounds);
            if ((document = this.Output as ImageDocument) != null)
            {
                document.Initialize(PixelType.Gray32Float, outputBounds);
            }
        }

        private RadialPowerSpectrum2dBase GetPrimitive() => 
            this.primitive;
    }
}
