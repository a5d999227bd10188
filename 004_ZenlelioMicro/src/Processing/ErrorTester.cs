/*
 * Provides a test function that copies its single input to its output and throws an
 * ImageProcessingException at one selectable stage of the processing pipeline. Every override
 * first calls ThrowError with its own stage and then defers to the normal behaviour, so only the
 * stage chosen in ErrorLocation fails and ErrorLocation.None never throws. Width and Height can
 * resize the output document, and StartX and StartY offset where input tiles are read. When the
 * output ends up larger than the input, a flag set during output initialization makes each 2d tile
 * be zero-filled before the copy.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.BatchProcessing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{

	/// <summary>
	/// <para>Used for testing the behavior of function exceptions and aborts.</para>
	/// <para>The <see cref="ErrorTester"/> copies image 1:1 and simulates an error in its processing. The
	/// error location can be defined by the <see cref="ErrorLocation"/> property.</para>
	/// <para>After that, the function does a simple copy on the image, so it is still usable from here.</para>
	/// <para>Also used for testing preprocessing image size changes via the <see cref="Width"/> and <see cref="Height"/> properties.</para>
	/// </summary>
	/// <remarks>
	/// <para>This can be very useful for testing RunTime Behaviour when exceptions are thrown inside the function. Apart from that,
	/// the function framework seems to have a problem with image sizes changing from pre- to postprocessing step, throwing some argument exceptions.
	/// I hope, this function helps finding the problem.</para>
	/// </remarks>
	[Function("ErrorTester", "Throws an error in any of the various image processing function overrides.")]
	public class ErrorTester : ImageProcessingFunction1In1Out, IBatchableFunction, IXPersistable
	{
		#region Fields

		/// <summary>
		/// Set by InitializeOutputImageDocumentOverride and read by the per-tile Execute2d, so the
		/// output document must be initialized before any tile runs. It is true when the output is
		/// wider or taller than the input.
		/// </summary>
		bool needsClearing = false;
		/// <summary>
		/// Backing value for DummyProperty. It changes only when the setter's error check does not
		/// throw.
		/// </summary>
		bool dummyProperty = false;
		#endregion

		#region Constructor


		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorTester"/> class.
		/// </summary>
		public ErrorTester()
		{
			// -1 means keep the input's size. InitializeOutputImageDocumentOverride and
			// PreExecute2d apply Width and Height only when they are greater than zero.
			this.Width = -1;
			this.Height = -1;

			// Tiles are requested without overlap. PreExecute2d then shifts and clips each tile's
			// input rectangle by StartX, StartY, Width and Height.
			this.TileMode = Image2dTileMode.NonOverlapping;

			// Lists every ErrorLocation value as a selectable choice with None as the default, so
			// any stage can be picked from the function's parameter metadata.
			this.Metadata.Add(new FunctionPropertyMetadata("ErrorLocation", MetadataListItemCollection.ForEnum(typeof(ErrorLocation)), ErrorLocation.None));
			MetadataListItemCollection items;
			items = new MetadataListItemCollection() {
					new MetadataListItem(false, "foo"),
					new MetadataListItem(true, "bar")
			};
			// DummyProperty is offered as two labelled choices for false and true, defaulting to
			// false. Picking the other choice is a change of value and runs the setter's error
			// check.
			this.Metadata.Add(new FunctionPropertyMetadata("DummyProperty", items, false));
			items = new MetadataListItemCollection() {
					new MetadataListItem(false, "No"),
					new MetadataListItem(true,  "Yes")
			};
			// Is3D is offered as No or Yes, defaulting to false, which means 2d processing.
			this.Metadata.Add(new FunctionPropertyMetadata("Is3D", items, false));
		}

		#endregion

		#region Properties


		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		[FunctionProperty]
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		[FunctionProperty]
		public int Height { get; set; }

		/// <summary>
		/// Gets or sets the start x position.
		/// </summary>
		[FunctionProperty]
		public int StartX { get; set; }

		/// <summary>
		/// Gets or sets the start y position.
		/// </summary>
		[FunctionProperty]
		public int StartY { get; set; }

		/// <summary>
		/// Defines the point during image processing at which the <see cref="ErrorTester"/> will simulate an exception.
		/// </summary>
		/// <value>The error location.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public ErrorLocation ErrorLocation { get; set; }

		/// <summary>
		/// Defines whether the results should be computed in 3d. This affects all methods involved in 3d executions.
		/// </summary>
		/// <value><c>true</c> if [3 d execution]; otherwise, <c>false</c>.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public bool Is3D {
			get {
				// Any processing dimension other than None counts as 3d. A dimension set elsewhere
				// to something other than Z still makes this return true.
				return this.ProcessingDimension != ImageDimension.None; // returns true if other than 2d.
			}
			set {
				// true selects Z as the processing dimension and false resets it to None, so
				// setting false after true returns to 2d execution.
				this.ProcessingDimension = value ? ImageDimension.Z : ImageDimension.None; // use 3d
			}
		}

		/// <summary>
		/// Gets or sets a dummy property that allows setting it to false or true.
		/// If set to a different value than before, an error is simulated.
		/// </summary>
		/// <value><c>true</c> if [simulate con exception]; otherwise, <c>false</c>.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public bool DummyProperty {
			get {
				return this.dummyProperty;
			}
			set {
				// Only a real change runs the check, so assigning the current value never throws.
				// The field is updated after ThrowError. When ErrorLocation is PropertySetter, the
				// change is therefore rejected and the old value stays.
				if (this.dummyProperty != value) {
					this.ThrowError(ErrorLocation.PropertySetter);
					this.dummyProperty = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the reference to the context of a specific sample.
		/// </summary>
		/// <value>The reference to the context  of a sample.</value>
		public IBatchInfoBlock BatchContext { get; set; }

		/// <summary>
		/// Gets the last consistency info that has been checked.
		/// </summary>
		/// <value>The last consistency info that has been checked.</value>
		public IConsistencyInfo ConsistencyInfo { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Check if the function, and its parameters are consistent and can be run
		/// later on by itself, or as a part of the batch process.
		/// </summary>
		/// <remarks>
		/// Every function should implement this method.
		/// </remarks>
		/// <returns>The consistency info.</returns>
		public IConsistencyInfo CheckConsistency()
		{
			// Always returns an info with no issues, so a consistency check never blocks this
			// function.
			return new ConsistencyInfoGeneral();
		}

		/// <summary>
		/// This method needs to be implemented to store and restore all properties from the batch framework.
		/// So settings can be save and then restored later on.
		/// </summary>
		/// <param name="parameters">A storage to put the settings into, or load them back from.</param>
		/// <returns>A bool indicating if anything is to be serialized.</returns>
		public bool MergeAndApplyParameters(IXStorage parameters)
		{
			// No parameter is read from the storage, and the result is always true.
			return true;
		}

		/// <summary>
		/// Duplicate the current function with all the settings.
		/// this deep copy like operator works different for file refernces which can optionally be copied or not.
		/// </summary>
		/// <param name="targetFunction">Target function.</param>
		/// <param name="copyInputImagesReference">If set to true, the inputImages field will be copied, else it will remain null.</param>
		/// <param name="copyOutputImagesReference">If set to true, the outputImages field will be copied, else it will remain null.</param>
		public override void CloneParameters(ImageProcessingFunction targetFunction, bool copyInputImagesReference = true, bool copyOutputImagesReference = false)
		{
			// The error check comes before the base call. When CloneParameters is the chosen
			// location, the target function receives no parameters at all.
			this.ThrowError(ErrorLocation.CloneParameters);
			base.CloneParameters(targetFunction, copyInputImagesReference, copyOutputImagesReference);
		}

		/// <summary>
		/// Determines whether the pixel type of the input images are supported for execution.
		/// </summary>
		/// <param name="pixelType">The pixel type to test.</param>
		/// <returns>Returns true if pixel type is supported, otherwise false.</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			this.ThrowError(ErrorLocation.SupportsInputPixelType);
			// Pixel-type support is taken from a new Copy2d, so this function accepts exactly the
			// types the copy primitive accepts. The error check runs before that query.
			return new Copy2d().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// Called to notify this primitive to change a certain display setting to a certain value.
		/// </summary>
		/// <param name="displaySetting">The display setting.</param>
		protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
		{
			this.ThrowError(ErrorLocation.ChangeDisplaySetting);
			// As in every override here, the base step runs only when this stage is not the
			// selected error location.
			base.ChangeDisplaySetting(displaySetting);
		}

		/// <summary>
		/// Compares parameter values of the current function in the array with an external set.
		/// </summary>
		/// <param name="par1">The current function parameters.</param>
		/// <param name="par2">The parameters to compare with.</param>
		/// <returns>true if one parameter differs.</returns>
		protected override bool CompareParameterValues(string[] par1, string[] par2)
		{
			this.ThrowError(ErrorLocation.CompareParameterValues);
			// Returns the base comparison unchanged when no error is raised.
			return base.CompareParameterValues(par1, par2);
		}

		/// <summary>
		/// 2d array based work method.
		/// </summary>
		/// <param name="inputs2d">Input set of 2d images to work with.</param>
		/// <param name="outputs2d">Output set of 2d images to work with.</param>
		/// <param name="tileContext">Context containing information about the current block. Use this to find out how the tile overlaps the image and so on.</param>
		protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
		{
			// All four Execute2d overloads check the same Execute2d location. One setting makes
			// whichever overload the framework calls fail.
			this.ThrowError(ErrorLocation.Execute2d);
			base.Execute2d(inputs2d, outputs2d, tileContext);
		}

		/// <summary>
		/// 2d accessor based work method.
		/// </summary>
		/// <param name="input2d">Input 2d images accessor to work with.</param>
		/// <param name="output2d">Output 2d images accessor to work with.</param>
		/// <param name="tileContext">Context containing information about the current block. Use this to find out how the tile overlaps the image and so on.</param>
		protected override void Execute2d(ImageAccessor input2d, Image2d output2d, TileContext tileContext)
		{
			// Same location as the array overload. The base handles the accessor-to-image call
			// when no error is raised.
			this.ThrowError(ErrorLocation.Execute2d);
			base.Execute2d(input2d, output2d, tileContext);
		}

		/// <summary>
		/// 2d accessors based work method.
		/// </summary>
		/// <param name="inputs2d">Input 2d images accessors to work with.</param>
		/// <param name="outputs2d">Output 2d images accessors to work with.</param>
		/// <param name="tileContext">Context containing information about the current block. Use this to find out how the tile overlaps the image and so on.</param>
		protected override void Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
		{
			// Same Execute2d location again. The accessor-array case is delegated to the base when
			// the check passes.
			this.ThrowError(ErrorLocation.Execute2d);
			base.Execute2d(inputs2d, outputs2d, tileContext);
		}

		/// <summary>
		/// 3d image based work method.
		/// </summary>
		/// <param name="input3d">Input 3d image to work with.</param>
		/// <param name="output3d">Output 3d image to work with.</param>
		/// <param name="tileContext">Context containing information about the current block. Use this to find out how the block overlaps the image and so on.</param>
		protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
		{
			this.ThrowError(ErrorLocation.Execute3d);
		}

		/// <summary>
		/// 3d array on images based work method.
		/// </summary>
		/// <param name="inputs3d">Input set of 3d image to work with.</param>
		/// <param name="outputs3d">Output set of 3d image to work with.</param>
		/// <param name="tileContext">Context containing information about the current block. Use this to find out how the block overlaps the image and so on.</param>
		protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
		{
			// Shares the Execute3d location with the single-image overload, then delegates the
			// array case to the base.
			this.ThrowError(ErrorLocation.Execute3d);
			base.Execute3d(inputs3d, outputs3d, tileContext);
		}

		/// <summary>
		/// The main function execution method.
		/// </summary>
		protected override void ExecuteCore()
		{
			// The check comes before the base call, so none of the base ExecuteCore work runs when
			// ExecuteCore is the selected location.
			this.ThrowError(ErrorLocation.ExecuteCore);
			base.ExecuteCore();
		}

		/// <summary>
		/// 2d and 3d single input single output work method.
		/// </summary>
		/// <param name="inputImageAccessor">Input image accessor to work with.</param>
		/// <param name="outputImageAccessor">Output image accessor to work with.</param>
		protected override void ExecuteImageAccessor(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// The generic single-accessor path fails on ExecuteImageAccessor. Otherwise it is
			// handled entirely by the base.
			this.ThrowError(ErrorLocation.ExecuteImageAccessor);
			base.ExecuteImageAccessor(inputImageAccessor, outputImageAccessor);
		}

		/// <summary>
		/// 2d single input single output work method.
		/// </summary>
		/// <param name="inputImageAccessor">Input 2d image accessor to work with.</param>
		/// <param name="outputImageAccessor">Output 2d image accessor to work with.</param>
		protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// The 2d single-accessor path checks its own location, separate from Execute2d, before
			// delegating.
			this.ThrowError(ErrorLocation.ExecuteImageAccessor2d);
			base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
		}

		/// <summary>
		/// 2d multiple input multiple output work method.
		/// </summary>
		/// <param name="inputImageAccessorArray">The input 2d image accessor array to work with.</param>
		/// <param name="outputImageAccessorArray">The output 2d image accessor array to work with.</param>
		protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// The 2d accessor-array path has its own location, so it can fail while the
			// single-accessor path still runs.
			this.ThrowError(ErrorLocation.ExecuteImageAccessor2dArray);
			base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
		}

		/// <summary>
		/// 3d data single input single output work method.
		/// </summary>
		/// <param name="inputImageAccessor">The input 3d image accessor to work with.</param>
		/// <param name="outputImageAccessor">The output 3d image accessor to work with.</param>
		protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// The 3d single-accessor path checks ExecuteImageAccessor3d, independent of the
			// Execute3d location.
			this.ThrowError(ErrorLocation.ExecuteImageAccessor3d);
			base.ExecuteImageAccessor3d(inputImageAccessor, outputImageAccessor);
		}

		/// <summary>
		/// 3d data  multiple input multiple output work method.
		/// </summary>
		/// <param name="inputImageAccessorArray">The input 3d image accessor array to work with.</param>
		/// <param name="outputImageAccessorArray">The output 3d image accessor array to work with.</param>
		protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// The 3d accessor-array path checks ExecuteImageAccessor3dArray before delegating to
			// the base.
			this.ThrowError(ErrorLocation.ExecuteImageAccessor3dArray);
			base.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
		}

		/// <summary>
		/// Multi input/output work method.
		/// </summary>
		/// <param name="inputImageAccessorArray">The input image accessor array to work with.</param>
		/// <param name="outputImageAccessorArray">The output image accessor array to work with.</param>
		protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// The mixed multi-accessor path checks ExecuteImageAccessorArray before delegating to
			// the base.
			this.ThrowError(ErrorLocation.ExecuteImageAccessorArray);
			base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
		}

		/// <summary>
		/// To deliver the information about the borders to this function that is required.
		/// </summary>
		/// <returns>The required 2d border.</returns>
		protected override Image2dBorder GetBorder2d()
		{
			// The border comes from the base unchanged, so this function asks for no extra 2d
			// border beyond the default.
			this.ThrowError(ErrorLocation.GetBorder2d);
			return base.GetBorder2d();
		}

		/// <summary>
		/// To deliver the information about the borders to this function that is required.
		/// </summary>
		/// <returns>The required 3d border.</returns>
		protected override Image3dBorder GetBorder3d()
		{
			// The 3d border likewise comes from the base after the GetBorder3d check.
			this.ThrowError(ErrorLocation.GetBorder3d);
			return base.GetBorder3d();
		}

		/// <summary>
		/// Delivers subsets of the input image accessors to this function that is required.
		/// </summary>
		/// <returns>image accessor subsets of the input to the function.</returns>
		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
		{
			// Input accessor subsets are the base's, returned only when this location is not
			// selected.
			this.ThrowError(ErrorLocation.GetInputSubsetImageAccessors);
			return base.GetInputSubsetImageAccessors();
		}

		/// <summary>
		/// Delivers subsets of the output image accessors to this function that is required.
		/// </summary>
		/// <returns>image accessor subsets of the output to the function.</returns>
		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
		{
			// Output accessor subsets are the base's, returned only when this location is not
			// selected.
			this.ThrowError(ErrorLocation.GetOutputSubsetImageAccessors);
			return base.GetOutputSubsetImageAccessors();
		}

		/// <summary>
		/// Method for post-execution features.
		/// </summary>
		protected override void PostExecuteCoreOverride()
		{
			// When PostExecuteCoreOverride is selected, the base post-core step never runs for
			// this execution.
			this.ThrowError(ErrorLocation.PostExecuteCoreOverride);
			base.PostExecuteCoreOverride();
		}

		/// <summary>
		/// Method for pre-execution features.
		/// </summary>
		protected override void PreExecuteCoreOverride()
		{
			// When PreExecuteCoreOverride is selected, the base pre-core step never runs.
			this.ThrowError(ErrorLocation.PreExecuteCoreOverride);
			base.PreExecuteCoreOverride();
		}
		/// <summary>
		/// Descendants override this method tp perform preexecution steps.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			// When PreExecuteOverride is selected, the base pre-execution step is skipped.
			this.ThrowError(ErrorLocation.PreExecuteOverride);
			base.PreExecuteOverride();
		}

		/// <summary>
		/// Descendants override this method tp perform posttexecution steps.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			// When PostExecuteOverride is selected, the base post-execution step is skipped.
			this.ThrowError(ErrorLocation.PostExecuteOverride);
			base.PostExecuteOverride();
		}
		/// <summary>
		/// Pre exexution step before 3d execution stack
		/// </summary>
		/// <param name="blockContext">The block context.</param>
		protected override void PreExecute3d(BlockContext blockContext)
		{
			// Checks the PreExecute3d location and then runs the base block preparation.
			this.ThrowError(ErrorLocation.PreExecute3d);
			base.PreExecute3d(blockContext);
		}

		/// <summary>
		/// Method to setup ouput image for the execution stacks.
		/// </summary>
		/// <param name="referenceImage">A reference image from the input images.</param>
		/// <param name="outputImage">The image to be used for output.</param>
		protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
		{
			// When no error is raised, the output image setup is left entirely to the base.
			this.ThrowError(ErrorLocation.InitializeOutputImageOverride);
			base.InitializeOutputImageOverride(referenceImage, outputImage);
		}

		/// <summary>
		/// Property to determine the repeat.
		/// </summary>
		/// <returns></returns>
		protected override bool MustRepeatExecuteCoreOverride()
		{
			// Returns the base decision on repeating ExecuteCore after the
			// MustRepeatExecuteCoreOverride check.
			this.ThrowError(ErrorLocation.MustRepeatExecuteCoreOverride);
			return base.MustRepeatExecuteCoreOverride();
		}

		/// <summary>
		/// Initializes the output image document overrides the base method, and sizes the output to [Width/Height] where set.
		/// </summary>
		/// <param name="inputImageDocument">The input image.</param>
		/// <param name="outputImageDocument">The output image to be initialized and prepared for execution of the filter.</param>
		protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
		{
			// The error check comes first, so a failure here leaves the output document
			// uninitialized. Otherwise the input bounds are cloned, and SizeX or SizeY is replaced
			// only by a positive Width or Height. The output then gets the input's pixel type and
			// a clone of its metadata. This override sets up the output itself and does not call
			// the base.
			this.ThrowError(ErrorLocation.InitializeOutputImageDocumentOverride);
			SubsetBounds bounds = inputImageDocument.Bounds.Clone();
			if (this.Width > 0) {
				bounds.SizeX = this.Width;
			}
			if (this.Height > 0) {
				bounds.SizeY = this.Height;
			}
			outputImageDocument.Initialize(inputImageDocument.PixelType, bounds);
			outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
			// needsClearing is recomputed on every initialization. Example: a 512 x 512 input with
			// Width 600 gives SizeX 600 > 512, so tiles are cleared. Width 300 with Height -1
			// gives 300 x 512, which is not larger on either axis, so no clearing is done.
			if ((bounds.SizeX > inputImageDocument.Bounds.SizeX) || (bounds.SizeY > inputImageDocument.Bounds.SizeY)) {
				this.needsClearing = true;
			}
			else {
				this.needsClearing = false;
			}
		}

		/// <summary>
		/// Prepreparation step of the 2d execution stack.
		/// This adjusts the input and otuput rect such that the outImage will be larger and only overlap where the inImage is available.
		/// </summary>
		/// <param name="tileContext">The tile context.</param>
		protected override void PreExecute2d(TileContext tileContext)
		{
			// The error check comes before the rectangle changes, so a failure here leaves the
			// tile context untouched.
			this.ThrowError(ErrorLocation.PreExecute2d);

			// test handling of too small input tiles
			tileContext.InputRect = new System.Windows.Int32Rect(
					tileContext.InputRect.X + this.StartX,
					tileContext.InputRect.Y + this.StartY,
					tileContext.InputRect.Width,
					tileContext.InputRect.Height
					);

			// The shifted rectangle is intersected with a window at (StartX, StartY). The window's
			// size is Width and Height where they are positive, otherwise the input bounding
			// rectangle's size. Example: tile (0, 0, 256, 256), StartX 100, StartY 50, Width 200,
			// Height -1 and bounding 512 x 512. The shift gives (100, 50, 256, 256), the window is
			// (100, 50, 200, 512), and the result is (100, 50, 200, 256).
			tileContext.InputRect =
					tileContext.InputRect.Intersect(
							new System.Windows.Int32Rect(
									this.StartX,
									this.StartY,
									(this.Width > 0) ? this.Width : tileContext.InputBoundingRect.Width,
									(this.Height > 0) ? this.Height : tileContext.InputBoundingRect.Height
							)
					);
			// The base step receives the adjusted input rectangle.
			base.PreExecute2d(tileContext);
		}

		/// <summary>
		/// Copies the input to the output and may throw an exception.
		/// </summary>
		/// <param name="inputImage">The input image.</param>
		/// <param name="outputImage">The output image.</param>
		/// <param name="tileContext">The tile context.</param>
		protected override void Execute2d(Image2d inputImage, Image2d outputImage, TileContext tileContext)
		{
			// Same Execute2d location as the other overloads, checked before this tile is copied.
			this.ThrowError(ErrorLocation.Execute2d);

			//Copy the input image to the output image
			Copy2d primitive = new Copy2d();
			// The output tile is sized from OutputRect, not from the input tile, so it can be
			// larger than an input tile that PreExecute2d clipped.
			outputImage.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, inputImage.PixelType);

			if (this.needsClearing) {
				// Zero-filled when the output document is larger than the input, so pixels the
				// copy does not reach hold 0.
				outputImage.Clear(0);
			}

			// The primitive uses this function's ExecuteSite only for the copy and is detached
			// afterwards. If Execute throws, the site assignment is not undone.
			primitive.ExecuteSite = this.ExecuteSite;
			primitive.Execute(inputImage, outputImage);
			primitive.ExecuteSite = null;
		}

		/// <summary>
		/// Throws an <see cref="ImageProcessingException"/> if <see cref="ErrorLocation"/> matches the input location.
		/// </summary>
		/// <param name="location">The location.</param>
		private void ThrowError(ErrorLocation location)
		{
			// Only an exact match throws, and no call site passes None, so None never fails. The
			// message names the stage: for example, Execute3d produces "Error in Execute3d".
			if (this.ErrorLocation == location) {
				throw new Zenlelio.Micro.Processing.ImageProcessingException(this.Name, "Error in " + location.ToString());
			}
		}
		#endregion
	}
}
