/*
 * Accumulates the power sums of values (x, x², x³, x⁴) with min, max and count, and derives mean,
 * sample variance, standard deviation, skewness and excess kurtosis from them in
 * CalculateStatistics. Until that succeeds with a nonzero count, every getter returns NaN.
 * CalculateFromImageData builds one instance per channel from a raw pixel buffer whose size is
 * given in bytes. Gray8, Bgr24 and Bgra32 go through 256-bin histograms and
 * CalculateFromHistogram; the other types are summed directly. Merge adds another instance's sums
 * and recomputes, so merged results equal the statistics of the combined data.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using CyriTix;

	public class Statistics
	{
		private double sum1;
		private double sum2;
		private double sum3;
		private double sum4;
		private double mean;
		private double stdev;
		private double min;
		private double max;
		private double var;
		private double kur;
		private double skew;
		private ulong size;
		/// <summary>
		/// Set only by CalculateStatistics, and only when the count is nonzero.
		/// </summary>
		private bool isValid;

		public Statistics()
		{
			// The extreme start values make the first sample replace both min and max.
			this.min = double.MaxValue;
			this.max = double.MinValue;
			this.size = 0;
			this.isValid = false;
			this.sum1 = this.sum2 = this.sum3 = this.sum4 = 0.0;
		}

		public double Maximum
		{
			get { return (this.isValid ? this.max : double.NaN); }
		}

		public double Minimum
		{
			get { return (this.isValid ? this.min : double.NaN); }
		}

		public double Mean
		{
			get { return (this.isValid ? this.mean : double.NaN); }
		}

		public double Sum
		{
			get { return (this.isValid ? this.sum1 : double.NaN); }
		}

		public double StandardDeviation
		{
			get { return (this.isValid ? this.stdev : double.NaN); }
		}

		public double Variance
		{
			get { return (this.isValid ? this.var : double.NaN); }
		}

		public double Kurtosis
		{
			get { return (this.isValid ? this.kur : double.NaN); }
		}

		public double Skewness
		{
			get { return (this.isValid ? this.skew : double.NaN); }
		}

		public double Count
		{
			get { return (this.isValid ? this.size : double.NaN); }
		}

		unsafe public static Statistics[] CalculateFromImageData(IntPtr buffer, int size, PixelType pixelType, StatisticsEvaluationMode evaluationMode)
		{
			// calculate for each channel
			int channelCount = PixelHelper.GetComponentCount(pixelType);
			// In Absolute mode, a float type with 2 or 6 components is reduced to half as many
			// channels, because each re/im pair is turned into one magnitude; for example 6
			// becomes 3.
			if ((evaluationMode == StatisticsEvaluationMode.Absolute) && (!PixelHelper.GetIsInteger(pixelType)) && (channelCount == 2 || channelCount == 6))
			{
				channelCount /= 2;
			}
			Statistics[] returnArray = new Statistics[channelCount];
			for (int j = 0; j < channelCount; j++)
			{
				returnArray[j] = new Statistics();
			}

			// special handling of integer type:
			// use histogram
			switch (pixelType)
			{
				// The 8-bit types return early here, so evaluationMode has no effect on them.
				case PixelType.Gray8:
					{
						ulong[] histogramValues = new ulong[256];
						Histogrammer.HistogramGray8(buffer, histogramValues, size, null);
						returnArray[0].CalculateFromHistogram(histogramValues);
						return returnArray;
					}

				case PixelType.Bgr24:
					{
						ulong[][] histogramValues = new ulong[3][] { new ulong[256], new ulong[256], new ulong[256] };
						Histogrammer.HistogramBgr24(buffer, histogramValues, size, null);
						for (int j = 0; j < 3; j++)
						{
							returnArray[j].CalculateFromHistogram(histogramValues[j]);
						}
						return returnArray;
					}

				case PixelType.Bgra32:
					{
						ulong[][] histogramValues = new ulong[4][] { new ulong[256], new ulong[256], new ulong[256], new ulong[256] };
						Histogrammer.HistogramBgra32(buffer, histogramValues, size, null);
						for (int j = 0; j < 4; j++)
						{
							returnArray[j].CalculateFromHistogram(histogramValues[j]);
						}
						return returnArray;
					}
			}

			// malloc (init to 0 done in ctor, $$ done here again too :) )
			double[] sum1 = new double[channelCount];
			double[] sum2 = new double[channelCount];
			double[] sum3 = new double[channelCount];
			double[] sum4 = new double[channelCount];
			double[] min = new double[channelCount];
			double[] max = new double[channelCount];
			for (int j = 0; j < channelCount; j++)
			{
				sum1[j] = sum2[j] = 0.0;
				sum3[j] = sum4[j] = 0.0;

				min[j] = double.MaxValue;
				max[j] = double.MinValue;
			}

			switch (pixelType)
			{
				// int 16 images: 
				// adjust nr of pixels
				// for all channels: sum up values und squares
				case PixelType.Gray16:
					{
						// Converts the byte count to a ushort count, which for one channel is also
						// the pixel count.
						size /= 2;

						ushort* buffer16 = (ushort*)buffer.ToPointer();
						int idx = 0;
						while (idx < size)
						{
							double pixel = buffer16[idx++];
							double pixelSquared = pixel * pixel;

							if (pixel < min[0])
							{
								min[0] = pixel;
							}
							if (pixel > max[0])
							{
								max[0] = pixel;
							}

							sum1[0] += pixel;
							sum2[0] += pixelSquared;
							sum3[0] += pixelSquared * pixel;
							sum4[0] += pixelSquared * pixelSquared;
						}
					}
					break;

				case PixelType.Bgr48:
					{
						// Example: 12 bytes become 6 ushorts; the loop consumes 3 per pixel, and
						// the division by 3 below leaves 2 pixels.
						size /= 2;

						ushort* buffer16 = (ushort*)buffer.ToPointer();
						// mind the 3 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 3; j++)
							{
								double pixel = buffer16[idx++];
								double pixelSquared = pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}

						// compensate for 3 channels
						size /= 3;
					}
					break;

				// float 32 image:
				// for all channels: sum up values und squares
				case PixelType.Gray32Float:
					// Absolute mode takes |value| before min, max and all sums, so these
					// statistics describe magnitudes.
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						int idx = 0;
						while (idx < size)
						{
							float pixel = Math.Abs(bufferFloat[idx++]);
							// The cast comes before the multiply, so the square and higher powers
							// are formed in double precision.
							double pixelSquared = (double)pixel * pixel;

							if (pixel < min[0])
							{
								min[0] = pixel;
							}
							if (pixel > max[0])
							{
								max[0] = pixel;
							}

							sum1[0] += pixel;
							sum2[0] += pixelSquared;
							sum3[0] += pixelSquared * pixel;
							sum4[0] += pixelSquared * pixelSquared;
						}
					}
					else
					{
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						int idx = 0;
						while (idx < size)
						{
							float pixel = bufferFloat[idx++];
							double pixelSquared = (double)pixel * pixel;

							if (pixel < min[0])
							{
								min[0] = pixel;
							}
							if (pixel > max[0])
							{
								max[0] = pixel;
							}

							sum1[0] += pixel;
							sum2[0] += pixelSquared;
							sum3[0] += pixelSquared * pixel;
							sum4[0] += pixelSquared * pixelSquared;
						}
					}
					break;

				case PixelType.Bgr96Float:
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						// mind the 3 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 3; j++)
							{
								float pixel = Math.Abs(bufferFloat[idx++]);
								double pixelSquared = (double)pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}
					}
					else
					{
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						// mind the 3 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 3; j++)
							{
								float pixel = bufferFloat[idx++];
								double pixelSquared = (double)pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}
					}

					// compensate for 3 channels
					size /= 3;
					break;

				// complex float 64 images
				// for all channels: sum up values und squares
				case PixelType.Gray64ComplexFloat:
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						// Example: 16 bytes become 4 floats; each pass consumes a re, im pair,
						// e.g. 3 and 4 give magnitude 5. The division by 2 further down leaves 2
						// pixels.
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						int idx = 0;
						while (idx < size)
						{
							float value1 = bufferFloat[idx++];
							float value2 = bufferFloat[idx++];
							float pixel = (float)Math.Sqrt((double)(value1 * value1 + value2 * value2));
							double pixelSquared = (double)pixel * pixel;

							if (pixel < min[0])
							{
								min[0] = pixel;
							}
							if (pixel > max[0])
							{
								max[0] = pixel;
							}

							sum1[0] += pixel;
							sum2[0] += pixelSquared;
							sum3[0] += pixelSquared * pixel;
							sum4[0] += pixelSquared * pixelSquared;
						}
					}
					else
					{
						// Without Absolute mode, the real and imaginary parts are kept as two
						// separate channels, matching the unhalved channel count.
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						// mind the 2 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 2; j++)
							{
								float pixel = bufferFloat[idx++];
								double pixelSquared = (double)pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}
					}

					// compensate for 2 channels
					size /= 2;
					break;

				case PixelType.Bgr192ComplexFloat:
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						// Each of the 3 channels consumes a re, im pair, so one pixel takes 6
						// floats either way. Example: 48 bytes become 12 floats, and the division
						// by 6 leaves 2 pixels.
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						// mind the 3 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 3; j++)
							{
								float value1 = bufferFloat[idx++];
								float value2 = bufferFloat[idx++];
								float pixel = (float)Math.Sqrt((double)(value1 * value1 + value2 * value2));
								double pixelSquared = (double)pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}
					}
					else
					{
						size /= 4;

						float* bufferFloat = (float*)buffer.ToPointer();
						// mind the 6 channels
						int idx = 0;
						while (idx < size)
						{
							for (int j = 0; j < 6; j++)
							{
								float pixel = bufferFloat[idx++];
								double pixelSquared = (double)pixel * pixel;

								if (pixel < min[j])
								{
									min[j] = pixel;
								}
								if (pixel > max[j])
								{
									max[j] = pixel;
								}

								sum1[j] += pixel;
								sum2[j] += pixelSquared;
								sum3[j] += pixelSquared * pixel;
								sum4[j] += pixelSquared * pixelSquared;
							}
						}
					}

					// compensate for 6 values per pixel
					size /= 6;
					break;
			}

			// now finally calculate values for all channels from sum{1..4}, min, max and size
			// this is the same for int16 and int32
			for (int j = 0; j < channelCount; j++)
			{
				returnArray[j].sum1 = sum1[j];
				returnArray[j].sum2 = sum2[j];
				returnArray[j].sum3 = sum3[j];
				returnArray[j].sum4 = sum4[j];

				returnArray[j].min = min[j];
				returnArray[j].max = max[j];
				returnArray[j].size = (ulong)size;

				returnArray[j].CalculateStatistics();
			}

			return returnArray;
		}

		public void Merge(Statistics other)
		{
			// An invalid other instance contributes nothing; otherwise raw sums and counts are
			// added, which makes the result exact rather than an average of averages.
			if (other.isValid)
			{
				this.sum1 += other.sum1;
				this.sum2 += other.sum2;
				this.sum3 += other.sum3;
				this.sum4 += other.sum4;

				this.size += other.size;

				this.min = Math.Min(this.min, other.min);
				this.max = Math.Max(this.max, other.max);

				CalculateStatistics();
			}
		}

		public override string ToString()
		{
			return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", this.Minimum, this.Maximum, this.Mean);
		}

		// calculate values from sum{1..4}, min, max and size
		protected void CalculateStatistics()
		{
			// Resetting first means the empty case returns invalid with NaN results.
			this.isValid = false;
			this.var = double.NaN;
			this.stdev = double.NaN;
			this.skew = double.NaN;
			this.kur = double.NaN;
			this.mean = double.NaN;

			if (this.size == 0)
			{
				return;
			}

			double size = this.size;

			// Raw moments E[x] through E[x⁴]. Example with values 1, 2, 3: sum1 = 6 and sum2 = 14
			// give mean 2 and E[x²] ≈ 4.667.
			double mean = sum1 / size;
			double meanSquared = sum2 / size;
			double meanCubed = sum3 / size;
			double meanToThePowerOfFour = sum4 / size;

			double meanSquared2 = mean * mean;

			// variance
			double variance = (meanSquared - meanSquared2);
			this.mean = mean;

			// The n/(n−1) factor turns the result into sample variance, giving 1 and stdev 1 in
			// the example. A single value leaves var and stdev NaN while the mean is valid.
			if (this.size > 1)
			{
				double correcter = size / (size - 1);
				this.var = variance * correcter;
				this.stdev = Math.Sqrt(this.var);
			}

			// skewness
			double vv = Math.Sqrt(variance) * variance;
			this.skew = 0.0;
			if (vv != 0)
			{
				// The numerator is the third central moment E[x³] − 3μE[x²] + 2μ³; in the example
				// it is 12 − 28 + 16 = 0. Zero variance reports skewness 0.
				this.skew = (meanCubed - 3.0 * mean * meanSquared + 2.0 * mean * meanSquared2) / vv;
			}

			// kurtosis
			double vvv = variance * variance;
			this.kur = 0.0;
			if (vvv != 0)
			{
				// The fourth central moment is divided by the squared variance, minus 3, giving
				// excess kurtosis. In the example (32.667 − 96 + 112 − 48)/0.444 − 3 = −1.5.
				this.kur = (meanToThePowerOfFour - 4 * mean * meanCubed + 6 * meanSquared * meanSquared2 - 3 * meanSquared2 * meanSquared2) / vvv - 3.0;
			}

			this.isValid = true;
		}

		/// <summary>
		/// Each bin index is the value and the bin entry its count, added onto the existing fields,
		/// so this expects a freshly constructed instance. Example: bins [0, 2, 0, 1] give size 3,
		/// min 1, max 3 and sum1 5. An all-zero histogram stays invalid.
		/// </summary>
		protected void CalculateFromHistogram(ulong[] histogramArray)
		{
			bool first = false;

			// evaluate histogram
			for (int x = 0; x < histogramArray.Length; x++)
			{
				ulong value = histogramArray[x];

				this.size += value;

				if (!first && value > 0)
				{
					first = true;
					this.min = x;
				}

				if (value > 0)
				{
					this.max = x;
				}

				this.sum1 += (double)value * x;
				this.sum2 += (double)value * x * x;
				this.sum3 += value * Math.Pow(x, 3);
				this.sum4 += value * Math.Pow(x, 4);
			}

			// now go to calculation
			this.CalculateStatistics();
		}
	}
}
