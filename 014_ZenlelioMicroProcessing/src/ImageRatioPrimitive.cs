/*
 * Computes a ratio image from two image planes of Gray8, Gray16 or Gray32Float pixels. Execute
 * opens access to both inputs and the output and sends the data to a single- or dual-wavelength
 * path chosen by RatioMode. Each path turns the user settings into a multiplier, offsets and,
 * where they apply, scaled thresholds, and then calls the pixel loop overloads of ExecuteOnData
 * and ExecuteOnDataWithSingleWavelength. The factors must be positive because they are used as
 * divisors, and the output type, when one is set, must be a supported input type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// ImageRatioPrimitive
	/// </summary>
	public partial class ImageRatioPrimitive : ImageProcessingPrimitive2d2In1Out
	{
		/// <summary>
		/// Default to 1, so an unset factor leaves values unscaled. The setters keep them above 0
		/// because they are used as divisors below.
		/// </summary>
		private float factor = 1;
		private float factor1 = 1;
		private float factor2 = 1;
		private RatioMode ratioMode;
		private PixelType? outputPixelType;

		/// <summary>
		/// Gets Get/Sets the resulting image factor.
		/// </summary>
		public float Factor
		{
			get { return this.factor; }
			set
			{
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
				// Null is allowed. A non-null type must pass the same check as the input images.
				if (value.HasValue && !SupportsInputPixelType(value.Value))
				{
					throw new ArgumentException("Must be one of the supported pixel types or null.", "value");
				}
				this.outputPixelType = value;
			}
		}
		/// <summary>
		/// Gets RatioMode.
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
		/// Tests whether pixels with the specified pixel type are supported. 
		/// </summary>
		/// <param name="pixelType">The pixel type</param>
		/// <returns>True if the pixel type is supported, otherwise false.</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Only single-channel grayscale types of 8 bit, 16 bit and 32-bit float are accepted.
			// Every other pixel type returns false.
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

		/// <summary>
		/// Core method that executes this primitive.
		/// </summary>
		public override void Execute()
		{
			// All three images are opened before any pixel is touched and closed afterwards in the
			// same order.
			this.Input.BeginAccess();
			this.Input2.BeginAccess();
			this.Output.BeginAccess();
			this.ExecuteOnData(this.Input.Data, this.Input2.Data, this.Output.Data);
			this.Input.EndAccess();
			this.Input2.EndAccess();
			this.Output.EndAccess();
		}

		private void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outpData)
		{
			// Only the two named modes produce pixels. Any other RatioMode value leaves the output
			// data as initialized.
			switch (this.RatioMode)
			{
				case RatioMode.SingleWavelength:
					this.ExecuteOnDataWithSingleWavelength(inpData1, inpData2, outpData);
					break;
				case RatioMode.DualWavelength:
					this.ExecuteOnDataWithDualWavelength(inpData1, inpData2, outpData);
					break;
				default:
					break;
			}
		}

		private void ExecuteOnDataWithDualWavelength(Image2dData inpData1, Image2dData inpData2, Image2dData outpData)
		{
			// Each channel offset is divided by its own factor, and the factors fold into one
			// multiplier. Example: Offset1 100, Factor1 2 gives off 50; Offset2 40, Factor2 4
			// gives off2 10; Factor 1000 gives mul 2 / 4 × 1000 = 500. Offset goes through
			// unchanged as off1.
			float off = this.Offset1 / this.Factor1;
			float off2 = this.Offset2 / this.Factor2;

			float mul = this.Factor1 / this.Factor2 * this.Factor;

			float off1 = this.Offset;
			float epsilon = 1e-24f;
			// Both thresholds count as unset when their magnitude is below 1e-24, and then the
			// overload without thresholds is used. If either one is set, both are scaled and
			// passed on.
			if (Math.Abs(this.Threshold1) < epsilon && Math.Abs(this.Threshold2) < epsilon)
			{
				this.ExecuteOnData(inpData1, inpData2, outpData, mul, off1, off, off2);
			}
			else
			{
				// Thresholds are divided by their channel factors, like the offsets. Example:
				// Threshold1 60 with Factor1 2 gives 30.
				float mthreshold1 = this.Threshold1 / this.Factor1;
				float mthreshold2 = this.Threshold2 / this.Factor2;
				this.ExecuteOnData(inpData1, inpData2, outpData, mul, off1, off, off2, mthreshold1, mthreshold2);
			}
		}

		private void ExecuteOnDataWithSingleWavelength(Image2dData inpData1, Image2dData inpData2, Image2dData outpData)
		{
			// Single-wavelength mode ignores Offset2 and Threshold2. Example: Offset1 100, Factor1
			// 2, Factor2 4, Factor 1000, Offset 5 gives off 50, mul 500, off1 5 − 1000 = −995,
			// off2 −4 / 2 = −2, and mthreshold Threshold1 / 2. Offset is also passed on raw.
			float off = this.Offset1 / this.Factor1;

			float mul = this.Factor1 / this.Factor2 * this.Factor;

			float off1 = this.Offset - this.Factor;

			float mthreshold = this.Threshold1 / this.Factor1;

			float off2 = -this.Factor2 / this.Factor1;
			this.ExecuteOnDataWithSingleWavelength(inpData1, inpData2, outpData, this.Offset, mul, off1, off, off2, mthreshold);
		}
	}
}
