/*
 * Builds a height map from a z-stack and writes two single-slice Gray16 images, Output and
 * Output2, from a MaxContrastHeightmap3d primitive. InitializeOutputImageOverride shapes the
 * output by folding the processing dimension to size one. For the Frontal and Profile views it
 * first moves that depth into Y or X and carries the Z scaling along. PreExecute3d maps each input
 * block's Z range onto that same output axis, and then Execute3d runs the primitive and gathers
 * the lowest and highest values. After the run, PostExecuteOverride can resample Output so that
 * its pixels are square.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections.Concurrent;
    using System.Windows;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;

    /// <summary />
    [FunctionAttribute("MaxContrastHeightmap", "Takes z-stack image with contrast values. For every x-y position the slice with largest contrast value determins the heightmap value.")]
    public class MaxContrastHeightmap : ImageProcessingFunction1In1Out, Zenlelio.Micro.Processing.Components.IDynamicMetadata
    {
        #region members

        /// <summary />
        private float minimumValue;

        /// <summary />
        private float maximumValue;

        #endregion

        #region .Ctor

        /// <summary />
        public MaxContrastHeightmap()
        {
            // SizeZ is set before the metadata exists; UpdateMetadata may later raise it to the
            // input depth.
            this.SizeZ = 1;

            this.InputImages.Clear();
            this.InputImages.Add(new ImageDocument());

            this.OutputImages.Clear();
            this.OutputImages.Add(new ImageDocument());
            // The second output image is reached through Output2, and the primitive fills it
            // alongside the first.
            this.OutputImages.Add(new ImageDocument());

            // Set specific properties to specific meta data
            this.Metadata.Add(new FunctionPropertyMetadata("StartZ", new RangeMetadata(0, 4096, 1)));
            this.Metadata.Add(new FunctionPropertyMetadata("SizeZ", new RangeMetadata(1, 4096, 1)));

            // Isotropic has no range; it only switches on the resampling in PostExecuteOverride.
            this.Metadata.Add(new FunctionPropertyMetadata("Isotropic"));

            // NaN means no run has taken place yet; PreExecuteOverride replaces both values before
            // any block is processed.
            this.minimumValue = float.NaN;
            this.maximumValue = float.NaN;
            this.ViewDirection = ViewDirection.Frontal;

            // change default property settings
            this.TileMode = Image2dTileMode.TileY;
            this.BlockMode = Image3dTileMode.SliceZ;
            this.UseTiling = true;
            this.CanRoiProcessing = true;

            // With a single thread, the base hands blocks to Execute3d one at a time, so the
            // running minimum and maximum fields are updated by one block at a time.
            base.MaxThreadCount = 1;
        }

        #endregion

        #region Function Properties

        /// <summary />
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public CyriTix.IImage Output2
        {
            get
            {
                // Output2 is slot 1 of OutputImages, which the constructor creates, so this index
                // is always present.
                return this.OutputImages[1];
            }

            set
            {
                this.OutputImages[1] = value;
            }
        }

        /// <summary />
        [FunctionProperty]
        public ViewDirection ViewDirection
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
        public bool Isotropic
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
                // FrontalDimension is the axis that InitializeOutputImageOverride folds to size
                // one, but PreExecuteOverride resets it to Z for every run.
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
            get
            {
                return this.minimumValue;
            }
        }

        /// <summary />
        public float MaximumValue
        {
            get
            {
                return this.maximumValue;
            }
        }

        #endregion

        #region Function Overrides
        /// <summary />
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            // A throwaway primitive built from the current ViewDirection and Z range decides which
            // pixel types are accepted.
            return this.GetPrimitive().SupportsInputPixelType(pixelType);
        }

        #endregion

        #region Overrides

        /// <summary />
        protected override CyriTix.Primitives.Image3dBorder GetBorder3d()
        {
            // The primitive works out the border from the current settings, so the base pads each
            // block accordingly.
            return this.GetPrimitive().GetBorder3d();
        }

        #endregion

        // Read Zenlelio.Micro.Processing.Components.IDynamicMetadata documentation
        /// <summary />
        public virtual void UpdateMetadata()
        {
            // get bounds
            SubsetBounds bounds = this.Input == null ? null : this.Input.Bounds.Clone();
            // Without an input the old limits stay. With one, StartZ may range from 0 to depth
            // minus one. SizeZ jumps to the full depth only when the depth differs from the last
            // maximum, so a 40-slice stack after the 4096 default gets SizeZ 40.
            if (bounds != null)
            {
                int maxSizeZ = this.GetMaxSizeZ(bounds);
                {
                    RangeMetadata zStack = this.Metadata.GetValueMetadata<RangeMetadata>("StartZ");
                    zStack.Maximum = maxSizeZ - 1;
                }
                {
                    RangeMetadata zSize = this.Metadata.GetValueMetadata<RangeMetadata>("SizeZ");
                    int oldMax = (int)zSize.Maximum;
                    zSize.Maximum = maxSizeZ;
                    if (oldMax != maxSizeZ)
                    {
                        this.SizeZ = maxSizeZ;
                    }
                }
            }
        }

        /// <summary />
        public int GetMaxSizeZ(SubsetBounds newBounds)
        {
            // Only the Z size of the given bounds is read, whatever the view direction.
            return newBounds.SizeZ;
        }

        /// <summary />
        protected override void PreExecuteOverride()
        {
            // The limits start reversed so that the first block's values always replace them.
            this.minimumValue = float.MaxValue; // default the max possible gray values
            this.maximumValue = float.MinValue; // default the min possible gray values
            this.ProcessingDimension = ImageDimension.Z;

            base.PreExecuteOverride();
        }

        /// <summary />
        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            // Document outputs get new bounds and new scaling built here. Accessor outputs only
            // get new bounds. Any other kind is rejected.
            if (referenceImage is ImageDocument)
            {
                this.SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);
                var inputImageDoc = referenceImage as ImageDocument;
                var outputImageDoc = outputImage as ImageDocument;

                var outBounds = inputImageDoc.Bounds.Clone();
                var scaling = inputImageDoc.Metadata.Scaling.Clone();
                // The Z scaling is only carried over when the folded axis is Z; otherwise zDim
                // stays null and the scaling is left unchanged.
                var zDim = this.FrontalDimension == ImageDimension.Z ? scaling["Z"] as DistanceUnitItem : null;

                switch (this.ViewDirection)
                {
                    case ViewDirection.Frontal:
                        // Normal view: a 512 by 512 by 40 stack gives a 512 by 512 by 1 map. The Z
                        // scale is dropped because the output no longer has depth.
                        outBounds.SetSize(this.FrontalDimension, 1);
                        // remove Z label
                        if (zDim != null)
                        {
                            scaling.Items.Remove("Z");
                        }

                        break;
                    case ViewDirection.Transverse:
                        // Frontal view: the depth becomes the height, so the same stack gives a
                        // 512 by 40 map. The order matters, because the depth must be read before
                        // it is set to 1.
                        outBounds.SizeY = outBounds.GetSize(this.FrontalDimension);
                        outBounds.SetSize(this.FrontalDimension, 1);
                        // change Z label to Y and remove Z label
                        var yDim = scaling["Y"] as DistanceUnitItem;
                        if (zDim != null && yDim != null)
                        {
                            // Y now runs along the old Z, so it takes Z's scaling. This is only
                            // done when both axes carry a distance scaling.
                            scaling["Y"] = zDim.Clone();
                            scaling.Items.Remove("Z");
                        }

                        break;
                    case ViewDirection.Sagittal:
                        // Profile view: the depth becomes the width, so the stack gives a 40 by
                        // 512 map, and X takes over Z's scaling below.
                        outBounds.SizeX = outBounds.GetSize(this.FrontalDimension);
                        outBounds.SetSize(this.FrontalDimension, 1);
                        // change Z label to X and remove Z label
                        var xDim = scaling["X"] as DistanceUnitItem;
                        if (zDim != null && xDim != null)
                        {
                            scaling["X"] = zDim.Clone();
                            scaling.Items.Remove("Z");
                        }

                        break;
                }

                // The document output is always Gray16. The input metadata is copied first and
                // then its scaling is replaced with the adjusted copy.
                outputImageDoc.Initialize(PixelType.Gray16, outBounds);
                outputImageDoc.SetMetadata(inputImageDoc.Metadata.Clone());
                outputImageDoc.Metadata.Scaling = scaling.Clone();
            }
            else if (referenceImage is ImageAccessor)
            {
                ImageAccessor imageAccessor = referenceImage as ImageAccessor;
                // The same fold is applied to accessor bounds, but the scaling metadata is copied
                // without change.
                var newBounds = imageAccessor.Bounds.Clone();

                switch (this.ViewDirection)
                {
                    case ViewDirection.Frontal:
                        newBounds.SetSize(this.FrontalDimension, 1);
                        break;
                    case ViewDirection.Transverse:
                        newBounds.SizeY = newBounds.GetSize(this.FrontalDimension);
                        newBounds.SetSize(this.FrontalDimension, 1);
                        break;
                    case ViewDirection.Sagittal:
                        newBounds.SizeX = newBounds.GetSize(this.FrontalDimension);
                        newBounds.SetSize(this.FrontalDimension, 1);
                        break;
                }

                // The standalone accessor is Gray16, like the blocks Execute3d writes, and is
                // assigned to the output slot being initialized.
                var acc = ImageAccessor.CreateStandaloneInstance(newBounds, PixelType.Gray16);
                acc.Metadata.Merge(imageAccessor.Metadata.Clone(true));
                if (object.ReferenceEquals(outputImage, this.Output2))
                {
                    this.Output2 = acc;
                }
                else
                {
                    this.Output = acc;
                }
            }
            else
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary />
        protected override void PostExecuteOverride()
        {
            ImageDocument outputImageDocument = this.Output as ImageDocument;
            // Resampling only happens for a document output whose X and Y both carry distance
            // scaling; otherwise Output is left as computed.
            if (this.Isotropic && outputImageDocument != null)
            {
                var xDim = outputImageDocument.Metadata.Scaling["X"] as DistanceUnitItem;
                var yDim = outputImageDocument.Metadata.Scaling["Y"] as DistanceUnitItem;
                if (xDim != null && yDim != null)
                {
                    Resample resample = new Resample();
                    // Input and Output are the same image, so the resample replaces the height map
                    // in place.
                    resample.Input = this.Output;
                    resample.Dimension3rd = ThirdProcessingDimension.Show;
                    resample.Output = this.Output;
                    resample.Interpolation = Interpolation.Linear;

                    switch (this.ViewDirection)
                    {
                        case ViewDirection.Frontal:
                            break;
                        case ViewDirection.Transverse:
                            // Frontal: Y holds the former Z scaling. With X at 0.5 and Y at 2 the
                            // factor is 4, so 40 rows grow to about 160 and the pixels become
                            // square.
                            resample.ScaleY = yDim.Value / xDim.Value;
                            this.RunSubFunction(resample);
                            break;
                        case ViewDirection.Sagittal:
                            // Profile: X holds the former Z scaling, so the factor is X over Y.
                            // With X at 2 and Y at 0.5 the 40 columns grow fourfold.
                            resample.ScaleX = xDim.Value / yDim.Value;
                            this.RunSubFunction(resample);
                            break;
                    }
                }
            }

            base.PostExecuteOverride();
        }

        /// <summary />
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // find input to base all other calculation on
            ImageAccessor referenceImageAccessor = ImageProcessingFunction.FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);
            // When no valid accessor is found, or the input has fewer than two dimensions, the
            // call returns without writing any output.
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
            // A 2D input is sent down the 3D path and handled as a single-slice stack.
            this.ExecuteImageAccessor3dArray(inputImageAccessor, outputImageAccessor);
        }

        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessor, ImageAccessor[] outputImageAccessor)
        {
            // The block mode has to be chosen before the base call, so that the base slices the
            // volume at right angles to the view direction. An unlisted ViewDirection keeps the
            // previous mode.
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

        protected override void PreExecute3d(BlockContext blockContext)
        {
            Int32Box outputBox = blockContext.OutputBox;
            // The output is always one slice deep, so every block writes to Z 0 of the output.
            outputBox.Z = 0;
            outputBox.Depth = 1;

            switch (this.ViewDirection)
            {
                case ViewDirection.Frontal:
                    break;
                case ViewDirection.Transverse:
                    // Frontal: the block's Z range becomes output rows. A block covering slices 10
                    // to 19 writes rows 10 to 19.
                    outputBox.Y = blockContext.InputBox.Z;
                    outputBox.Height = blockContext.InputBox.Depth;
                    break;
                case ViewDirection.Sagittal:
                    // Profile: the block's Z range becomes output columns in the same way.
                    outputBox.X = blockContext.InputBox.Z;
                    outputBox.Width = blockContext.InputBox.Depth;

                    break;
            }

            // The edited box is written back so that the base and Execute3d both work with the
            // output extent.
            blockContext.OutputBox = outputBox;

            base.PreExecute3d(blockContext);
        }

        /// <summary />
        protected override void Execute3d(CyriTix.Primitives.Image3d[] input3d, CyriTix.Primitives.Image3d[] output3d, BlockContext blockContext)
        {
            // Both output blocks are single-slice and Gray16 and are filled together by one
            // primitive call.
            output3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, 1, CyriTix.PixelType.Gray16, CyriTix.Primitives.Image3dBorder.Empty);
            output3d[1].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, 1, CyriTix.PixelType.Gray16, CyriTix.Primitives.Image3dBorder.Empty);

            // create primitive
            Zenlelio.Micro.Processing.Primitives.MaxContrastHeightmap3d primitive = this.GetPrimitive();
            primitive.ViewDirection = this.ViewDirection;
            // The primitive runs without a progress site, so progress is reported only by this
            // function after each block.
            primitive.ExecuteSite = null;
            primitive.Start = this.StartZ;
            primitive.Size = this.SizeZ;

            // run primitive
            primitive.Execute(input3d[0], output3d[0], output3d[1]);
            // Progress is reported after the block has finished, using the base's loop counters.
            this.ExecuteSite.SetProgress(this.CurrentLoopIndex, this.TotalLoopCount, "MaxContrastHeightMap");

            // set min max
            if (primitive.MinimumValue < this.minimumValue)
            {
                this.minimumValue = primitive.MinimumValue;
            }

            if (primitive.MaximumValue > this.maximumValue)
            {
                this.maximumValue = primitive.MaximumValue;
            }
        }

        private Primitives.MaxContrastHeightmap3d GetPrimitive()
        {
            // StartZ and SizeZ become the primitive's Start and Size, the same settings Execute3d
            // applies again before running it.
            return new Primitives.MaxContrastHeightmap3d()
            {
                ExecuteSite = this.ExecuteSite,
                ViewDirection = this.ViewDirection,
                Start = this.StartZ,
                Size = this.SizeZ
            };
        }
    }
}
