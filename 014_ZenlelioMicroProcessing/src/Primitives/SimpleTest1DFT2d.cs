/*
 * A test primitive for 2D discrete Fourier transforms on 32-bit float images. ExecuteOnData picks
 * the direction from the pixel types: real to complex runs forward, complex to real runs reverse.
 * The other paths run a round trip, either on a built-in impulse array or through a temporary
 * complex image. The 1D line routines compute each output sample as a direct O(n²) sum, using
 * either a cosine/sine table built once per length or calling Math.Cos and Math.Sin for every
 * term, as chosen by useTrigTable. Only the reverse transform scales by 1/n, so a forward then
 * reverse pass returns the original values.
 */
#region Using directives

using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Microsoft.SqlServer.Server;
using Zenlelio.Micro.Processing.Ipp;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	///  SimpleTest1DFT2d	
	/// </summary>
	internal partial class SimpleTest1DFT2d : ImageProcessingPrimitive2d1In1Out
	{
		#region Construction and Destruction

		/// <summary>
		/// Creates a new instance of type <see cref="SimpleTest1DFT2d"/>.
		/// </summary>
		public SimpleTest1DFT2d()
		{
			// Both test arrays are unit impulses at [0,0] with sizes that are not powers of two.
			// The DFT of an impulse is 1 at every frequency, so any deviation in the spectrum or
			// the round trip is easy to spot.
			this.testImageArray1 = new float[3, 4];
			this.testImageArray1[0, 0] = 1.0f;

			this.testImageArray2 = new float[9, 11];
			this.testImageArray2[0, 0] = 1.0f;
		}

		/// <summary>
		/// Creates a new instance of type <see cref="SimpleTest1DFT2d"/>.
		/// </summary>
		/// <param name="input">Input image.</param>
		/// <param name="output">Output image.</param>
		public SimpleTest1DFT2d(Image2d input, Image2d output)
			: base(input, output)
		{
			this.testImageArray1 = new float[3, 4];
			this.testImageArray1[0, 0] = 1.0f;

			this.testImageArray2 = new float[9, 11];
			this.testImageArray2[0, 0] = 1.0f;
		}

		#endregion Construction and Destruction

		#region Public methods

		/// <summary>
		/// Executes this primitive.
		/// </summary>
		public override void Execute()
		{
			// testMode picks the path: 0 transforms Input into Output in one direction, 1 runs the
			// built-in round-trip test, and 2 runs a round trip through a temporary complex
			// buffer.
			int testMode = 0;
			try
			{
				if (testMode == 0)
				{
					this.Input.BeginAccess();
					this.Output.BeginAccess();
					ExecuteOnData(this.Input.Data, this.Output.Data);
				}
				
				else
				if (testMode == 1)
				{
					ExecuteOnDataTest();
				}
				else
				if (testMode == 2)
				{
					this.Input.BeginAccess();
					this.Output.BeginAccess();
					// The temporary spectrum has the same size as Input but complex pixels, and it
					// is disposed after the round trip.
					Image2d mask = new Image2d();
					mask.InitializeFrom(this.Input, Image2dBorder.Empty, PixelType.Gray64ComplexFloat);
					mask.BeginAccess();
					ExecuteOnDataTest2(this.Input.Data, mask.Data, this.Output.Data);
					mask.Dispose();
				}
			
			}
			catch (Exception)
			{
				Console.WriteLine("SimpleTest1DFT2d Exception");
				throw;
			}
		}

		
		public void ExecuteOnData(Image2dData inpData, Image2dData outData)
		{
			try
			{
				// The direction depends on both pixel types together. Gray to complex is forward,
				// complex to gray is reverse, and any other pairing, including gray to gray,
				// throws ArgumentException.
				if (inpData.PixelType == PixelType.Gray32Float && outData.PixelType == PixelType.Gray64ComplexFloat)
				{
					DFT2dForward(inpData, outData);
				}
				else
				if (inpData.PixelType == PixelType.Gray64ComplexFloat && outData.PixelType == PixelType.Gray32Float)
				{
					DFT2dReverse(inpData, outData);
				}
				else
				{
					throw new ArgumentException("SimpleTest1DFT2d: PixelType not supported");
				}
			}
			catch (Exception)
			{
				throw;
			}
		}


		/// <summary>
		/// Determines whether the implementation supports the specified pixel type
		/// for source image processing.
		/// </summary>
		/// <param name="pixelType">Supplied pixel type.</param>
		/// <returns>true, if the implementation suuports the pixel type, false otherwise.</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat);
		}

		#endregion Public methods
		#region Testing DFT Methods
		private double[,] MakeTrigTable(int length)
		{
			// Row 0 holds cos(2πk/n) and row 1 holds sin(2πk/n) for k = 0 to n-1. When the table
			// is disabled the method returns null, and the line routines then call the trig
			// functions directly.
			double[,] table = this.useTrigTable ? new double[2, length] : null;
			if (this.useTrigTable)
			{
				double commonFactor = 2.0 * Math.PI / length;
				for (int i = 0; i < length; i++)
				{
					table[0, i] = Math.Cos(commonFactor * i);
					table[1, i] = Math.Sin(commonFactor * i);
				}
			}
			return table;
		}

		private unsafe void DFT1dLineRtoC(float* inputReal, float* outputComplex, int nPixels, double[,] trigTable)
		{
			double commonFactor = 2.0 * Math.PI / nPixels;
			for (int i = 0; i < nPixels; i++)
			{
				double commonArg = commonFactor * i;
				double sumRe = 0;
				double sumIm = 0;

				for (int j = 0; j < nPixels; j++)
				{
					double re = inputReal[j];
					double re_cos;
					double re_sin;
					if (this.useTrigTable)
					{
						// Indexing by (i*j) % n is valid because the kernel is periodic in n. For
						// example, with n=4, i=3 and j=3, the product 9 reduces to entry 1, which
						// gives the same cosine as 2π·9/4.
						re_cos = trigTable[0, (i * j) % nPixels];
						// The sine is negated, so the forward kernel is e^(-2πi·ij/n). For an
						// input of [1,0,0,0], every output sample is re=1, im=0.
						re_sin = -trigTable[1, (i * j) % nPixels];
					}
					else
					{
						re_cos = Math.Cos(commonArg * j);
						re_sin = -Math.Sin(commonArg * j);
					}

					sumRe += re * re_cos;
					sumIm += re * re_sin;
				}

				//store the real and the imaginary part of current pixel
				outputComplex[2 * i] = (float)sumRe;
				outputComplex[2 * i + 1] = (float)sumIm;
			}
		}

		private unsafe void DFT1dLineCtoR(float* inputComplex, float* outputReal, int nPixels, double[,] trigTable)
		{
			double commonFactor = 2.0 * Math.PI / nPixels;
			// Scaling by 1/n happens only here, in the reverse direction. A spectrum of four ones
			// with n=4 therefore gives 4·(1/4)=1 at index 0 and 0 elsewhere, which rebuilds the
			// impulse.
			double normalizationFactor = 1.0 / nPixels;

			for (int i = 0; i < nPixels; i++)
			{
				double commonArg = commonFactor * i;
				double resultRe = 0;
				double resultIm = 0;

				for (int j = 0; j < nPixels; j++)
				{
					double inRe = inputComplex[2 * j];
					double inIm = inputComplex[2 * j + 1];
					double re_cos, re_sin;

					if (this.useTrigTable)
					{
						re_cos = trigTable[0, (i * j) % nPixels];
						re_sin = trigTable[1, (i * j) % nPixels];
					}
					else
					{
						re_cos = Math.Cos(commonArg * j);
						re_sin = Math.Sin(commonArg * j);
					}

					resultRe += (inRe * re_cos - inIm * re_sin);
					resultIm += (inRe * re_sin + inIm * re_cos);
				}

				// Only the real part of each reconstructed sample is written to the real output
				// line.
				outputReal[i] = (float)(resultRe * normalizationFactor);
			}
		}

		private Image2d MakeResultImage(int width, int height)
		{
			// The image is returned with access already begun, so its Data can be passed straight
			// to the transform.
			Image2d result = new Image2d(width, height, PixelType.Gray32Float);
			result.BeginAccess();
			return result;
		}

		private Image2d MakeComplexImage(int width, int height)
		{
			Image2d result = new Image2d(width, height, PixelType.Gray64ComplexFloat);
			result.BeginAccess();
			// Every complex pixel is pre-filled with a fixed value before being handed to the
			// forward transform.
			result.Clear(239.0f);
			return result;
		}

		public void ExecuteOnDataTest()
		{
			ForwardReverseTestDFT(this.testImageArray1);
		}

		private void ForwardReverseTestDFT(float[,] imageArray)
		{
			// make the image
			Image2d imageF = MakeTestImage(imageArray);
			int width = imageF.Width;
			int height = imageF.Height;

			// create complex image
			Image2d imageC = MakeComplexImage(width, height);

			// Use transform methods in SimpleTest1DFT2d
			DFT2dForward(imageF.Data, imageC.Data);

			// create result image
			Image2d imageFResult = MakeResultImage(width, height);

			// Use transform methods in SimpleTest1DFT2d
			DFT2dReverse(imageC.Data, imageFResult.Data);

			// Clean up
			imageF.Dispose();
			imageC.Dispose();
			imageFResult.Dispose();
		}



		/// <summary>
		/// A gray input is sent through the caller's complex buffer and back to a gray output, so
		/// for a valid round trip outData should reproduce inpData.
		/// </summary>
		public void ExecuteOnDataTest2(Image2dData inpData, Image2dData spectralData, Image2dData outData)
		{
			try
			{
				if (inpData.PixelType == PixelType.Gray32Float && outData.PixelType == PixelType.Gray32Float)
				{
					DFT2dForward(inpData, spectralData);

					DFT2dReverse(spectralData, outData);
				}
				else
				{
					throw new ArgumentException("SimpleTest1DFT2d: PixelType not supported");
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion


		/// <summary>
		/// This flag is read both when building the table and inside every inner loop, so it must
		/// not change between MakeTrigTable and the line transforms that use that table.
		/// </summary>
		bool useTrigTable = true;
		float[,] testImageArray1;
		float[,] testImageArray2;


	}
}
