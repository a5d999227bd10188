using CyriTix;
using CyriTix.Primitives;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using Imaging;
	using Imaging.Primitives;

    /// <summary>
	/// Processing class calculates histogram data in an <see cref="Image2d"/>.
	/// </summary>
	public class ImageHistogram2d : ImageProcessingPrimitive2d1In1Out
	{
		#region construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageHistogram2d"/> class.
		/// </summary>
		public ImageHistogram2d()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageHistogram2d"/> class.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		public ImageHistogram2d(Image2d input, Image2d output) :
			base(input, output)
		{
		}
		#endregion

		#region properties

		/// <summary>
		/// Length of the histogram (usually 256).
		/// </summary>
		public int HistogramLength
		{
			get { return histogramLength; }
			set { histogramLength = value; }
		}

		private ImageHistogram2d.HistogramHelper[] histogram;

		private int histogramLength;

		private StatisticsEvaluationMode evaluationMode;

		/// <summary>
		/// Gets a reference to the histogram array.
		/// </summary>
		/// <value>The histogram.</value>
		public Histogram[] Histogram
		{
			// Returns the live HistogramHelper array through array covariance. Storing a plain
			// Histogram into it throws ArrayTypeMismatchException.
			get { return histogram; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to scale histogram.
		/// </summary>
		/// <value><c>true</c> if scale histogram; otherwise, <c>false</c>.</value>
		public bool ScaleHistogram { get; set; }

		/// <summary>
		/// Gets or sets the evaluation mode of the statistics (Absolute (default) or Complex stating values).
		/// </summary>
		/// <value>The evaluation mode.</value>
		public StatisticsEvaluationMode EvaluationMode 
		{
			get { return evaluationMode; }
			set { evaluationMode = value; }
		}

		/// <summary>
		/// Gets a new histogram array.
		/// </summary>
		/// <param name="histogramLength">Histogram length.</param>
		/// <param name="pixelType">Type of the pixel.</param>
		/// <param name="evaluationMode">The evaluation mode.</param>
		/// <param name="isScaled">if set to <c>true</c> is scaled.</param>
		/// <returns>Histogram data array</returns>
		public static Histogram[] GetNewHistogramArray(
			int histogramLength,
			PixelType pixelType,
			StatisticsEvaluationMode evaluationMode,
			bool isScaled)
		{
			// A histogram is scaled if its border positions do not align with the data type
			if ((histogramLength == ((int)PixelHelper.GetMaxValue(pixelType) + 1)))
			{
				// Bins align one-to-one with integer values when there are exactly GetMaxValue + 1
				// of them, so no scaling is needed.
				isScaled = false;
			}

			if (!PixelHelper.GetIsInteger(pixelType))
			{
				// Runs after the alignment check, so floating-point types are always scaled
				// whatever the length.
				isScaled = true;
			}

			int nComp = PixelHelper.GetComponentCount(pixelType);

			if (evaluationMode == StatisticsEvaluationMode.Absolute)
			{
				if ((!PixelHelper.GetIsInteger(pixelType)))
				{
					// In Absolute mode, a floating-point pixel with 2 or 6 components gets one
					// histogram per component pair; for example, 6 components give 3 histograms.
					if ((nComp == 2) | (nComp == 6))
					{
						nComp = nComp / 2;
					}
				}
			}

			HistogramHelper[] histogramArray = new HistogramHelper[nComp];

			for (int i = 0; i < nComp; i++)
			{
				histogramArray[i] = new HistogramHelper(histogramLength, evaluationMode, isScaled);
			}

			return histogramArray;
		}

		/// <summary>
		/// Executes the primitive with the given input image and output image.
		/// </summary>
		/// <exception cref="ProcessingException">Input is null</exception>
		/// <exception cref="ProcessingException">Input has an unsupported/wrong pixel type.</exception>
		public override void Execute()
		{
			VerifyInput(Input);

			// A fresh array on each run. The cast holds because GetNewHistogramArray builds a
			// HistogramHelper array.
			histogram = GetNewHistogramArray(histogramLength, Input.PixelType, evaluationMode, ScaleHistogram) as HistogramHelper[];

			using (ImageDataLock imageLock = new ImageDataLock(Input))
			{
				ExecuteOnData(Input.Data);
			}
		}

		/// <summary>
		/// Initializes the histogram of an Image2d instance.
		/// </summary>
		/// <param name="inputData"> Source 2dImage data object.</param>
		public void ExecuteOnData(Image2dData inputData)
		{
			IntPtr imageBuffer = inputData.GetDataBuffer();
			int strideXBits = inputData.GetStride() * inputData.TotalHeight;
			ulong[][] histArray = new ulong[histogram.Length][];

			// Assume histogram is for full scale range
			float mul = 1.0f;
			float add = 0.0f;
			DataMapping mapping = null;

			for (int i = 0; i < histogram.Length; i++)
			{
				histArray[i] = histogram[i].GetArray();
			}

			// Number of distinct integer values, for example 256 when the maximum is 255.
			double maxVal = PixelHelper.GetMaxValue(inputData.PixelType) + 1;
			bool isInteger = PixelHelper.GetIsInteger(inputData.PixelType);
			// An unscaled integer histogram with fewer bins than the type has values, so counting
			// needs arrays as wide as the largest value present.
			bool useRange = (isInteger) && ((maxVal > histogramLength) && (histogram[0].IsScaled == false));
			bool needsFullCalc = true;
			Statistics[] stats;

			// statistics are needed unless an unscaled integer histogram of up to 256 entries is calculated
			if ((histogramLength > 256) || (histogram[0].IsScaled == true) || !isInteger || useRange)
			{
				// Statistics from the image data come first. The overall extremes across channels
				// feed the sizing and scaling below.
				stats = Statistics.CalculateFromImageData(imageBuffer, strideXBits, inputData.PixelType, evaluationMode);
				double maximum = Double.MinValue;
				double minimum = Double.MaxValue;
				for (int i = 0; i < histogram.Length; i++)
				{
					histogram[i].Merge(stats[i]);
					maximum = Math.Max(maximum, histogram[i].Maximum);
					minimum = Math.Min(minimum, histogram[i].Minimum);
				}

				needsFullCalc = false;

				if (useRange)
				{
					// Counting arrays grow to maximum + 1 so every value present has a slot; for
					// example, data up to 4000 with 256 bins gives 4001 slots. If the data fit,
					// the original arrays are used and nothing is copied back.
					if (maximum + 1 > histogramLength)
					{
						for (int i = 0; i < histArray.Length; i++)
						{
							histArray[i] = new ulong[(int)(maximum + 1)];
						}
					}
					else
					{
						useRange = false;
					}
				}
				else if (isInteger)
				{
					// mul maps the full type range onto the bins. With 256 bins and a maximum of
					// 65535, mul = 255 / 65535 and scale is about 257. mul is 0 only for a single
					// bin. No mapping is built when scale is 1 and offset is 0.
					mul = (float)((histogramLength - 1) / (maxVal - 1));
					double scale = 1.0;
					double offset = 1.0;
					if (mul != 0.0f)
					{
						scale = 1.0f / mul;
						offset = 0.0;
					}
					if (scale != 1.0 || offset != 0.0)
					{
						mapping = new DataMapping(offset, scale, 1.0);
					}
				}
				else
				{
					if (double.IsInfinity(maximum) || double.IsInfinity(minimum) || double.IsNaN(maximum) || double.IsNaN(minimum))
					{
						// Infinite or NaN extremes leave the counts empty. The merged statistics
						// are kept.
						return;
					}
					else
					{
						float range = (float)(maximum - minimum);
						// Chosen so that minimum + add = 0 and (maximum + add) * mul =
						// HistogramLength - 1. For example, values 2..6 with 256 bins give add =
						// -2 and mul = 63.75.
						add = (float)-minimum;

						if (range == 0.0f)
						{
							// A constant image would give a zero range. With range 2 and add
							// raised by 1, the value lands at (HistogramLength - 1) / 2, for
							// example 127.5 for 256 bins.
							range = 2.0f;
							add++;
						}

						mul = (histogramLength - 1) / range;
					}
				}
			}
			bool isComplex = (this.evaluationMode == StatisticsEvaluationMode.Absolute);

			switch (inputData.PixelType)
			{
				case PixelType.Gray8:
					// Integer types receive only mapping. Floating-point and complex types receive
					// mul and add instead.
					Histogrammer.HistogramGray8(
						imageBuffer,
						histArray[0],
						strideXBits,
						mapping);
					break;
				case PixelType.Bgr24:
					Histogrammer.HistogramBgr24(
						imageBuffer,
						histArray,
						strideXBits,
						mapping);
					break;
				case PixelType.Bgra32:
					Histogrammer.HistogramBgra32(
						imageBuffer,
						histArray,
						strideXBits,
						mapping);
					break;
				case PixelType.Gray16:
					Histogrammer.HistogramGray16(
						imageBuffer,
						histArray[0],
						strideXBits,
						mapping);
					break;
				case PixelType.Bgr48:
					Histogrammer.HistogramBgr48(
						imageBuffer,
						histArray,
						strideXBits,
						mapping);
					break;
				case PixelType.Gray32Float:
					Histogrammer.HistogramGray32Float(
						imageBuffer,
						histArray[0],
						strideXBits,
						mul,
						add,
						isComplex);
					break;
				case PixelType.Bgr96Float:
					Histogrammer.HistogramBgr96Float(
						imageBuffer,
						histArray,
						strideXBits,
						mul,
						add,
						isComplex);
					break;
				case PixelType.Gray64ComplexFloat:
					Histogrammer.HistogramGray64ComplexFloat(
						imageBuffer,
						histArray,
						strideXBits,
						mul,
						add,
						isComplex);
					break;
				case PixelType.Bgr192ComplexFloat:
					Histogrammer.HistogramBgr192ComplexFloat(
						imageBuffer,
						histArray,
						strideXBits,
						mul,
						add,
						isComplex);
					break;
			}

			if (useRange)
			{
				for (int i = 0; i < histogram.Length; i++)
				{
					ulong[] destArray = histogram[i].GetArray();
					// Copies back only as many counts as the histogram's own array holds. Counts
					// in the wider slots beyond that are not kept.
					Array.Copy(histArray[i], destArray, destArray.Length);
				}
			}

			if (needsFullCalc)
			{
				for (int i = 0; i < histogram.Length; i++)
				{
					// Statistics are derived from the counts only when none were merged from the
					// image data above.
					histogram[i].CalculateFromHistogram();
				}
			}
		}

		/// <summary>
		/// Implements the <see cref = "ImageProcessingPrimitive.SupportsInputPixelType" /> method.
		/// </summary>
		/// <param name="pixelType">Pixel type.</param>
		/// <returns><c>true</c></returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return true;
		}


		/// <summary>
		/// Exposes protected Histogram members to this primitive.
		/// </summary>
		internal class HistogramHelper : Histogram
		{
			public HistogramHelper(int histogramLength, StatisticsEvaluationMode evaluationMode, bool isScaled)
				: base(histogramLength, evaluationMode, isScaled)
			{
			}

			/// <summary>
			/// Merges the specified stats. (Need this in order to access
			/// the protected function).
			/// </summary>
			/// <param name="stats">The stats.</param>
			public void Merge(Statistics stats)
			{
				// base. is required because this method hides the protected one with the same
				// signature, so an unqualified call would recurse.
				base.Merge(stats);
			}

			/// <summary>
			/// Calculates from histogram.
			/// </summary>
			public void CalculateFromHistogram()
			{
				CalculateFromHistogram(GetArray());
			}
		}
	}
	#endregion
}
