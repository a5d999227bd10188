/*
 * Time-axis filter primitive whose output series is KernelSize - 1 frames shorter than its input.
 * Execute validates both images, checks that the output depth agrees, opens both for access and
 * passes their raw data to ExecuteOnData. GetBounds and TransformBlockContext apply the same
 * shortening to subset bounds and block boxes, so planned sizes match Execute's check.
 */
using System;
using System.Linq;

using CyriTix;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class TimeAverage3d : TimelapsePrimitive
	{
		/// <summary>
		/// Number of consecutive frames that feed each output frame; it is fixed at construction.
		/// </summary>
		private readonly int kernelSize;
		private readonly float scaling;
		private readonly ExecutionSiteHelper siteHelper = new ExecutionSiteHelper("Time filtering ...");

		public TimeAverage3d(int kernelSize, float scaling) : this(kernelSize, scaling, null, null) { }
		public TimeAverage3d(int kernelSize, float scaling, Image3d input, Image3d output)
		{
			Input  = input;
			Output = output;

			this.kernelSize = kernelSize;
			this.scaling = scaling;
		}

		public int KernelSize
		{
			get { return kernelSize; }
		}
		public float ScalingFactor
		{
			get { return scaling; }
		}

		public override float MemoryOverhead
		{
			get { return 3; }
		}


		protected ExecutionSiteHelper SiteHelper
		{
			get { return siteHelper; }
		}



		#region ImageEvaluator Members

	    public override void Execute()
	    {
			Image3d input = Input;
			Image3d output = Output;
			VerifyInput(input);
			VerifyOutput(input, output, true, true, true, false);

			// The output depth must be the input depth minus KernelSize - 1; for example, 20
			// frames with KernelSize 5 give 16.
			int dimension = input.Depth - KernelSize + 1;
			if (Output.Depth != dimension)
	        	throw ProcessingExceptionHelper.WrongOutputSize(GetType().Name, ImageDimension.SizeT, output.Depth, dimension);

			input.BeginAccess();
			output.BeginAccess();
			// Access is opened before the try, so the finally block releases both images even when
			// ExecuteOnData throws.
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

		public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			SubsetBounds bounds = referenceBounds.Clone();
			// The Max keeps the size at least 1: SizeT 10 with KernelSize 3 gives 8, while SizeT 2
			// gives Max(0, -1) + 1 = 1.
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

		public override void TransformBlockContext(BlockContext blockContext)
		{
			// -- output box can only be trusted to be correct after intersection with output's bounding box
			blockContext.OutputBox = blockContext.OutputBox.Intersect(blockContext.OutputBoundingBox);

			// -- since processing happens along z-dimension, the input box is extended by the kernel size in z
			Int32Box block = blockContext.InputBox;
			// The depth drops by KernelSize - 1, so an input box depth of 10 with KernelSize 3
			// gives an output depth of 8.
			block.Depth -= KernelSize - 1;
			blockContext.OutputBox = block;

			// -- same for input and output bounding boxes
			block = blockContext.InputBoundingBox;
			block.Depth -= KernelSize - 1;
			blockContext.OutputBoundingBox = block;
		}
		#endregion
	}
}
