/*
 * Replaces each pixel of a z-stack with the largest or smallest value in its neighbourhood,
 * depending on MinimumOrMaximumMode. The base class cuts the input into blocks and calls Execute3d
 * once per block. Each block is run through a freshly built LocalMaxOrMin3d primitive. That
 * primitive also supplies the accepted pixel types and the border the base must add around each
 * block. The lowest and highest values seen in all blocks are gathered in MinimumValue and
 * MaximumValue, which PreExecuteOverride resets at the start of each run.
 */
namespace Zenlelio.Micro.Processing
{
    #region Using Directives

    using System.Collections.Concurrent;
    using System.Windows;

    using Zenlelio.Micro;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;

    #endregion Using Directives

    /// <summary />
    [FunctionAttribute("LocalMaxOrMin", "Gets within given kernel size the maximum or the minimum pixel value and copies value to output image")]
    public class LocalMaxOrMin : ImageProcessingFunction1In1Out, Zenlelio.Micro.Processing.Components.IDynamicMetadata
    {
        #region .Ctor

        /// <summary />
        public LocalMaxOrMin()
        {
            // Exactly one input and one output image are kept, so any default images the base may
            // have set up are removed first.
            this.InputImages.Clear();
            this.InputImages.Add(new ImageDocument());

            this.OutputImages.Clear();
            this.OutputImages.Add(new ImageDocument());

            // The mode list ties each LocalMinOrMaxMode value to the label shown for it.
            this.Metadata.Add(new FunctionPropertyMetadata("MinimumOrMaximumMode", new MetadataListItemCollection(Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode.Maximum, "Maximum", Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode.Minimum, "Minimum")));

            // Set specific properties to specific meta data
            this.Metadata.Add(new FunctionPropertyMetadata("StartZ", new RangeMetadata(0, 4096, 1)));
            // These are only the first limits. UpdateMetadata later narrows StartZ and SizeZ to
            // the depth of the real input.
            this.Metadata.Add(new FunctionPropertyMetadata("SizeZ", new RangeMetadata(1, 4096, 1)));
            this.Metadata.Add(new FunctionPropertyMetadata("KernelSize", new RangeMetadata(1, 101, 2)));

            // With the defaults, slice 0 alone is processed with a 5-wide kernel in Maximum mode,
            // viewed along Z.
            this.ViewDirection = ViewDirection.Frontal;
            this.MinimumOrMaximumMode = Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode.Maximum;
            this.StartZ = 0;
            this.SizeZ = 1;
            this.KernelSize = 5;
            // NaN marks that nothing has been computed yet. PreExecuteOverride replaces it before
            // any block runs.
            this.MinimumValue = float.NaN;
            this.MaximumValue = float.NaN;

            // change default property settings
            this.TileMode = Image2dTileMode.TileY;
            // This is only the starting block mode. ExecuteImageAccessor3dArray sets it again from
            // ViewDirection on every run.
            this.BlockMode = Image3dTileMode.SliceZ;
            this.UseTiling = true;
            this.CanRoiProcessing = true;
        }

        #endregion

        #region Function Properties

        /// <summary />
        [FunctionProperty]
        public ViewDirection ViewDirection
        {
            get;
            set;
        }

        /// <summary />
        [FunctionProperty]
        public Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode MinimumOrMaximumMode
        {
            get;
            set;
        }

        /// <summary />
        [FunctionProperty]
        public int StartZ
        {
            get;
            set;
        }

        /// <summary />
        [FunctionProperty]
        public int SizeZ
        {
            get;
            set;
        }

        /// <summary />
        [FunctionProperty]
        public int KernelSize
        {
            get;
            set;
        }

        #endregion

        #region Properties

        /// <summary />
        public CyriTix.ImageDimension FrontalDimension
        {
            get
            {
                // This just passes ProcessingDimension through, and PreExecuteOverride resets it
                // to Z at the start of each run.
                return this.ProcessingDimension;
            }
            set
            {
                this.ProcessingDimension = value;
            }
        }

        /// <summary />
        public float MinimumValue
        {
            get;
            private set;
        }

        /// <summary />
        public float MaximumValue
        {
            get;
            private set;
        }

        #endregion

        #region Function Overrides
        /// <summary />
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            // A throwaway primitive is built from the current settings, so the answer follows the
            // chosen mode and view direction.
            return this.GetPrimitive().SupportsInputPixelType(pixelType);
        }

        #endregion

        #region Overrides

        /// <summary />
        protected override CyriTix.Primitives.Image3dBorder GetBorder3d()
        {
            // The border comes from a primitive built with the current KernelSize and
            // ViewDirection, so the padding the base adds around a block matches the neighbourhood
            // the primitive reads.
            return this.GetPrimitive().GetBorder3d();
        }

        #endregion

        // Read Zenlelio.Micro.Processing.Components.IDynamicMetadata documentation
        /// <summary />
        public virtual void UpdateMetadata()
        {
            // get bounds
            SubsetBounds bounds = this.Input == null ? null : this.Input.Bounds.Clone();
            // Without an input nothing is changed, and the last limits stay in force.
            if (bounds != null)
            {
                int maxSizeZ = this.GetMaxSizeZ();
                {
                    RangeMetadata zStack = this.Metadata.GetValueMetadata<RangeMetadata>("StartZ");
                    // StartZ is an index, so for a 30-slice input it may range from 0 to 29.
                    zStack.Maximum = maxSizeZ - 1;
                }
                {
                    RangeMetadata zSize = this.Metadata.GetValueMetadata<RangeMetadata>("SizeZ");
                    int oldMax = (int)zSize.Maximum;
                    zSize.Maximum = maxSizeZ;
                    // SizeZ is reset to the full depth only when the depth differs from the
                    // previous maximum. Loading a new 30-slice stack after a 4096 limit sets SizeZ
                    // to 30, but reloading the same depth keeps the user's value.
                    if (oldMax != maxSizeZ)
                    {
                        this.SizeZ = maxSizeZ;
                    }
                }
            }
        }

        /// <summary />
        public int GetMaxSizeZ()
        {
            IImage input = this.Input;
            if (input == null)
            {
                return 0;
            }

            // This is the input's Z size, whichever view direction is chosen.
            return input.Bounds.SizeZ;
        }

        /// <summary />
        protected override void PreExecuteOverride()
        {
            // The bounds start reversed so that the first block's minimum and maximum always
            // replace them.
            this.MinimumValue = float.MaxValue; // default the max possible gray values
            this.MaximumValue = float.MinValue; // default the min possible gray values
            // The processing dimension is forced to Z here, which overrides anything set through
            // FrontalDimension.
            this.ProcessingDimension = ImageDimension.Z;

            base.PreExecuteOverride();
        }

        /// <summary />
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // find input to base all other calculation on
            ImageAccessor referenceImageAccessor = ImageProcessingFunction.FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);
            // If no valid accessor is found, or the input has fewer than two dimensions, the call
            // does nothing and no output is written.
            if (referenceImageAccessor != null)
            {
                if (referenceImageAccessor.Bounds.Dimensionality > 2)
                {
                    this.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
                else if (referenceImageAccessor.Bounds.Dimensionality == 2)
                {
                    this.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
                else
                {
                    // no supported dimensions found
                    return;
                }
            }
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessor, ImageAccessor[] outputImageAccessor)
        {
            // A 2D image goes down the same 3D path, where it is handled as a stack one slice
            // deep.
            this.ExecuteImageAccessor3dArray(inputImageAccessor, outputImageAccessor);
        }

        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessor, ImageAccessor[] outputImageAccessor)
        {
            // BlockMode must be set before the base call, because the base uses it to cut the
            // volume into slices at right angles to the view direction. Any other ViewDirection
            // value leaves the previous mode in place.
            switch (this.ViewDirection)
            {
                case ViewDirection.Frontal:
                    this.BlockMode = Image3dTileMode.SliceZ;
                    break;

                case ViewDirection.Transverse:
                    this.BlockMode = Image3dTileMode.SliceY;
                    break;

                case ViewDirection.Sagittal:
                    this.BlockMode = Image3dTileMode.SliceX;
                    break;
            }

            base.ExecuteImageAccessor3dArray(inputImageAccessor, outputImageAccessor);
        }

        /// <summary />
        protected override void Execute3d(CyriTix.Primitives.Image3d[] input3d, CyriTix.Primitives.Image3d[] output3d, BlockContext blockContext)
        {
            // Each output block is sized to the block's output box and is always Gray16 with no
            // border, whatever the input pixel type.
            output3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, PixelType.Gray16, Image3dBorder.Empty);

            // create primitive
            Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d primitive = this.GetPrimitive();
            // run primitive
            this.ExecuteSite.SetProgress(this.CurrentLoopIndex, this.TotalLoopCount, "LocalMaxOrMin");

            // A new primitive is built for each block, so the settings are read afresh and no
            // primitive state is carried from one block to the next.
            primitive.Execute(input3d[0], output3d[0]);

            // set min max
            if (primitive.MinimumValue < this.MinimumValue)
            {
                this.MinimumValue = primitive.MinimumValue;
            }

            if (primitive.MaximumValue > this.MaximumValue)
            {
                this.MaximumValue = primitive.MaximumValue;
            }
        }

        private Primitives.LocalMaxOrMin3d GetPrimitive()
        {
            // StartZ and SizeZ are handed over as the primitive's Start and Size.
            return new Primitives.LocalMaxOrMin3d()
            {
                ExecuteSite = this.ExecuteSite,
                ViewDirection = this.ViewDirection,
                MinimumOrMaximumMode = this.MinimumOrMaximumMode,
                Start = this.StartZ,
                Size = this.SizeZ,
                KernelSize = this.KernelSize
            };
        }
    }
}
