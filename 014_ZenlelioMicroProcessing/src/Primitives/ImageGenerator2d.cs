/*
 * Generates synthetic 2D test patterns. FunctionGenerator builds one-dimensional profiles of a
 * chosen pattern. Execute picks one waveform set from WaveForms, by the input's pixel plane when
 * its original type is colour and set 0 otherwise, and stores it in waveForm. It then locks Output
 * and passes its data to ExecuteOnData.
 */
using System;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class ImageGenerator2d : ImageProcessingPrimitive2d1In1Out
	{
		#region private member
		/// <summary>
		/// Set by Execute from WaveForms before ExecuteOnData runs.
		/// </summary>
		private float[][] waveForm;
		private float[][][] waveForms;
		private int yStart;
		private float maximumGrayValue;
		private float minimumGrayValue;
		#endregion

		#region constructors
		public ImageGenerator2d()
			: base()
		{
		}
		public ImageGenerator2d(Image2d input, Image2d output)
			: base(input, output)
		{
		}
		#endregion

		#region public properties
		public ImageGeneratorPattern Pattern{ get; set;}

		public float[][][] WaveForms
		{
			get
			{
				return this.waveForms;
			}
			set
			{
				this.waveForms = value;
			}
		}

		public int YStart
		{
			get
			{
				return this.yStart;
			}
			set
			{
				this.yStart = value;
			}
		}

		public float MaximumGrayValue
		{
			get
			{
				return this.maximumGrayValue;
			}
			set
			{
				this.maximumGrayValue = value;
			}
		}
		public float MinimumGrayValue
		{
			get
			{
				return this.minimumGrayValue;
			}
			set
			{
				this.minimumGrayValue = value;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns size samples of the pattern. tt covers one full turn, so f counts whole periods
		/// of the checker patterns. tttt runs from −1 to +1 in size steps for the chirp, ramp and
		/// Gaussian shapes. Patterns not listed here leave zeros.
		/// </summary>
		public static float[] FunctionGenerator(int size,
												ImageGeneratorPattern pattern,
												float f, int dimension)
		{
			var sinOfSize = new float[size];
			double t = 2 * Math.PI / size;
			double tt = 0;
			// A tiny phase shift keeps the sine off exactly 0 at the first sample, so Checker
			// starts at +1 instead of −1.
			double pitch = Math.PI * 1E-6;
			double pitchForRamp = 2.0 / (size - 1);
			double tttt = -1.0;
			// Scales the chirp's quadratic phase with the profile length.
			double cu = (size - 1) / 64.0;
			double ck = f * f / 2.0f;

			int ii;

			for (ii = 0; ii < size; ii++, tt += t, tttt += pitchForRamp)
			{
				switch (pattern)
				{
					case ImageGeneratorPattern.Checker:
						sinOfSize[ii] = (Math.Sin(f * tt + pitch) > 0.0) ? (float)1.0 : (float)-1.0;
						break;
					case ImageGeneratorPattern.CosineChecker:
						sinOfSize[ii] = (float)Math.Sin(f * tt + pitch);
						break;
					case ImageGeneratorPattern.ChirpCosine:
						sinOfSize[ii] = (float)Math.Cos(cu * f * Math.PI * tttt * tttt + pitch);
						break;
					case ImageGeneratorPattern.ChirpChecker:
						sinOfSize[ii] = (Math.Cos(cu * f * Math.PI * tttt * tttt + pitch) < 0.0) ? (float)1.0 : (float)-1.0;
						break;
					case ImageGeneratorPattern.Uniform:
						sinOfSize[ii] = 0f;
						break;
					case ImageGeneratorPattern.RampHorizontal:
						// Along dimension 0 this is tttt shifted by one step: size 5 gives −0.5,
						// 0, 0.5, 1, 1.5. Along the other dimension it is a constant 1.
						sinOfSize[ii] = dimension == 0 ? (float)(tttt + pitchForRamp) : 1;
						break;
					case ImageGeneratorPattern.RampVertical:
						sinOfSize[ii] = dimension == 1 ? (float)(tttt + pitchForRamp) : 1;
						break;
					case ImageGeneratorPattern.Ramp:
						// f picks the ramp shape. At 8 it rises as ii/size (size 4 gives 0, 0.25,
						// 0.5, 0.75), and at 16 it falls as 1 − ii/size. Any other value gives a
						// triangle that peaks at 1 in the middle and reaches 0 at both ends.
						if (f == 8)
						{
							sinOfSize[ii] = (float)ii / size;
						}
						else if (f == 16)
						{

							sinOfSize[ii] = 1 - (float)ii / size;
						}
						else
						{
							sinOfSize[ii] = (float)(1 - Math.Abs(tttt));
						}
						break;
					case ImageGeneratorPattern.Gaussian:
						// With ck = f²/2 and f = 2, both ends fall to e^−2 ≈ 0.135.
						sinOfSize[ii] = (float)Math.Exp(-ck * tttt * tttt);
						break;
					default:
						break;
				}
			}
			return sinOfSize;

		}

		public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
		{
			if (pixelType != PixelType.Gray8 && pixelType != PixelType.Gray16 && pixelType != PixelType.Gray32Float)
				return false;
			return true;
		}

		#endregion

		#region public methods
		public override void Execute()
		{
			// WaveForms must hold set 0, plus one set per plane index for colour input, or the
			// lookup throws IndexOutOfRangeException.
			if (this.Input != null && PixelHelper.GetIsColor(this.Input.PixelTypeOrg))
			{
				this.waveForm = this.waveForms[this.Input.PixelPlane];
			}
			else
			{
				this.waveForm = this.waveForms[0];
			}
			using (new ImageDataLock(this.Output))
			{
				ExecuteOnData(this.Output.Data);
			}
		}
		/// <summary>
		/// Fills the output with the separable pattern: each pixel is the product of the X table
		/// at its column and the Y table at YStart plus its row (the tables of the selected set,
		/// see Execute), mapped onto the gray range.
		/// </summary>
		public unsafe void ExecuteOnData(Image2dData outputData)
		{
			float[] waveX = this.waveForm[0];
			float[] waveY = this.waveForm[1];
			int width = outputData.Width;
			var values = new float[width];
			byte* buffer = (byte*)outputData.GetDataBuffer();
			for (int y = 0; y < outputData.Height; y++)
			{
				int iy = this.yStart + y;
				float fy = iy < waveY.Length ? waveY[iy] : 0f;
				for (int x = 0; x < width; x++)
				{
					values[x] = MapToGray(Pattern, this.minimumGrayValue, this.maximumGrayValue, (x < waveX.Length ? waveX[x] : 0f) * fy);
				}

				WriteRow(buffer + (long)y * outputData.Stride, outputData.PixelType, values);
			}
		}

		/// <summary>
		/// The pattern value of one pixel mapped onto the gray range: Ramp and Gaussian run from 0
		/// to 1 and map onto Minimum..Maximum directly; the other patterns run from -1 to 1 (the
		/// horizontal and vertical ramps are clipped there) and map their midpoint to the middle of
		/// the range. ImageGenerator gives Uniform the minimum as both ends.
		/// </summary>
		internal static float MapToGray(ImageGeneratorPattern pattern, float minimumGrayValue, float maximumGrayValue, float value)
		{
			float unit = (pattern == ImageGeneratorPattern.Ramp || pattern == ImageGeneratorPattern.Gaussian)
				? value
				: (value + 1f) * 0.5f;
			unit = unit < 0f ? 0f : (unit > 1f ? 1f : unit);
			return minimumGrayValue + unit * (maximumGrayValue - minimumGrayValue);
		}

		/// <summary>
		/// Writes the gray values of one row into a Gray8, Gray16 or Gray32Float line, rounded and
		/// clipped for the integer types.
		/// </summary>
		internal static unsafe void WriteRow(byte* line, PixelType pixelType, float[] values)
		{
			for (int x = 0; x < values.Length; x++)
			{
				float v = values[x];
				switch (pixelType)
				{
					case PixelType.Gray8:
						line[x] = (byte)(v < 0 ? 0 : (v > 255 ? 255 : v + 0.5f));
						break;
					case PixelType.Gray16:
						((ushort*)line)[x] = (ushort)(v < 0 ? 0 : (v > 65535 ? 65535 : v + 0.5f));
						break;
					default:
						((float*)line)[x] = v;
						break;
				}
			}
		}
		#endregion

	}
}
