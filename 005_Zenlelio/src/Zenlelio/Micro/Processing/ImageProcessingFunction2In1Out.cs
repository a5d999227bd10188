/*
 * Adapts the array-based execution of ImageProcessingFunction to functions with two input images
 * and one output image. Input, Input2 and Output read and write slots 0 and 1 of InputImages and
 * slot 0 of OutputImages. ExecuteImageAccessor packs three accessors into arrays.
 * ExecuteImageAccessorArray unpacks them again and, by dimensionality, sends them to the 2d or 3d
 * wrapper, which repacks them for the per-dimension array execution. The array-typed Execute2d and
 * Execute3d overrides split image arrays into three-argument forms; a subclass must override
 * those, or their defaults throw.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// An abstract class representing an image processing function operating on two image input and one image output arrays.
    /// </summary>
    public abstract class ImageProcessingFunction2In1Out : ImageProcessingFunction
    {
        /// <summary>
        /// Gets or sets the primary input.
        /// </summary>
        /// <value>
        /// The input.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                // Slot 0 of InputImages backs the primary input and Input2 uses slot 1, so the two
                // properties never share a slot.
                return InputImages.GetItemSafe(0);
            }
            set
            {
                // OnPropertyChanged is raised only when SetItemSafe returns true.
                if (InputImages.SetItemSafe(0, value))
                    OnPropertyChanged("Input");
            }
        }

        /// <summary>
        /// This property is in the plain input-image category with argument 1, while Input has the
        /// primary-input category. Its value is kept at InputImages index 1.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.InputImage, 1)]
        public IImage Input2
        {
            get
            {
                return InputImages.GetItemSafe(1);
            }
            set
            {
                if (InputImages.SetItemSafe(1, value))
                    OnPropertyChanged("Input2");
            }
        }

        /// <summary>
        /// Gets or sets the primary output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                return OutputImages.GetItemSafe(0);
            }
            set
            {
                if (OutputImages.SetItemSafe(0, value))
                    OnPropertyChanged("Output");
            }
        }

        /// <summary>
        /// Execute the function without argument checking and primary image set-up.
        /// </summary>
        /// <param name="inputImageAccessor">The input image accessor.</param>
        /// <param name="inputImageAccessor2">The input image accessor 2.</param>
        /// <param name="outputImageAccessor">The output image accessor.</param>
        public virtual void ExecuteImageAccessor(ImageAccessor inputImageAccessor, ImageAccessor inputImageAccessor2, ImageAccessor outputImageAccessor)
        {
            // If the first input is null, the whole input array is null, even when
            // inputImageAccessor2 is set. A null second input with a non-null first input gives a
            // two-element array with a null entry.
            ImageAccessor[] inputArray = inputImageAccessor != null ? new ImageAccessor[] { inputImageAccessor, inputImageAccessor2 } : null;
            ImageAccessor[] outputArray = outputImageAccessor != null ? new ImageAccessor[] { outputImageAccessor } : null;

            ExecuteImageAccessorArray(inputArray, outputArray);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // The accessor returned here chooses the dimensional path below; when it is null,
            // nothing runs.
            ImageAccessor firstInputImageAccessor = FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);

            if (firstInputImageAccessor != null)
            {
                ImageAccessor inputImageAccessor = null,
                              inputImageAccessor2 = null,
                              outputImageAccessor = null;
                if (inputImageAccessorArray != null)
                {
                    int length = inputImageAccessorArray.Length;
                    // The length checks accept shorter arrays: a one-element input array leaves
                    // inputImageAccessor2 null.
                    inputImageAccessor = length > 0 ? inputImageAccessorArray[0] : null;
                    inputImageAccessor2 = length > 1 ? inputImageAccessorArray[1] : null;
                }
                if (outputImageAccessorArray != null)
                {
                    int length = outputImageAccessorArray.Length;
                    outputImageAccessor = length > 0 ? outputImageAccessorArray[0] : null;
                }

                // A dimensionality above 2 takes the 3d path and exactly 2 takes the 2d path.
                // Anything below 2 returns without processing.
                int dimCount = firstInputImageAccessor.Bounds.Dimensionality;

                if (dimCount > 2)
                {
                    ExecuteImageAccessor3d(inputImageAccessor, inputImageAccessor2, outputImageAccessor);
                }
                else if (dimCount == 2)
                {
                    ExecuteImageAccessor2d(inputImageAccessor, inputImageAccessor2, outputImageAccessor);
                }
            }
        }

        protected virtual void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor inputImageAccessor2, ImageAccessor outputImageAccessor)
        {
            // The three accessors are repacked with the same null rules as ExecuteImageAccessor. A
            // subclass can therefore override this three-argument form while the array-based 2d
            // execution stays in the base.
            ImageAccessor[] inputArray = inputImageAccessor != null ? new ImageAccessor[] { inputImageAccessor, inputImageAccessor2 } : null;
            ImageAccessor[] outputArray = outputImageAccessor != null ? new ImageAccessor[] { outputImageAccessor } : null;
            ExecuteImageAccessor2dArray(inputArray, outputArray);
        }

        protected virtual void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor inputImageAccessor2, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputArray = inputImageAccessor != null ? new ImageAccessor[] { inputImageAccessor, inputImageAccessor2 } : null;
            ImageAccessor[] outputArray = outputImageAccessor != null ? new ImageAccessor[] { outputImageAccessor } : null;
            ExecuteImageAccessor3dArray(inputArray, outputArray);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // A non-null inputs2d must hold at least two entries, because index 1 is read without
            // a length check. A null array gives null for both inputs, and a null outputs2d gives
            // a null output.
            Image2d input2d = inputs2d != null ? inputs2d[0] : null;
            Image2d input2d2 = inputs2d != null ? inputs2d[1] : null;
            Image2d output2d = outputs2d != null ? outputs2d[0] : null;

            Execute2d(input2d, input2d2, output2d, tileContext);
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
        {
            // The same two-entry rule applies to inputs3d. The BlockContext is passed through
            // unchanged to the typed overload.
            Image3d input3d = inputs3d != null ? inputs3d[0] : null;
            Image3d input3d2 = inputs3d != null ? inputs3d[1] : null;
            Image3d output3d = outputs3d != null ? outputs3d[0] : null;

            Execute3d(input3d, input3d2, output3d, tileContext);
        }

        /// <summary>
        /// This function has to be overridden to handle 2d images.
        /// </summary>
        protected virtual void Execute2d(Image2d input2d, Image2d input2d2, Image2d output2d, TileContext tileContext)
        {
            // This is reached whenever 2d processing runs on a subclass that does not override
            // this overload.
            throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }

        /// <summary>
        /// This function has to be overridden to handle 3d images.
        /// </summary>
        protected virtual void Execute3d(Image3d input3d, Image3d input3d2, Image3d output3d, BlockContext tileContext)
        {
            // Thrown for 3d data unless the subclass overrides this overload, even when its 2d
            // overload exists.
            throw new InvalidProgramException("Execute3d should have been overridden for 3d processing functions");
        }
    }

}
