/*
 * Registers the views of a multi-view image. The outer function computes a per-axis isotropy
 * correction and, when SizeLimit is above 5 and the image is larger than it, shrinks that
 * correction so the largest corrected axis fits the limit; it then runs the base execution. The
 * nested BasicCorrelation holds a convolution set to phase correlation and a local-extrema search
 * configured to build a position list. Each ExecuteCore run resets IsoScale, Peaks and
 * RegistrationItems, and keeps a FunctionComposer only for its duration so that GetProgressInfo
 * can report composed progress while the run is active.
 */
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
namespace Zenlelio.Micro.Processing
{
	[Function("Correlation", "This function correlates the views in a multi view image using correlation invariant intensities.")]
	public partial class Correlation : DimensionSplitter
	{
		/// <summary>
		/// The main input sits in slot 0 of InputImages and the reference in slot 1; Padding is
		/// passed straight through to the internal convolution.
		/// </summary>
		private partial class BasicCorrelation : MultiDimensionalIPFunction
		{
			private ImageProcessingFunction.FunctionComposer composer;

			private Convolution convolution;

			private LocalExtrema localExtrema;

			private List<Peaks> peaks;

			[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
			public IImage Input
			{
				get
				{
					return base.InputImages.GetItemSafe(0);
				}
				set
				{
					base.InputImages.SetItemSafe(0, value);
				}
			}

			[FunctionProperty(FunctionPropertyCategories.InputImage)]
			public IImage Reference
			{
				get
				{
					return base.InputImages.GetItemSafe(1);
				}
				set
				{
					base.InputImages.SetItemSafe(1, value);
				}
			}

			[FunctionProperty]
			public ConvolutionBorder Padding
			{
				get
				{
					return this.convolution.Padding;
				}
				set
				{
					this.convolution.Padding = value;
				}
			}

			public List<Peaks> Peaks
			{
				get
				{
					return this.peaks;
				}
			}

			public BasicCorrelation()
			{
				// Phase correlation with robust normalization and no padding by default; dirty
				// handling and job-manager visibility are off, and memory load is capped at 50
				// percent.
				this.convolution = new Convolution
				{
					IsJobmanagerVisible = false,
					UseDirtyHandling = false,
					MaxMemoryLoadPercentage = 50,
					Operand = ConvolutionOperand.PhaseCorrelation,
					Padding = ConvolutionBorder.None,
					Normalization = NormalizeMode.UseRobustAccumulation
				};
				// Zero curvature and no smoothing prior, with a position list that includes the
				// extrema themselves.
				this.localExtrema = new LocalExtrema
				{
					IsJobmanagerVisible = false,
					MaxMemoryLoadPercentage = 50,
					Curvature = 0.0,
					SmoothingPrior = SmoothingPrior.None,
					CreatePositionList = true,
					ExtremaInPositionList = true
				};
				base.Metadata.Add(new FunctionPropertyMetadata("Padding"));
			}

			public override ProgressInfo GetProgressInfo()
			{
				// The composer field is read once into a local, so the null check and the call use
				// the same instance even if ExecuteCore clears the field between them.
				ImageProcessingFunction.FunctionComposer functionComposer = this.composer;
				ProgressInfo progressInfo = base.GetProgressInfo();
				return (functionComposer != null) ? functionComposer.GetProgressInfo(progressInfo) : progressInfo;
			}

			protected override void PreExecuteOverride()
			{
				base.PreExecuteOverride();
				// Only plain 2D images or z-stacks pass; any other third dimension stops the run
				// with an exception before processing starts.
				if (base.Dimension3rd != ThirdProcessingDimension.None && base.Dimension3rd != ThirdProcessingDimension.Z)
				{
					throw new ImageProcessingException("Only 2d images and 3d z-stacks are supported.");
				}
			}

			protected override ImageProcessingPrimitive GetPrimitive()
			{
				return null;
			}
		}

		private ImageProcessingFunction.FunctionComposer composer;

		private Correlation.BasicCorrelation basicCorrelation;

		private Resample resample;

		private List<Peaks> peaks;

		/// <summary>
		/// Per-axis correction returned by GetIsoScaling, multiplied down further when SizeLimit
		/// forces downscaling; isoScale is divided by the same factor.
		/// </summary>
		private Vector isoCorrectionScale;

		private double isoScale;

		private bool needsIsoScaling;

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public IImage Input
		{
			get
			{
				return base.InputImages.GetItemSafe(0);
			}
			set
			{
				base.InputImages.SetItemSafe(0, value);
			}
		}

		[FunctionProperty]
		public ConvolutionBorder Padding
		{
			get
			{
				// Padding is stored only in the inner correlation, which forwards it to its
				// convolution.
				return this.basicCorrelation.Padding;
			}
			set
			{
				this.basicCorrelation.Padding = value;
			}
		}

		[FunctionProperty]
		public PSFChannelInfo ResolutionInfo
		{
			get;
			set;
		}

		public TransformableItemsCollection RegistrationItems
		{
			get;
			private set;
		}

		/// <summary>
		/// Largest allowed size along X, Y or the processing dimension; values of 5 or less,
		/// including the default -1, switch the limit off.
		/// </summary>
		public int SizeLimit
		{
			get;
			set;
		}

		public double IsoScale
		{
			get
			{
				return this.isoScale;
			}
		}

		public List<Peaks> Peaks
		{
			get
			{
				return this.peaks;
			}
		}

		public Correlation()
		{
			this.basicCorrelation = new Correlation.BasicCorrelation();
			// Linear resampling that is forced to the exact target sizes, with memory load capped
			// at 50 percent.
			this.resample = new Resample
			{
				IsJobmanagerVisible = false,
				MaxMemoryLoadPercentage = 50,
				Interpolation = Interpolation.Linear,
				ForceSizes = true
			};
			base.Metadata.Add(new FunctionPropertyMetadata("Padding"));
			base.Metadata.Add(new FunctionPropertyMetadata("ResolutionInfo"));
			this.SizeLimit = -1;
		}

		public override ProgressInfo GetProgressInfo()
		{
			ImageProcessingFunction.FunctionComposer functionComposer = this.composer;
			ProgressInfo progressInfo = base.GetProgressInfo();
			return (functionComposer != null) ? functionComposer.GetProgressInfo(progressInfo) : progressInfo;
		}

		protected override void ExecuteCore()
		{
			this.composer = new ImageProcessingFunction.FunctionComposer(this);
			try
			{
				// Results are reset at the start of every run so values from an earlier run do not
				// carry over; IsoScale stays NaN until GetIsoScaling sets it.
				this.isoScale = double.NaN;
				this.peaks = new List<Peaks>();
				this.RegistrationItems = new TransformableItemsCollection();
				// GetIsoScaling fills isoScale and needsIsoScaling through its out parameters and
				// returns the per-axis correction.
				this.isoCorrectionScale = GetIsoScaling(this.Input as ImageDocument, this.ResolutionInfo, out this.isoScale, out this.needsIsoScaling);
				if (this.SizeLimit > 5)
				{
					// A direct cast, so an Input that is not an ImageDocument throws
					// InvalidCastException here whenever a size limit is active.
					SubsetBounds bounds = ((ImageDocument)this.Input).Bounds;
					Vector vector = new Vector(new double[]
					{
						bounds.SizeX,
						bounds.SizeY,
						bounds.GetSize(base.ProcessingDimension)
					});
					// The trigger compares the raw sizes, but the factor is computed from the
					// corrected sizes. Example with a correction of 1 on every axis, sizes 2048,
					// 2048 and 100, and SizeLimit 512: num = 512 / 2048 = 0.25. The correction
					// becomes 0.25, IsoScale is multiplied by 4, and scaling is switched on.
					if (this.SizeLimit < vector.Max())
					{
						double num = this.SizeLimit / (vector * this.isoCorrectionScale).Max();
						this.isoCorrectionScale *= num;
						this.isoScale /= num;
						this.needsIsoScaling = true;
					}
				}
				base.ExecuteCore();
			}
			finally
			{
				// Clearing the composer after the run, even when it throws, makes GetProgressInfo
				// fall back to the base progress.
				this.composer = null;
			}
		}

		protected override ImageProcessingPrimitive GetPrimitive()
		{
			return null;
		}

		/// <summary>
		/// Hook for transforming the target image; this implementation returns the image unchanged
		/// and reports a null fit.
		/// </summary>
		protected virtual ImageDocument TransformTargetImage(ImageDocument targetImage, SubsetBounds origTargetBounds, out RegistrationHelper.Fit transformation)
		{
			transformation = null;
			return targetImage;
		}
	}
}
