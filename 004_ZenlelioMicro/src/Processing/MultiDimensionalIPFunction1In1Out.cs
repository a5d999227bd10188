/*
 * Base class for image functions with one input and one output, which may have more than two
 * dimensions. Input and Output map to slot 0 of the inherited image lists, and setting a changed
 * input calls OnInputChanged. ExecuteImageAccessorArray routes the work by channel mode and then
 * by dimensionality. Data with three or more dimensions goes to ExecuteImageAccessor3d, and 2D
 * data goes to ExecuteImageAccessor2d. The array overloads of Execute2d and Execute3d unpack the
 * first element and call single-image virtuals, which a derived class must override for the
 * dimensionality it handles.
 */
using System;
using System.Diagnostics.Contracts;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// represents multidimensional ip function with 1 input and 1 output image
    /// will execute entire input image and produce output image with the same dimensions (no matter how many channels or dimensions)
    /// </summary>
    public abstract class MultiDimensionalIPFunction1In1Out : MultiDimensionalIPFunction
    {
        #region Properties

        /// <summary>
        /// Input is exposed by image function 1 in 1 out
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get { return this.InputImages.GetItemSafe(0); }
            set
            {
                // OnInputChanged runs only when SetItemSafe returns true, so an assignment it does
                // not report as a change raises nothing.
                if (this.InputImages.SetItemSafe(0, value)) OnInputChanged();
            }
        }

        /// <summary>
        /// Output is exposed by image function 1 in 1 out
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return this.OutputImages.GetItemSafe(0); }
            set { this.OutputImages.SetItemSafe(0, value); }
        }

        #endregion

        #region Overrides

        #region Execute Functions

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // CopyChannel skips the dimension dispatch entirely: the first input and output
            // accessors are given to a CopyImageFlat sub-function, which is run through
            // RunSubFunction.
            if(ChannelProcessingMode == ChannelProcessingMode.CopyChannel)
            {
                CopyImageFlat copyImageFlat = new CopyImageFlat();
                copyImageFlat.Input = inputImageAccessorArray[0];
                copyImageFlat.Output = outputImageAccessorArray[0];
                this.RunSubFunction(copyImageFlat);
                return;
            }
            else if (ChannelProcessingMode == ChannelProcessingMode.SkipChannel)
            {
                // SkipChannel returns without touching the output.
                return;
            }

            // The accessor chosen here sets the dimensionality used for both the input and the
            // output.
            ImageAccessor imagetoExecute = ImageProcessingFunction.FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);

            // nothing todo may they are zero in size because of ROI is out of image bounds
            if (imagetoExecute == null) return;

            int dimension = imagetoExecute.Bounds.Dimensionality;

            // Three or more dimensions take the 3D path with only the first accessor of each
            // array, and a null array passes null on.
            if (dimension > 2)
            {
                ExecuteImageAccessor3d(inputImageAccessorArray == null ? null : inputImageAccessorArray[0],
                    outputImageAccessorArray == null ? null : outputImageAccessorArray[0]);
                return;
            }

            // Dimensionality below 2 matches neither branch, so such images are left unprocessed.
            if (dimension == 2)
            {
                // ProcessingDimension is forced to XY for the 2D call and then set back, so the
                // function's own setting is unchanged afterwards.
                var oldProcDim = ProcessingDimension;

                this.ProcessingDimension = ImageDimension.None;
                ExecuteImageAccessor2d(inputImageAccessorArray == null ? null : inputImageAccessorArray[0],
                  outputImageAccessorArray == null ? null : outputImageAccessorArray[0]);
                this.ProcessingDimension = oldProcDim;
            }
        }


        /// <summary>
        /// Unpacks only the first image of each array, passing null for a null array, and calls the
        /// single-image overload a derived class overrides.
        /// </summary>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            Image2d inputImageAccessor = (inputs2d == null) ? null : inputs2d[0];
            Image2d outputImageAccessor = (outputs2d == null) ? null : outputs2d[0];

            this.Execute2d(inputImageAccessor, outputImageAccessor, tileContext);
        }


        /// <summary>
        /// Same unpacking as Execute2d, applied to 3D blocks.
        /// </summary>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
        {
            Image3d inputImageAccessor = (inputs3d == null) ? null : inputs3d[0];
            Image3d outputImageAccessor = (outputs3d == null) ? null : outputs3d[0];

            Execute3d(inputImageAccessor, outputImageAccessor, tileContext);
        }

        #endregion

        #endregion

        #region Methods

        #region Event Handling

        /// <summary>
        /// Does nothing by default; it is called from the Input setter after a change.
        /// </summary>
        protected virtual void OnInputChanged()
        { }

        #endregion

        #region Execute Functions

        /// <summary>
        /// Throws unless overridden, so any function that reaches the 2D path must supply this
        /// overload.
        /// </summary>
        protected virtual void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }

        /// <summary>
        /// The 3D counterpart; any function that reaches the 3D path must override it.
        /// </summary>
        protected virtual void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
        {
            throw new InvalidProgramException("Execute3d should have been overridden for 3d processing functions");
        }

        /// <summary>
        /// Wraps each non-null accessor in a one-element array, or passes null, and re-enters the
        /// full dispatch, so channel mode and dimensionality are checked again.
        /// </summary>
        protected virtual void ExecuteImageAccessor(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputImageAccessorArray = (null != inputImageAccessor) ? new ImageAccessor[] { inputImageAccessor } : null;
            ImageAccessor[] outputImageAccessorArray = (null != outputImageAccessor) ? new ImageAccessor[] { outputImageAccessor } : null;
            ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Same wrapping, but goes straight to the 2D array path without any dimension check.
        /// </summary>
        protected virtual void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputImageAccessorArray = (null != inputImageAccessor) ? new ImageAccessor[] { inputImageAccessor } : null;
            ImageAccessor[] outputImageAccessorArray = (null != outputImageAccessor) ? new ImageAccessor[] { outputImageAccessor } : null;
            ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Same wrapping, for the 3D array path.
        /// </summary>
        protected virtual void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputImageAccessorArray = (null != inputImageAccessor) ? new ImageAccessor[] { inputImageAccessor } : null;
            ImageAccessor[] outputImageAccessorArray = (null != outputImageAccessor) ? new ImageAccessor[] { outputImageAccessor } : null;
            ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        #endregion

        #endregion
    }
}
