/*
 * A processing function that overlays an input image onto a reference image. Both images are
 * padded to a common XY size. The input is then aligned onto the reference using three point
 * pairs, and the result is either output as it is or combined with the padded reference as
 * channels. The align field only holds the alignment settings: the public point and interpolation
 * properties forward to it, and it is what gets persisted. Each run copies these settings into a
 * fresh Align. PreExecuteOverride validates the documents and creates progressHelper, which
 * ExecuteCore and every Run method depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Utilities;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Declares one input and one output, with in-place processing allowed and no multi-block
    /// images or ROIs.
    /// </summary>
    [Micro.Reflection.Function("Overlay", "Aligns images and creates an image overlay using subfunctions.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels, CanProcessInPlace = true, CanProcessMultiBlockImages = false, IsPixelOperation = true, CanProcessRois = false)]
    public class Overlay : FunctionBase, IXPersistable
    {
        /// <summary>
        /// Only stores settings; it is never executed. RunAlign builds its own Align for each run.
        /// </summary>
        readonly Align align = new Align();
        ProgressHelper progressHelper;

        #region Align
        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public System.Windows.Point Point1Input
        {
            get { return align.Point1Input; }
            set
            {
                align.Point1Input = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 4)]
        public System.Windows.Point Point1Reference
        {
            get { return align.Point1Reference; }
            set
            {
                align.Point1Reference = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
        public System.Windows.Point Point2Input
        {
            get { return align.Point2Input; }
            set
            {
                align.Point2Input = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 5)]
        public System.Windows.Point Point2Reference
        {
            get { return align.Point2Reference; }
            set
            {
                align.Point2Reference = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
        public System.Windows.Point Point3Input
        {
            get { return align.Point3Input; }
            set
            {
                align.Point3Input = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 6)]
        public System.Windows.Point Point3Reference
        {
            get { return align.Point3Reference; }
            set
            {
                align.Point3Reference = value;
            }
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.Parameter, 7)]
        public Interpolation Interpolation
        {
            get { return align.Interpolation; }
            set
            {
                align.Interpolation = value;
            }
        }
        #endregion

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input
        {
            get;
            set;
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Reference
        {
            get;
            set;
        }

        [Micro.Reflection.FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public ImageDocument Output
        {
            get;
            set;
        }

        public Align Align => align;

        /// <summary>
        /// When false, the aligned input and the padded reference are combined as channels; when
        /// true, only the aligned image is output.
        /// </summary>
        public bool IsOutputAlignedImage { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            // Only the Align element is read back, and SaveToXml writes only that element, so
            // IsOutputAlignedImage is not stored by these methods.
            align.LoadFromXml(st.GetElement("Align"));
        }

        public void SaveToXml(IXStorage st)
        {
            if(st == null)
                throw new ArgumentNullException(nameof(st));

            ((IXPersistable)align).SaveToXml(st.OpenElement("Align"));
        }

        protected override void ExecuteCore()
        {
            var disposables = new List<IDisposable>();
            try
            {
                // At this point these are still the original documents; the padded copies are
                // built below.
                var inputPadded = Input;
                var referencePadded = Reference;

                // Calc padded bounds
                var paddedBounds = Input.Bounds.Clone();
                // Example: an input of 512x400 and a reference of 600x300 are both padded to
                // 600x400. All other dimensions keep each image's own bounds.
                var maxX = System.Math.Max(Input.Bounds.SizeX, Reference.Bounds.SizeX);
                var maxY = System.Math.Max(Input.Bounds.SizeY, Reference.Bounds.SizeY);

                paddedBounds.SizeX = maxX;
                paddedBounds.SizeY = maxY;

                // Padded input image
                var paddedInputImage = new ImageDocument();
                paddedInputImage.Initialize(inputPadded.PixelType, paddedBounds);
                paddedInputImage.SetMetadata(inputPadded.Metadata.Clone());
                // The input copy gets a new Scaling object in place of its cloned scaling; the
                // reference copy keeps its own.
                paddedInputImage.Metadata.Scaling = new Document.Scaling();
                // The original pixels are copied into an accessor limited to the original's bounds
                // inside the larger document. The rest of the padded area keeps whatever
                // Initialize left there.
                RunPadding(ref paddedInputImage, inputPadded);

                // Padded reference image
                var referenceBounds = Reference.Bounds.Clone();
                referenceBounds.SizeX = maxX;
                referenceBounds.SizeY = maxY;
                var paddedReferenceImage = new ImageDocument();
                paddedReferenceImage.Initialize(referencePadded.PixelType, referenceBounds);
                
                paddedReferenceImage.SetMetadata(referencePadded.Metadata.Clone());

                RunPadding(ref paddedReferenceImage, referencePadded);

                // The aligned-image path writes Align's result straight into Output, using the
                // reference's pixel type and padded bounds. The overlay path aligns into a
                // temporary document with the input's type and padded bounds. AddChannels then
                // writes into Output, using the reference's pixel type but the input's padded
                // bounds.
                if(IsOutputAlignedImage)
                {
                    Output.Initialize(Reference.PixelType, referenceBounds);
                    RunAlign(Output, paddedInputImage, paddedReferenceImage);
                }
                else
                {
                    // default subroutine "align" result
                    var alignOutput = new ImageDocument();
                    alignOutput.Initialize(Input.PixelType, paddedBounds);

                    RunAlign(alignOutput, paddedInputImage, paddedReferenceImage);

                    Output.Initialize(Reference.PixelType, paddedBounds);
                    RunAddChannels(Output, alignOutput, paddedReferenceImage);
                }
            }
            finally
            {
                disposables.DisposeAll();
            }
        }

        void RunPadding(ref ImageDocument outImage, Imaging.IImage image)
        {
            var padding = new CopyImageFlat();
            padding.Input = image.CreateAccessor();
            padding.Output = outImage.CreateAccessor(image.Bounds);
            // Each subfunction passes its own value to the progress helper: 0.01 here, 0.6 for
            // align and 0.1 for add channels.
            progressHelper.ExecuteSubFunction(padding, 0.01);
        }

        void RunAlign(ImageDocument outImage, ImageDocument input, ImageDocument reference)
        {
            // The points and interpolation come from this function's properties, which read the
            // stored align, so the persisted settings drive every run.
            using(var align = new Align())
            {
                align.Input = input;
                align.Reference = reference;
                align.Output = outImage;

                align.Point1Input = this.Point1Input;
                align.Point2Input = this.Point2Input;
                align.Point3Input = this.Point3Input;

                align.Point1Reference = this.Point1Reference;
                align.Point2Reference = this.Point2Reference;
                align.Point3Reference = this.Point3Reference;

                align.Interpolation = this.Interpolation;

                progressHelper.ExecuteSubFunction(align, 0.6);
            }
        }

        void RunAddChannels(ImageDocument outImage, ImageDocument input1, ImageDocument input2)
        {
            // Both inputs' bounds validities are refreshed before the two images are combined as
            // channels.
            input1.Bounds.UpdateValidities();
            input2.Bounds.UpdateValidities();

            using(var addChannels = new AddChannels())
            {
                addChannels.Input = input1;
                addChannels.Input2 = input2;
                addChannels.Output = outImage;

                progressHelper.ExecuteSubFunction(addChannels, 0.1);
            }
        }

        /// <summary>
        /// This is the callback handed to ProgressHelper. Any exception from a subfunction goes to
        /// HandleException, which throws a subroutine error naming both functions, so the first
        /// failing step aborts the whole overlay.
        /// </summary>
        void ExecuteSubfunction(FunctionBase function)
        {
            RunSubFunction(function, ex => HandleException(function, ex));
        }

        void HandleException(FunctionBase subfunction, Exception obj)
        {
            throw ProcessingExceptionHelper.SubroutineError(this.Name, subfunction.Name, obj);
        }

        /// <summary>
        /// Validation runs after the base step in a fixed order: input, then reference (reported as
        /// input 1), then output. progressHelper is created only here, so ExecuteCore requires this
        /// method to have run first.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            if(Input == null)
                throw ProcessingExceptionHelper.MissingInput(this.Name);

            if(Reference == null)
                throw ProcessingExceptionHelper.MissingInput(this.Name, 1);

            if(Output == null)
                throw ProcessingExceptionHelper.MissingOutput(this.Name);

            progressHelper = new ProgressHelper(ExecuteSubfunction);
        }
    }
}
