/*
 * Time-axis convolution primitive that holds its own copy of a float kernel and a normalization
 * mode limited to Clip or Absolute. The output series is KernelSize - 1 frames shorter than the
 * input, and GetBounds, TransformBlockContext and Execute all apply that rule. Execute checks the
 * sizes, then wraps ExecuteOnData in begin and end access on both images. ClipAbs folds a value to
 * its magnitude and clamps it into a range.
 */
using System;
using System.Linq;

using CyriTix;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class TimeConvolution3d : TimelapsePrimitive
	{
		#region Internals
		private unsafe delegate void FilterDelegate(float* line, int length);
		private delegate float NormalizationDelegate(float value, float maximum, float minimum);
		#endregion

		#region Fields
		/// <summary>
		/// Private copy of the caller's kernel, and its length defines KernelSize.
		/// </summary>
		private readonly float[] floatKernel;
		private readonly ExecutionSiteHelper siteHelper = new ExecutionSiteHelper("Time filtering ...");
		private NormalizeMode normalizationMode;
		#endregion


		#region Constructors

		public TimeConvolution3d(float[] kernel) : this(kernel, null, null) { }
		public TimeConvolution3d(float[] kernel, Image3d input, Image3d output)
		{
			Input  = input;
			Output = output;

			// A null kernel becomes an empty array, so KernelSize is 0 and the constructor does
			// not throw.
			int arrayLength = kernel == null ? 0 : kernel.Length;
			floatKernel = new float[arrayLength];

			// Copying element by element means later changes to the caller's array do not reach
			// this filter.
			for (int i = 0; i < arrayLength; ++i)
			{
				float value = kernel[i];
				floatKernel[i] = value;
			}
		}
		#endregion

		#region Properties

		public int KernelSize
		{
			get { return floatKernel.Length; }
		}

		public float[] Kernel
		{
			// Returns a clone, so callers cannot alter the kernel that is used for filtering.
			get { return (float[])floatKernel.Clone(); }
		}

		public NormalizeMode NormalizationMode
	    {
	    	get { return normalizationMode; }
	        set
	        {
	        	// Any mode other than Clip or Absolute is rejected before the field is assigned,
	        	// so the previous mode stays in place.
	        	if (value != NormalizeMode.Clip && value != NormalizeMode.Absolute)
					throw new ArgumentException("NormalizationMode must be one of Clip and Absolute.", "value");

	        	normalizationMode = value;
	        }
	    }

		public int InputSmoothingIterations { get; set; }

	    protected ExecutionSiteHelper SiteHelper
		{
			get { return siteHelper; }
		}
        #endregion



		#region ImageEvaluator Members

		public override void TransformBlockContext(BlockContext blockContext)
		{
			// -- output box can only be trusted to be correct after intersection with output's bounding box
			blockContext.OutputBox = blockContext.OutputBox.Intersect(blockContext.OutputBoundingBox);

			// -- since processing happens along z-dimension, the input box is extended by the kernel size in z
			Int32Box block = blockContext.InputBox;
			// The depth is the input depth minus KernelSize - 1, so KernelSize 4 on a depth of 12
			// gives 9.
			block.Depth -= KernelSize - 1;
			blockContext.OutputBox = block;

			// -- same for input and output bounding boxes
			block = blockContext.InputBoundingBox;
			block.Depth -= KernelSize - 1;
			blockContext.OutputBoundingBox = block;
		}

		public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			SubsetBounds bounds = referenceBounds.Clone();
			// The result is never below 1: SizeT 3 with KernelSize 5 gives Max(0, -2) + 1 = 1.
			bounds.SizeT = Math.Max(0, bounds.SizeT - KernelSize) + 1;
			return bounds;
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Gray32Float:
					return true;
				default:
					return false;
			}
		}

		public override void Execute()
	    {
	    	Image3d input = Input;
	    	Image3d output = Output;
			VerifyInput(input);
			VerifyOutput(input, output, true, true, true, false);

			// Uses the same depth rule as the block boxes, and a mismatched output throws before
			// either image is opened for access.
			int dimension = Input.Depth - KernelSize + 1;
			if (Output.Depth != dimension)
	        	throw ProcessingExceptionHelper.WrongOutputSize(GetType().Name, ImageDimension.SizeT, Output.Depth, dimension);

			input.BeginAccess();
			output.BeginAccess();
			try
			{
				ExecuteOnData(input.Data, output.Data);
			}
			finally
			{
				input.EndAccess();
				output.EndAccess();
			}
	    }


		/// <summary>
		/// Takes the magnitude and then clamps it to the range mn to mx; with mx 5 and mn 0, -7
		/// gives 5 and -2 gives 2.
		/// </summary>
		private static float ClipAbs(float value, float mx, float mn)
		{
			float a = Math.Abs(value);
			return (a < mx ? (a > mn ? a : mn) : mx);
		}
		#endregion
	}
}
