/*
 * Shrinks an image by a linear factor, writing the result into the output document as tiles of at
 * most 729 by 729 pixels. PreExecuteOverride must run first: it maps each cluster of the input to
 * output coordinates, keeps only the tiles that have source data, adds them as empty sub-blocks
 * and copies the metadata with the scaling multiplied by the factor. ExecuteCore then walks the
 * same clusters and fills each output sub-block from the input sub-blocks that cover it, through
 * one reused byte buffer. PostExecuteOverride recalculates the output bounds. TransformBounds and
 * InverseTransformBounds convert between input and output coordinates, and both depend on the
 * current bounds of the documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	[FunctionAttribute("Shrink")]
	[ImageProcessing(1, 1, AffectedImageParts.ImageMetadata | AffectedImageParts.ImageBounds | AffectedImageParts.ImageStructure | AffectedImageParts.Pixels, CanProcessMultiBlockImages = true)]
	public class Shrink : FunctionBase, IDynamicMetadata
	{
		/// <summary>
		/// Turns a running count into the percentage and message shown as progress; Current is read
		/// and written without locking.
		/// </summary>
		private sealed class Progress
		{
			private int total;
			private double weight;

			public int Current
			{
				get;
				set;
			}

			public int Total
			{
				get
				{
					return this.total;
				}
				set
				{
					this.total = value;
					// The per-step weight is computed once here, so Total must be set before
					// GetPercentage is called.
					this.weight = 100.0 / value;
				}
			}
			public string GetMessage()
			{
				// Shows the step one-based, so Current 4 with Total 10 gives "5 / 10".
				return string.Concat(new object[]
				{
					this.Current + 1,
					" / ",
					this.Total
				});
			}
			public int GetPercentage()
			{
				// Current 4 with Total 10 gives 4 * 10.0 = 40 percent.
				return (int)(this.Current * this.weight);
			}
		}
		[LocalizedEnum(GroupKey = "BackgroundMode")]
		public enum BackgroundMode
		{
			Auto,
			Black,
			White
		}
		private const double DefaultShrinkingFactor = 3.0;
		/// <summary>
		/// Upper limit for the InverseScale range, used while no input is set.
		/// </summary>
		private const double DefaultMaxShrinkingFactor = 1000.0;
		/// <summary>
		/// Edge length of the output tiles that PreExecuteOverride creates.
		/// </summary>
		private const int LinearTileSize = 729;
		private ImageDocument input;
		private ImageDocument output;
		private ISplittingStrategy splitter;
		private Shrink.BackgroundMode background;
		private Shrink.Progress progress;
		private double linearShrinkingFactor = DefaultShrinkingFactor;
		private double scaleToWorkOn = 1.0;
		[FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryInputImage)]
		public ImageDocument Input
		{
			get
			{
				return this.input;
			}
			set
			{
				this.VerifyAccess();
				this.input = value;
			}
		}
		[FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
		public ImageDocument Output
		{
			get
			{
				return this.output;
			}
			set
			{
				this.VerifyAccess();
				this.output = value;
			}
		}
		[ValueRange(false, MinInclusive = 1.0, MaxInclusive = 1000.0, SmallStep = 0.1, LargeStep = 10.0), FunctionPropertyAttribute(FunctionPropertyCategories.Parameter, 1)]
		public double LinearShrinkingFactor
		{
			get
			{
				return this.linearShrinkingFactor;
			}
			set
			{
				// Written as a negated comparison so that NaN is rejected as well as values below
				// 1 and positive infinity.
				if (!(value >= 1.0) || double.IsInfinity(value))
				{
					throw new ArgumentOutOfRangeException("value");
				}
				this.linearShrinkingFactor = value;
			}
		}
		[FunctionPropertyAttribute(FunctionPropertyCategories.Parameter, 2, ShowAll = ShowAllMode.ShowAlways)]
		public Shrink.BackgroundMode Background
		{
			get
			{
				return this.background;
			}
			set
			{
				Shrink.BackgroundMode backgroundMode = value;
				// Rejects integers cast to the enum that match none of the three named values.
				if (backgroundMode == Shrink.BackgroundMode.Auto || backgroundMode == Shrink.BackgroundMode.Black || backgroundMode == Shrink.BackgroundMode.White)
				{
					this.background = value;
					return;
				}
				throw new ArgumentOutOfRangeException("value");
			}
		}
		public double Scale
		{
			get
			{
				// Scale is the reciprocal of the factor, so a factor of 4 gives 0.25.
				return 1.0 / this.LinearShrinkingFactor;
			}
			set
			{
				this.VerifyAccess();
				// Accepts only the range (0, 1]; 0.25 is stored as a factor of 4.
				if (!(value > 0.0) || !(value <= 1.0))
				{
					throw new ArgumentOutOfRangeException("value");
				}
				this.LinearShrinkingFactor = 1.0 / value;
			}
		}
		public double ScaleToWorkOn
		{
			get
			{
				return this.scaleToWorkOn;
			}
			set
			{
				this.scaleToWorkOn = value;
			}
		}
		private int InputX
		{
			get
			{
				return this.Input.Bounds.StartX;
			}
		}
		private int InputY
		{
			get
			{
				return this.Input.Bounds.StartY;
			}
		}
		private int OutputX
		{
			get
			{
				return this.Output.Bounds.StartX;
			}
		}
		private int OutputY
		{
			get
			{
				return this.Output.Bounds.StartY;
			}
		}
		public Shrink()
		{
			// Input is split by cluster in 2D, and auto-cropping is added on top; both later
			// passes use this same splitter.
			SplittingStrategyFactory @default = SplittingStrategyFactory.Default;
			this.splitter = @default.GetClusterSplittingStrategy2d();
			this.splitter = @default.WithAutoCropping(this.splitter);
		}
		public override ProgressInfo GetProgressInfo()
		{
			// Copies the field to a local because PostExecuteOverride can set it to null in the
			// meantime.
			Shrink.Progress progress = this.progress;
			if (progress != null)
			{
				base.ProgressPercentage = progress.GetPercentage();
				base.ProgressMessage = progress.GetMessage();
			}
			return base.GetProgressInfo();
		}
		void IDynamicMetadata.UpdateMetadata()
		{
			ImageDocument imageDocument = this.Input;
			// The maximum factor is half the shorter input side, so a 2000 x 1000 input allows at
			// most 500.
			double maximum = (imageDocument == null) ? DefaultMaxShrinkingFactor : (0.5 * Math.Min(imageDocument.Bounds.SizeX, imageDocument.Bounds.SizeY));
			RangeMetadata valueMetadata = base.Metadata.GetValueMetadata<RangeMetadata>("InverseScale");
			valueMetadata.Maximum = maximum;
		}
		protected override void PreExecuteOverride()
		{
			this.PerformDataChecks();
			SubsetBounds subsetBounds = this.Input.Bounds.Clone();
			subsetBounds.StartX = 0;
			subsetBounds.StartY = 0;
			subsetBounds.SizeX = (int)Math.Ceiling(subsetBounds.SizeX * this.Scale);
			subsetBounds.SizeY = (int)Math.Ceiling(subsetBounds.SizeY * this.Scale);
			FixedSizeTilingStrategy fixedSizeTilingStrategy = new FixedSizeTilingStrategy(LinearTileSize, LinearTileSize);
			ImageDocument outputDocument = this.Output;
			outputDocument.SubBlocks.Clear();
			// Builds the output layout before any pixels exist: each input cluster is moved to
			// output coordinates and cut into tiles.
			foreach (ImageAccessor imageAccessor in this.splitter.Split(this.Input.CreateAccessor()))
			{
				SubsetBounds subsetBounds2 = this.TransformBounds(imageAccessor.Bounds);
				IEnumerable<Int32Rect> enumerable = fixedSizeTilingStrategy.CreateTiles(subsetBounds2.ToRect());
				int num = 0;
				foreach (Int32Rect current in enumerable)
				{
					SubsetBounds subsetBounds3 = subsetBounds2.Clone();
					subsetBounds3.StartX = current.X;
					subsetBounds3.SizeX = current.Width;
					subsetBounds3.StartY = current.Y;
					subsetBounds3.SizeY = current.Height;
					// Keeps only tiles whose matching input region has sub-blocks at
					// scaleToWorkOn, so empty parts of sparse images get no output sub-block.
					if (imageAccessor.GetSubBlocks(this.InverseTransformBounds(subsetBounds3), this.scaleToWorkOn, 0.01).Any<ImageSubBlock>())
					{
						// M numbers the kept tiles of one cluster from 0, because num starts again
						// for every cluster.
						subsetBounds3.StartM = num++;
						subsetBounds3.SizeM = 1;
						subsetBounds3.ValidM = true;
						ImageSubBlock item = new ImageSubBlock(imageAccessor.PixelType, subsetBounds3);
						outputDocument.SubBlocks.Add(item);
					}
					ImageProcessingFunctionExtensions.CheckCancel(this);
				}
			}
			ImageMetadataStore imageMetadataStore = this.Input.Metadata.Clone();
			// The pixel spacing grows by the factor: a scaling of 0.5 per pixel becomes 1.5 when
			// shrinking by 3.
			if (imageMetadataStore.HasScaling)
			{
				Scaling scaling;
				(scaling = imageMetadataStore.Scaling)[ImageDimension.X] = scaling[ImageDimension.X] * this.LinearShrinkingFactor;
				(scaling = imageMetadataStore.Scaling)[ImageDimension.Y] = scaling[ImageDimension.Y] * this.LinearShrinkingFactor;
			}
			outputDocument.SetMetadata(imageMetadataStore);
		}
		protected override void ExecuteCore()
		{
			Shrink.BackgroundMode backgroundMode = this.Background;
			// The output is filled with white only for White, or for Auto when the input reports a
			// white background; otherwise the sub-block is left as it is.
			bool flag = backgroundMode == Shrink.BackgroundMode.White || (backgroundMode == Shrink.BackgroundMode.Auto && this.Input.HasWhiteBackground());
			// A single buffer is shared by all sub-blocks and replaced only when a larger one
			// needs more bytes.
			byte[] array = null;
			this.progress = new Shrink.Progress
			{
				Total = this.Output.SubBlocks.Count
			};
			foreach (ImageAccessor current in this.splitter.Split(this.Input.CreateAccessor()))
			{
				// The output accessor covers the output area of this input cluster, so it returns
				// only the sub-blocks that PreExecuteOverride created for it.
				ImageAccessor imageAccessor = this.Output.CreateAccessor(this.TransformBounds(current.Bounds));
				foreach (ImageSubBlock current2 in imageAccessor.GetSubBlocks())
				{
					if (array == null || array.Length < current2.TotalMemorySize)
					{
						array = new byte[current2.TotalMemorySize];
					}
					if (flag)
					{
						current2.Fill((float)PixelHelper.GetMaxValue(current2.PixelType));
					}
					SubsetBounds bounds = current2.Bounds;
					SubsetBounds subsetBounds = this.InverseTransformBounds(bounds);
					// Each input sub-block that touches the input area of this output sub-block is
					// first clipped to that area, then mapped to output space and clipped to the
					// output sub-block.
					foreach (ImageSubBlock current3 in current.GetSubBlocksCoveringBounds(subsetBounds, this.Scale, null))
					{
						SubsetBounds subsetBounds2 = current3.Bounds.Clone();
						subsetBounds2.Intersect(subsetBounds);
						SubsetBounds subsetBounds3 = this.TransformBounds(subsetBounds2);
						subsetBounds3.Intersect(bounds);
						// The same rectangle, sized to the output piece, is given to both copies
						// along with the output stride and pixel type, so the buffer is written
						// and read in the layout of the output sub-block.
						Int32Rect sourceRect = new Int32Rect(0, 0, subsetBounds3.SizeX, subsetBounds3.SizeY);
						ImageProcessingFunctionExtensions.CheckCancel(this);
						current3.CopyPixelsToArray(subsetBounds2, Int32Rect.Empty, array, current2.Stride, 0, current2.PixelType, sourceRect, Int32Rect.Empty);
						ImageProcessingFunctionExtensions.CheckCancel(this);
						current2.CopyPixelsFromArray(subsetBounds3, Int32Rect.Empty, array, current2.Stride, 0, current2.PixelType, sourceRect, Int32Rect.Empty);
						ImageProcessingFunctionExtensions.CheckCancel(this);
					}
					// Counts output sub-blocks once all their source pieces are copied.
					this.progress.Current++;
				}
			}
		}
		protected override void PostExecuteOverride()
		{
			// Clearing progress makes GetProgressInfo report only the base values again.
			this.progress = null;
			// The output bounds are recalculated only after all sub-blocks exist and are filled.
			this.Output.RecalculateBounds();
			base.PostExecuteOverride();
		}
		private static int Ceil(double d)
		{
			return (int)Math.Ceiling(d);
		}
		private static int Floor(double d)
		{
			return (int)Math.Floor(d);
		}
		private static int Round(double p0)
		{
			// Math.Round rounds halves to even, so 2.5 becomes 2.
			return (int)Math.Round(p0);
		}
		/// <summary>
		/// Maps output to input: offsets and sizes are multiplied by the factor and rounded. With a
		/// factor of 3 and both origins at 0, start 3 and size 4 become start 9 and size 12.
		/// </summary>
		private SubsetBounds InverseTransformBounds(SubsetBounds b)
		{
			SubsetBounds subsetBounds = b.Clone(true);
			double linearShrinkingFactor = this.LinearShrinkingFactor;
			subsetBounds.SizeX = Shrink.Round(b.SizeX * linearShrinkingFactor);
			subsetBounds.SizeY = Shrink.Round(b.SizeY * linearShrinkingFactor);
			subsetBounds.StartX = Shrink.Round((b.StartX - this.OutputX) * linearShrinkingFactor) + this.InputX;
			subsetBounds.StartY = Shrink.Round((b.StartY - this.OutputY) * linearShrinkingFactor) + this.InputY;
			return subsetBounds;
		}
		/// <summary>
		/// Maps input to output with a floored start and a ceiled size, so partial pixels are kept.
		/// With a factor of 3 and both origins at 0, start 10 and size 10 become start 3 and size
		/// 4.
		/// </summary>
		private SubsetBounds TransformBounds(SubsetBounds b)
		{
			SubsetBounds subsetBounds = b.Clone(true);
			double scale = this.Scale;
			subsetBounds.SizeX = Shrink.Ceil(b.SizeX * scale);
			subsetBounds.SizeY = Shrink.Ceil(b.SizeY * scale);
			subsetBounds.StartX = Shrink.Floor((b.StartX - this.InputX) * scale) + this.OutputX;
			subsetBounds.StartY = Shrink.Floor((b.StartY - this.InputY) * scale) + this.OutputY;
			return subsetBounds;
		}
		private void PerformDataChecks()
		{
			if (this.Input == null)
			{
				throw ProcessingExceptionHelper.MissingInput(base.Name);
			}
			if (this.Output == null)
			{
				throw ProcessingExceptionHelper.MissingOutput(base.Name);
			}
		}
		private void VerifyAccess()
		{
			if (base.IsRunning)
			{
				throw new InvalidOperationException("You may not modify the properties of a running image processing function.");
			}
		}
	}
}
