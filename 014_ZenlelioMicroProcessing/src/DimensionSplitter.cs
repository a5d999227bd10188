/*
 * Runs an image-processing step on each subset of a multi-dimensional image, split along a
 * registration dimension. PreExecuteOverride checks the settings, resets the cached state and
 * records where the registration dimension starts. The two subset-accessor overrides build 4D
 * accessor collections and cache the first collection of each. ExecuteCore then splits every
 * cached subset into 2D planes or 3D blocks and passes them to ExecuteImageAccessorCollection,
 * which derived classes may override. UpdateRegisterDimensionMetadata keeps the dimension choices
 * and their visibility in line with the first input image.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public abstract partial class DimensionSplitter : MultiDimensionalIPFunction
    {
        /// <summary>
        /// Set only by the fixed-dimension constructor; it blocks the RegisterDimension setter and
        /// the automatic choice in UpdateRegisterDimensionMetadata.
        /// </summary>
        readonly bool useFixedRegisterDimension;
        /// <summary>
        /// Exists only while ExecuteCore runs and is cleared in its finally block, so progress
        /// falls back to the base value outside execution.
        /// </summary>
        ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// Hold the first collection returned by the subset-accessor overrides and are reset to
        /// null in PreExecuteOverride; SubSetCount and ExecuteCore read them.
        /// </summary>
        ImageAccessorCollection inputImages, outputImages;
        ImageDimension registerDimension;
        /// <summary>
        /// Cleared before each subset call and set by the default ExecuteImageAccessorCollection,
        /// so composer progress is reported only when that default runs.
        /// </summary>
        bool usesOwnImplementation;
        int registerDimensionOffset;

        protected DimensionSplitter()
        {
            // The entry must exist before UpdateRegisterDimensionMetadata, which indexes
            // Metadata["RegisterDimension"] directly.
            Metadata.Add(new FunctionPropertyMetadata("RegisterDimension", new MetadataListItemCollection()));
            Metadata["RegisterDimension"].Text = Localizer.Instance.GetString("Registration_RegisterDimension", "RegisterDimension");
            UpdateRegisterDimensionMetadata();
        }
        protected DimensionSplitter(ImageDimension fixedRegisterDimension)
        {
            Metadata.Add(new FunctionPropertyMetadata("RegisterDimension", new MetadataListItemCollection()));
            Metadata["RegisterDimension"].Text = Localizer.Instance.GetString("Registration_RegisterDimension", "RegisterDimension");
            this.registerDimension = fixedRegisterDimension;
            // Set before the metadata update so the update keeps the fixed dimension instead of
            // choosing the first listed one.
            this.useFixedRegisterDimension = true;
            UpdateRegisterDimensionMetadata();
        }


        public bool SubblockStitching
        {
            get;
            set;
        }

        public virtual ImageDimension RegisterDimension
        {
            get { return registerDimension; }
            set
            {
                // When the dimension is fixed, assignments are silently ignored.
                if (!useFixedRegisterDimension && registerDimension != value)
                {
                    registerDimension = value;
                }
            }
        }




        /// <summary>Gets the input subset image accessors.</summary>
        /// <value>The input subset image accessors.</value>
        protected ImageAccessorCollection InputImageAccessors
        {
            get { return inputImages; }
        }

        /// <summary>Gets the output subset image accessors.</summary>
        /// <value>The output subset image accessors.</value>
        protected ImageAccessorCollection OutputImageAccessors
        {
            get { return outputImages; }
        }

        protected int RegisterDimensionOffset
        {
            get { return registerDimensionOffset; }
        }

        protected bool UseFixedRegisterDimension
        {
            get { return useFixedRegisterDimension; }
        }

        protected int SubSetCount
        {
            // A null collection counts as zero, so 3 input subsets with no output give 3.
            get { return Math.Max(inputImages != null ? inputImages.Count : 0, outputImages != null ? outputImages.Count : 0); }
        }

        public override void UpdateMetadata()
        {
            UpdateRegisterDimensionMetadata();
            base.UpdateMetadata();
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Copied to a local because ExecuteCore's finally block may null the field between the
            // check and the call.
            var composer = this.composer;
            var pi = base.GetProgressInfo();
            if (composer != null && usesOwnImplementation)
            {
                return composer.GetProgressInfo(pi);
            }
            return pi;
        }

        protected override void PreExecuteOverride()
        {
            // Splitting along the dimension being processed is rejected, except when both are
            // Unknown.
            if (UsedImageDimension == RegisterDimension && UsedImageDimension != ImageDimension.None)
            {
                var error = Localizer.Instance.GetStringFormat("DimensionSplitter_RegisterDimensionError", "RegisterDimension and Dimension3rd are both {0}.", MetadataListItem.ForEnum(RegisterDimension).Text);
                throw new ImageProcessingParameterException("RegisterDimension", Name, error);
            }
            inputImages = outputImages = null;
            // One loop for the whole run, starting at index zero.
            TotalLoopCount = 1;
            CurrentLoopIndex = 0;
            var image = InputImages[0];
            SubsetBounds bounds = image == null ? null : image.Bounds;
            // The start of the first input's bounds along the registration dimension, or 0 when
            // there is no image or no bounds.
            registerDimensionOffset = bounds == null ? 0 : bounds.GetStart(registerDimension);
            base.PreExecuteOverride();
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
        {
            if (InputImages.Count == 0) return null;
            var image = InputImages[0] as ImageDocument;
            if (image != null)
            {
                // Without valid X and Y bounds, null is returned, so inputImages stays as
                // PreExecuteOverride left it and no subsets are processed.
                if (!image.Bounds.ValidX || !image.Bounds.ValidY)
                {
                    outputImages = null;
                    return null;
                }
            }

            var ios = base.GetInputSubsetImageAccessors();
            // Each subset matches the others along registerDimension; only the first collection is
            // cached in inputImages.
            ios = CreateImageAccessors4d(ios, UsedImageDimension, registerDimension, ImageSubsetSplitMode.MatchingSubset, false);
            inputImages = ios == null ? null : ios[0];
            return ios;
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
        {
            if (OutputImages.Count == 0) return null;
            var image = OutputImages[0] as ImageDocument;
            if (image != null)
            {
                if (!image.Bounds.ValidX || !image.Bounds.ValidY)
                {
                    outputImages = null;
                    return null;
                }
            }
            var ios = base.GetOutputSubsetImageAccessors();
            ios = CreateImageAccessors4d(ios, UsedImageDimension, registerDimension, ImageSubsetSplitMode.MatchingSubset, false);
            outputImages = ios == null ? null : ios[0];
            return ios;
        }

        protected override void ExecuteCore()
        {
            // The count is read once, before the composer is created, from the cached input and
            // output collections.
            var inputCount = SubSetCount;
            composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                for (var subsetIndex = 0; subsetIndex < inputCount; subsetIndex++)
                {
                    ImageAccessorCollection input, output;
                    // An Unknown processing dimension means work on 2D planes; otherwise each
                    // subset is split into 3D blocks along registerDimension.
                    if (ProcessingDimension == ImageDimension.None)
                    {
                        if (SubblockStitching)
                        {
                            input = inputImages == null ? null : inputImages[subsetIndex].Split2dBySubBlocks(inputImages[subsetIndex].Bounds, 1.0, 0.01);
                            if (input != null && input.Count < 1)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            //Dimension2-D
                            input = inputImages == null ? null : inputImages[subsetIndex].Split2d();
                        }
                        // Output is always split plane-wise here, even when input uses sub-block
                        // stitching.
                        output = outputImages == null ? null : outputImages[subsetIndex].Split2d();
                    }//Dimension3-D
                    else
                    {
                        ImageDimension[] registerDimensions = { registerDimension };
                        input = inputImages == null ? null : inputImages[subsetIndex].Split3d(0, null, registerDimensions, false);
                        output = outputImages == null ? null : outputImages[subsetIndex].Split3d(0, null, registerDimensions, false);
                    }
                    // Reset before each call, so an override that does not call the base method
                    // leaves progress to the base class.
                    usesOwnImplementation = false;
                    ExecuteImageAccessorCollection(input, output);
                    // Clears the accessor the default implementation left set.
                    this.CurrentImageAccessor = null;
                }
            }
            finally
            {
                this.composer = null;
            }
        }

        protected virtual void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            // In case the derived class does not implement this function
            usesOwnImplementation = true;
            // Spreads one unit of progress evenly: 2 subsets of 5 pieces each give 1.0 / (2 * 5) =
            // 0.1 per piece.
            double weight = 1.0 / (SubSetCount * inputSubset.Count);
            for (var i = 0; i < inputSubset.Count; i++)
            {
                CurrentImageAccessor = inputSubset[i];
                var input = new[] { inputSubset[i] };
                // Clamped so that with fewer output pieces the extra inputs reuse the last one: i
                // = 3 with one output piece gives index 0.
                var output = outputSubset == null ? null : new[] { outputSubset[Math.Min(i, outputSubset.Count - 1)] };
                composer.ExecuteImageAccessorArray(input, output, weight);
            }
        }




        protected override void SetDimension3rd()
        {
            // Dimension3rd is saved and restored around the base call so the base call cannot
            // change the user's choice.
            var d = Dimension3rd;
            base.SetDimension3rd();
            Dimension3rd = d;
            UpdateRegisterDimensionMetadata();

            // The defaults follow the values after the metadata update.
            Metadata["Dimension3rd"].DefaultValue = Dimension3rd;
            Metadata["RegisterDimension"].DefaultValue = RegisterDimension;
        }

        protected void UpdateRegisterDimensionMetadata()
        {
            // Both settings are hidden when there is no input or the first input is not an
            // ImageDocument.
            if (InputImages.Count == 0 || !(InputImages[0] is ImageDocument))
            {
                Metadata["Dimension3rd"].Visibility = Visibility.Collapsed;
                Metadata["RegisterDimension"].Visibility = Visibility.Collapsed;
            }
            else
            {
                SubsetBounds bounds = InputImages[0].Bounds;
                var md3rd = (MetadataListItemCollection)Metadata["Dimension3rd"].ValueMetadata;
                // For images with fewer than 3 dimensions, a selection of the second of two
                // choices falls back to the first.
                if (md3rd != null && md3rd.Count == 2 && bounds.Dimensionality < 3 && Dimension3rd.ToString() == md3rd[1].Value.ToString())
                {
                    Dimension3rd = (ThirdProcessingDimension)md3rd[0].Value;
                }
                var metadata = (MetadataListItemCollection)Metadata["RegisterDimension"].ValueMetadata;
                // The choices are the contained dimensions other than the processed one with at
                // least 2 entries; a dimension of size 1 is left out.
                var dims = (from dim in bounds.GetContainedDimensions(false).Where(dim => dim != UsedImageDimension && bounds.GetSize(dim) >= 2) select dim).ToArray();
                // The list is rebuilt only when the choices change, so unchanged items stay in
                // place.
                if (!dims.SequenceEqual(metadata.Select(m => (ImageDimension)m.Value)))
                {
                    metadata.Clear();
                    foreach (var dim in dims)
                        metadata.Add(new MetadataListItem(dim, dim.ToString()));
                }



                if (metadata.Count > 0 && !useFixedRegisterDimension)
                {
                    // A registration dimension missing from the new list is replaced by the first
                    // choice.
                    if (metadata.All(item => registerDimension != (ImageDimension)item.Value))
                        registerDimension = (ImageDimension)metadata[0].Value;
                }
                else if (md3rd != null && md3rd.Count > 0 && UsedImageDimension == registerDimension && Dimension3rd != ThirdProcessingDimension.None)
                {
                    // With no choice left or a fixed dimension that equals the processed one,
                    // Dimension3rd falls back to its first option and SetDimension3rd reapplies
                    // it.
                    Dimension3rd = (ThirdProcessingDimension)md3rd[0].Value;
                    SetDimension3rd();
                }
                // Dimension3rd is hidden when the only option is None or there are none.
                var isSingleNone = md3rd == null || md3rd.Count == 0 || (md3rd.Count == 1 && ((ThirdProcessingDimension)md3rd[0].Value).Equals(ThirdProcessingDimension.None));
                Metadata["Dimension3rd"].Visibility = isSingleNone ? Visibility.Collapsed : Visibility.Visible;
                Metadata["RegisterDimension"].Visibility = registerDimension == ImageDimension.None ? Visibility.Collapsed : Visibility.Visible;
            }

        }

    }
}
