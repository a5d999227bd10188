/*
 * Computes an autocorrelation by brute force, with an option to subtract the background. Before
 * execution the input and output are validated, and an output document is shaped as Gray32Float.
 * It has MaxTranslation pixels in X and Y starting at 0, and keeps the input's other dimensions.
 * After execution each output channel gets its display range recomputed. UpdateMetadata limits the
 * upper bound offered for MaxTranslation to what the current input's size allows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	[Function("BruteForceAutocorrelation")]
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiated by reflection")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The class is large, but because of the nature of the class, this metric is useless to this class!")]
	internal partial class BruteForceAutocorrelation : FunctionBase, Components.IDynamicMetadata
	{
		public BruteForceAutocorrelation()
		{
			MaxTranslation = 10;
		}

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public IImage Input { get; set; }

		[FunctionProperty]
		[ValueRange(true, MinInclusive = 1, MaxInclusive = 50)]
		public int MaxTranslation { get; set; }

		[FunctionProperty]
		public bool SubtractBackground { get; set; }

		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public IImage Output { get; set; }


		#region Overrides of FunctionBase

		/// <summary>
		/// Updates this <see cref="BruteForceAutocorrelation"/> instance's dynamic metadata with the calculated values.
		/// </summary>
		public void UpdateMetadata()
		{
			var input = Input;
			// The cap is 50, or half of each side minus one if that is smaller. For example, a
			// 64x40 input gives 31 and 19, so the cap is 19.
			int max = 50;
			int val;
			if (input != null)
			{
				val = input.Bounds.SizeX / 2 - 1;
				if (val < max) max = val;
				val = input.Bounds.SizeY / 2 - 1;
				if (val < max) max = val;
			}
			var mt = Metadata.GetValueMetadata<RangeMetadata>("MaxTranslation");
			// Taking the larger value with Minimum keeps the range from being inverted. For
			// example, a 2x2 input gives -1, so the maximum becomes Minimum.
			mt.Maximum = Math.Max(max, mt.Minimum);
		}

		/// <summary>
		/// Runs the 2D autocorrelation on every plane of the input (each index of the dimensions
		/// other than X and Y), read as Gray32Float, and writes each MaxTranslation x
		/// MaxTranslation result into the output plane at the same indices. Stops between planes
		/// when cancellation is pending.
		/// </summary>
		protected override unsafe void ExecuteCore()
		{
			var primitive = GetPrimitive();
			using (var inputAccessor = Input.CreateAccessor(Input.Bounds))
			using (var outputAccessor = Output.CreateAccessor(Output.Bounds))
			using (var inputPlanes = inputAccessor.Split2d())
			using (var outputPlanes = outputAccessor.Split2d())
			{
				int count = Math.Min(inputPlanes.Count, outputPlanes.Count);
				for (int i = 0; i < count && !CancellationPending; i++)
				{
					int width = inputPlanes[i].Bounds.SizeX;
					int height = inputPlanes[i].Bounds.SizeY;
					var pixels = new float[width * height];
					inputPlanes[i].CopyPixelsToArray(pixels, PixelType.Gray32Float);

					using (var input2d = new Image2d(width, height, PixelType.Gray32Float))
					using (var output2d = new Image2d())
					{
						CopyRows(pixels, input2d, true);
						primitive.InitializeOutputImage(output2d);
						primitive.Input = input2d;
						primitive.Output = output2d;
						primitive.Execute();

						var result = new float[output2d.Width * output2d.Height];
						CopyRows(result, output2d, false);
						outputPlanes[i].CopyPixelsFromArray(result, PixelType.Gray32Float);
					}

					ProgressPercentage = (int)(100.0 * (i + 1) / count);
				}
			}
		}

		/// <summary>
		/// Copies a packed float array into the rows of a Gray32Float image (toImage) or back.
		/// </summary>
		private static unsafe void CopyRows(float[] pixels, Image2d image, bool toImage)
		{
			using (new ImageDataLock(image))
			{
				byte* buffer = (byte*)image.Data.GetDataBuffer();
				int stride = image.Data.Stride;
				for (int y = 0; y < image.Height; y++)
				{
					float* row = (float*)(buffer + (long)y * stride);
					for (int x = 0; x < image.Width; x++)
					{
						if (toImage)
						{
							row[x] = pixels[y * image.Width + x];
						}
						else
						{
							pixels[y * image.Width + x] = row[x];
						}
					}
				}
			}
		}

		/// <summary>
		/// This can be overriden optionally by implementing types to execute logic afterwards.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			var output = Output as ImageDocument;
			if (output != null)
			{
				// Each channel is handled on its own, through an accessor limited to that channel.
				for (int ch = 0; ch < Output.Bounds.SizeC; ch++)
				{
					var dm = output.Metadata.DisplaySetting.Channels[ch];
					var accessor = output.CreateAccessor(new SubsetBounds { StartC = ch });
					dm.SetCurrentImageAccessor(accessor);
					// The order matters: the range is set from the pixel type's bit count before
					// the factor, the offset and min/max are derived from it.
					dm.InitializeRange(PixelHelper.GetComponentBitCount(output.PixelType), output.PixelType);
					var hist = dm.Histogram;
					dm.UpdateFactorAndOffset();
					dm.SetMinMax();
				}
			}
		}

		/// <summary>
		/// This can be overriden optionally by implementing types to execute logic before.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			if (Input == null) { throw ProcessingExceptionHelper.MissingInput(Name); }
			if (Output == null) { throw ProcessingExceptionHelper.MissingOutput(Name); }

			var inputBounds = Input.Bounds;
			var outputBounds = TransformBounds(inputBounds);
			var outputDocument = Output as ImageDocument;
			// Only ImageDocument outputs are initialized here. Any other IImage is used with the
			// bounds it already has.
			if (outputDocument != null)
			{
				outputDocument.Initialize(PixelType.Gray32Float, outputBounds);
			}
		}


		#endregion

		#region Private Methods

		private BruteForceAutocorrelation2d GetPrimitive()
		{
			// SubtractBackground is passed to the primitive as SubtractMean.
			return new BruteForceAutocorrelation2d { MaxTranslation = MaxTranslation, SubtractMean = SubtractBackground };
		}

		private SubsetBounds TransformBounds(SubsetBounds inputBounds)
		{
			// The clone leaves the input's bounds unchanged. For example, MaxTranslation 10 gives
			// a 10x10 plane at the origin for each remaining index.
			var outputBounds = inputBounds.Clone();
			outputBounds.SizeX = MaxTranslation;
			outputBounds.SizeY = MaxTranslation;
			outputBounds.StartX = 0;
			outputBounds.StartY = 0;
			return outputBounds;
		}

		#endregion
	}
}
