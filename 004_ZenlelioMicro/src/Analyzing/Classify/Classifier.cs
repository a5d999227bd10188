/*
 * Defines the base classifier, whose single-vector Classify subclasses override. The batch
 * overload calls it once per vector and returns one class index per input row.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class Classifier
	{
		public virtual bool CanClassifySingle
		{
			get
			{
				return true;
			}
		}

		public virtual int FeatureCount { get; set; }

		public virtual int ClassCount { get; set; }

		public virtual int Classify(double[] values)
		{
			return 0;
		}

		public virtual int[] Classify(double[][] values)
		{
		    // A null outer array throws on Length, and an empty one gives an empty result.
		    var n = values.Length;
		    var result = new int[n];
            for(int i = 0; i < n; i++)
            {
                result[i] = Classify(values[i]);
            }
		    return result;
		}

		/// <summary>
		/// Pixel classification: the feature vector of a pixel is its value in every input image,
		/// all vectors go through the batch Classify at once, and output image k gets 255 where the
		/// class index is k and 0 elsewhere (the range that SplitBinary traces).
		/// </summary>
		public unsafe void Classify(CyriTix.Primitives.Image2d[] imagesIn, CyriTix.Primitives.Image2d[] imagesOut)
		{
			int width = imagesIn[0].Width;
			int height = imagesIn[0].Height;
			var values = new double[width * height][];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new double[imagesIn.Length];
			}

			for (int f = 0; f < imagesIn.Length; f++)
			{
				CyriTix.Primitives.Image2d image = imagesIn[f];
				image.BeginAccess();
				try
				{
					System.IntPtr* lines = (System.IntPtr*)image.GetDataLines();
					for (int y = 0; y < height; y++)
					{
						byte* line = (byte*)lines[y];
						for (int x = 0; x < width; x++)
						{
							values[y * width + x][f] = ReadPixel(line, x, image.PixelType);
						}
					}
				}
				finally
				{
					image.EndAccess();
				}
			}

			int[] classes = Classify(values);
			for (int k = 0; k < imagesOut.Length; k++)
			{
				CyriTix.Primitives.Image2d image = imagesOut[k];
				image.BeginAccess();
				try
				{
					image.Clear(0);
					System.IntPtr* lines = (System.IntPtr*)image.GetDataLines();
					for (int y = 0; y < height; y++)
					{
						byte* line = (byte*)lines[y];
						for (int x = 0; x < width; x++)
						{
							if (classes[y * width + x] == k)
							{
								WritePixel(line, x, image.PixelType, 255);
							}
						}
					}
				}
				finally
				{
					image.EndAccess();
				}
			}
		}

		private static unsafe double ReadPixel(byte* line, int x, CyriTix.PixelType pixelType)
		{
			switch (pixelType)
			{
				case CyriTix.PixelType.Gray8: return line[x];
				case CyriTix.PixelType.Gray16: return ((ushort*)line)[x];
				case CyriTix.PixelType.Gray32Float: return ((float*)line)[x];
				default: throw new System.NotSupportedException(pixelType.ToString());
			}
		}

		private static unsafe void WritePixel(byte* line, int x, CyriTix.PixelType pixelType, int value)
		{
			switch (pixelType)
			{
				case CyriTix.PixelType.Gray8: line[x] = (byte)value; break;
				case CyriTix.PixelType.Gray16: ((ushort*)line)[x] = (ushort)value; break;
				case CyriTix.PixelType.Gray32Float: ((float*)line)[x] = value; break;
				default: throw new System.NotSupportedException(pixelType.ToString());
			}
		}
	}
}
