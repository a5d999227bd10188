/*
 * Builds a ratio image from two input images, one 2D plane at a time, by setting up an
 * ImageRatioPrimitive from this object's offsets, factors, thresholds, ratio mode, output pixel
 * type and clipping flag. The settings live only here. Each call to SupportsInputPixelType or
 * Execute2d builds a new primitive copied from their current values, so a change takes effect on
 * the next run. The output plane takes its size from the first input and its pixel type from
 * Output.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// ImageRatio
	/// </summary>
	public class ImageRatio : ImageProcessingFunction2In1Out
	{
		private RatioMode ratioMode;
		/// <summary>
		/// All three factors start at 1 and must stay strictly positive. The primitive divides the
		/// channel offsets and thresholds by Factor1 and Factor2.
		/// </summary>
		private float factor = 1;
		private float factor1 = 1;
		private float factor2 = 1;
		private PixelType? outputPixelType;

		/// <summary>
		/// Gets Get/Sets the resulting image factor.
		/// </summary>
		public float Factor
		{
			get { return this.factor; }
			set
			{
				// Zero and negative values are rejected here so the copy into the primitive, whose
				// setter checks the same rule, can never throw.
				if (value <= 0) { throw new ArgumentOutOfRangeException("value"); }
				this.factor = value;
			}
		}

		/// <summary>
		/// Gets Get/Sets the first input image factor.
		/// </summary>
		public float Factor1
		{
			get { return this.factor1; }
			set
			{
				if (value <= 0) { throw new ArgumentOutOfRangeException("value"); }
				this.factor1 = value;
			}
		}

		/// <summary>
		/// Gets Get/Sets the second input image factor.
		/// </summary>
		public float Factor2
		{
			get { return this.factor2; }
			set
			{
				if (value <= 0) { throw new ArgumentOutOfRangeException("value"); }
				this.factor2 = value;
			}
		}

		/// <summary>
		/// Gets/Sets the offset of the first input image.
		/// </summary>
		public float Offset1 { get; set; }

		/// <summary>
		/// Gets/Sets strength-channel offset.
		/// </summary>
		public float Offset2 { get; set; }

		/// <summary>
		/// Gets/Sets result-image offset.
		/// </summary>
		public float Offset { get; set; }

		/// <summary>
		/// Gets/Sets the first input image threshold.
		/// </summary>
		public float Threshold1 { get; set; }

		/// <summary>
		/// Gets/Sets the second input image threshold.
		/// </summary>
		public float Threshold2 { get; set; }

		/// <summary>
		/// Gets or sets the output pixeltype.
		/// </summary>
		public PixelType? OutputPixelType
		{
			get
			{
				return this.outputPixelType;
			}
			set
			{
				// The output type is checked against the same list as the inputs (Gray8, Gray16,
				// Gray32Float). Null is always accepted.
				if (value.HasValue && !SupportsInputPixelType(value.Value))
				{
					throw new ArgumentException("Must be one of the supported pixel types or null.", "value");
				}
				this.outputPixelType = value;
			}
		}

		/// <summary>
		/// Gets or sets the ratio type.
		/// </summary>
		public RatioMode RatioMode
		{
			get { return this.ratioMode; }
			set { this.ratioMode = value; }
		}

		/// <summary>
		/// Gets/Sets whether pixel values below 0 should be clipped 
		/// at 0 or wrapped-around. The default is false.
		/// </summary>
		public bool ClipNegativeToZero { get; set; }

		/// <summary>
		/// Whether this filter supports the specified input pixel type.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// A primitive is built only to answer this question. The answer depends on the pixel
			// type alone, not on the other settings.
			return GetPrimitive().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// Executes this filter in 2D for the specified input and output image.
		/// </summary>
		/// <param name="input2d"></param>
		/// <param name="input2d2"></param>
		/// <param name="output2d"></param>
		/// <param name="tileContext"></param>
		protected override void Execute2d(Image2d input2d, Image2d input2d2, Image2d output2d, TileContext tileContext)
		{
			// The output plane is sized from the first input before the primitive writes to it.
			// Its pixel type comes from Output, not from OutputPixelType.
			output2d.Initialize(input2d.Width, input2d.Height, this.Output.PixelType);
			this.GetPrimitive().Execute(input2d, input2d2, output2d);
		}
		private ImageRatioPrimitive GetPrimitive()
		{
			// Every setting is copied on each call. The primitive's validating setters receive
			// values this class has already checked.
			return new ImageRatioPrimitive
			{
				Offset = this.Offset,
				Offset1 = this.Offset1,
				Offset2 = this.Offset2,
				Threshold1 = this.Threshold1,
				Threshold2 = this.Threshold2,
				Factor = this.Factor,
				Factor1 = this.Factor1,
				Factor2 = this.Factor2,
				OutputPixelType = this.OutputPixelType,
				RatioMode = this.RatioMode,
				ClipNegativeToZero = this.ClipNegativeToZero
			};
		}
	}
}
