namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// This class may be derived from to implement a image processing function with common properties Input and Output.
    /// In contrast to the ImageProcessingFunction class the ImageProcessingFunction1In1Out class has a fixed number of inputs and ouputs.
    /// </summary>
    public abstract class ImageProcessingFunction1In1Out : ImageProcessingFunction
    {
        /// <summary>
        /// Both default to true. The two-argument constructor lets a subclass run with either slot
        /// empty.
        /// </summary>
        private bool inputRequired = true;
        private bool outputRequired = true;

        protected ImageProcessingFunction1In1Out()
        {
        }

        protected ImageProcessingFunction1In1Out(bool inputRequired, bool outputRequired)
        {
            this.inputRequired = inputRequired;
            this.outputRequired = outputRequired;
        }

        ///<summary>
        ///Gets/Sets the primary Input image.
        ///</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public virtual IImage Input
        {
            // Slot 0 of InputImages backs this property.
            get { return InputImages.GetItemSafe(0); }

            // OnInputChanged is raised only when SetItemSafe reports a change, so assigning the
            // same value raises nothing.
            set { if (InputImages.SetItemSafe(0, value)) OnInputChanged(); }
        }

        ///<summary>
        ///Gets/Sets the primary Output image.
        ///</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public virtual IImage Output
        {
            get { return OutputImages.GetItemSafe(0); }

            set { if (OutputImages.SetItemSafe(0, value)) OnOutputChanged(); }
        }

        /// <summary>
        /// Inserts code to be executed before the ImageProcessingFunctions.ExecuteCore method invocation.
        /// </summary>
        /// <remarks>Implements "Template Method" pattern.</remarks>
        protected override void PreExecuteOverride()
        {
            // Checked before base.PreExecuteOverride, so a missing image fails before any base
            // preparation runs.
            if (inputRequired && Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            if (outputRequired && Output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(Name);
            }

            base.PreExecuteOverride();
        }

        ///<summary>
        ///Invoked whenever the property Input changes value.
        ///</summary>
        protected virtual void OnInputChanged()
        {
            OnPropertyChanged("Input");
        }

        ///<summary>
        ///Invoked whenever the property Output changes value.
        ///</summary>
        protected virtual void OnOutputChanged()
        {
            OnPropertyChanged("Output");
        }


        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // If neither array yields a valid accessor, nothing runs and no exception is thrown.
            ImageAccessor accessor = FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);
            if (accessor != null)
            {
                ImageAccessor input = null;
                ImageAccessor output = null;
                int length1;
                if (inputImageAccessorArray != null)
                {
                    length1 = inputImageAccessorArray.Length;
                    // An empty or null array gives a null input, and the 2d or 3d path must handle
                    // that.
                    input = length1 > 0 ? inputImageAccessorArray[0] : null;
                }
                int length2;
                if (outputImageAccessorArray != null)
                {
                    length2 = outputImageAccessorArray.Length;
                    output = length2 > 0 ? outputImageAccessorArray[0] : output;
                }

                // Dimensionality decides the path: above 2 goes 3d, exactly 2 goes 2d, and below 2
                // is skipped silently.
                if (accessor.Bounds.Dimensionality > 2)
                {
                    ExecuteImageAccessor3d(input, output);
                }
                else if (accessor.Bounds.Dimensionality == 2)
                {
                    ExecuteImageAccessor2d(input, output);
                }
            }
        }

        ///<summary>
        ///Execution code for function using ImageAccessor.
        ///</summary>
        ///<param name="inputImageAccessor">The image accessor for the input image.</param>
        ///<param name="outputImageAccessor">The image accessor for the output image.</param>
        protected virtual void ExecuteImageAccessor(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Wrapping a single accessor lets the array dispatch pick the 2d or 3d path. Null
            // stays null rather than becoming an empty array.
            ImageAccessor[] inputImageAccessorArray = inputImageAccessor == null ? null : new[] { inputImageAccessor };
            ImageAccessor[] outputImageAccessorArray = outputImageAccessor == null ? null : new[] { outputImageAccessor };
            ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        ///<summary>
        ///Execution code for 2d functions using ImageAccessor.
        ///</summary>
        ///<param name="inputImageAccessor">The accessor for the input image.</param>
        ///<param name="outputImageAccessor">The accessor for the output image.</param>
        protected virtual void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputImageAccessorArray = inputImageAccessor == null ? null : new[] { inputImageAccessor };
            ImageAccessor[] outputImageAccessorArray = outputImageAccessor == null ? null : new[] { outputImageAccessor };
            ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Execution code for 3d functions using ImageAccessor.
        /// </summary>
        /// <param name="inputImageAccessor">The accessor for the input image.</param>
        /// <param name="outputImageAccessor">The accessor for the output image.</param>
        protected virtual void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor[] inputImageAccessorArray = inputImageAccessor == null ? null : new[] { inputImageAccessor };
            ImageAccessor[] outputImageAccessorArray = outputImageAccessor == null ? null : new[] { outputImageAccessor };
            ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Only element 0 is used. A non-null but empty array throws IndexOutOfRangeException.
            Image2d input2d = inputs2d != null ? inputs2d[0] : null;
            Image2d output2d = outputs2d != null ? outputs2d[0] : null;

            Execute2d(input2d, output2d, tileContext);
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
        {
            Image3d input3d = inputs3d != null ? inputs3d[0] : null;
            Image3d output3d = outputs3d != null ? outputs3d[0] : null;

            Execute3d(input3d, output3d, tileContext);
        }

        /// <summary>
        /// Execution code for 2d functions.
        /// </summary>
        /// <param name="input2d">The 2d image for input.</param>
        /// <param name="output2d">The 2d image for output.</param>
        /// <param name="tileContext">The Tile that is currently being processed.</param>
        protected virtual void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // Throws unless a subclass that runs 2d images overrides it.
            throw new System.InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }

        /// <summary>
        /// Execution code for 3d functions.
        /// </summary>
        /// <param name="input3d">The 3d input image for processing.</param>
        /// <param name="output3d">The 3d output image for processing.</param>
        protected virtual void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
        {
            throw new System.InvalidProgramException("Execute3d should have been overridden for 3d processing functions");
        }
        

        protected override void Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
        {
            // This array overload always throws, so the single-accessor path must go through
            // ExecuteImageAccessor2d instead.
            throw new System.InvalidProgramException("Execute2d should have been overridden for 3d processing functions");
        }

        /// <summary>
        /// Execution code for 2d functions using the ImageAccessor class.
        /// </summary>
        /// <param name="input2d">The accessor for input images.</param>
        /// <param name="output2d">The accessor for output images.</param>
        /// <param name="tileContext">The Tile that is currently being processed.</param>
        protected virtual void Execute2d(ImageAccessor input2d, Image2d output2d, TileContext tileContext)
        {
            throw new System.InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }
    }
}
