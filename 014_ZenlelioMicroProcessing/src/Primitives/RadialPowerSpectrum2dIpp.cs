/*
 * Computes the same radial power spectrum as the managed variant, but a native IPP power-spectrum
 * routine fills a real float image. That image is sized to the largest powers of two that fit
 * within the input's width and height. CalculateRadialPowerSpectrum then reduces it by radius into
 * a one-row float image, linear or logarithmic, working in parallel over cached index groups. The
 * Initialize and Check methods share the power-of-two size rule, so an output sized by one is
 * accepted by the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Ipp;


namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// 2Dimensional radial power spectrum processing pritimive for 32Bit float pixel type.
	/// </summary>
	public sealed partial class RadialPowerSpectrum2dIpp : RadialPowerSpectrum2dBase
	{
		public override void InitializeFftImage(Image2d input, Image2d fftImage)
		{
			if (input == null) { throw new ArgumentNullException("input"); }
			if (fftImage == null) { throw new ArgumentNullException("fftImage"); }
			
			// Each side is rounded down to a power of two. For example, 640x480 needs a 512x256
			// float image.
			int xr = CropToPowerOfTwo(input.Width);
			int yr = CropToPowerOfTwo(input.Height);

			if (fftImage.Width < xr || fftImage.Height < yr || fftImage.PixelType != PixelType.Gray32Float)
			{
				fftImage.Initialize(xr, yr, PixelType.Gray32Float);
			}
		}

		public override void InitializePowerSpectrumImage(Image2d input, Image2d radialPowerSpectrum, int binning)
		{
			if (input == null) { throw new ArgumentNullException("input"); }
			if (radialPowerSpectrum == null) { throw new ArgumentNullException("radialPowerSpectrum"); }
			if (binning < 1) { throw new ArgumentOutOfRangeException("binning"); }

			int xr = CropToPowerOfTwo(input.Width);
			int yr = CropToPowerOfTwo(input.Height);

			// For example, a 512x256 image with binning 2 gives (128+1)/2 = 64 bins.
			int r = (Math.Min(yr, xr) / 2 + 1) / binning;

			if (radialPowerSpectrum.Width < r || radialPowerSpectrum.Height < 1 || radialPowerSpectrum.PixelType != PixelType.Gray32Float)
			{
				radialPowerSpectrum.Initialize(r, 1, PixelType.Gray32Float);
			}
		}

		internal override void CalculateRadialPowerSpectrum()
		{
			rps.CalculateRadialPowerSpectrum(FftImage, RadialPowerSpectrum, Binning, IsLogarithmic);
		}

		internal override void CheckFftImage(Image2d fftImage, int inputHeight, int inputWidth)
		{
			if (fftImage == null)
			{
				throw ProcessingExceptionHelper.MissingOutput(ToString(), (int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
			if (fftImage.PixelType != PixelType.Gray32Float)
			{
				throw ProcessingExceptionHelper.UnsupportedOutputPixelType(ToString(), fftImage.PixelType,
					(int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
			// These are the same power-of-two sizes used by InitializeFftImage, so an image it
			// created passes these checks.
			int xr = CropToPowerOfTwo(inputWidth);
			int yr = CropToPowerOfTwo(inputHeight);
			if (fftImage.Width < xr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.X, fftImage.Width, ">= " + xr, (int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}

			if (fftImage.Height < yr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.Y, fftImage.Height, ">= " + yr, (int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
		}

		internal override void CheckSpectrum(Image2d spectrum, int inputWidth, int inputHeight)
		{
			if (spectrum == null)
			{
				throw ProcessingExceptionHelper.MissingOutput(ToString(), (int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}
			if (spectrum.PixelType != PixelType.Gray32Float)
			{
				throw ProcessingExceptionHelper.UnsupportedOutputPixelType(ToString(), spectrum.PixelType, (int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}

			int xr = CropToPowerOfTwo(inputWidth);
			int yr = CropToPowerOfTwo(inputHeight);
			int r = (System.Math.Min(yr, xr) / 2 + 1) / Binning;
			if (spectrum.Width < r)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.X, spectrum.Width, ">= " + r, (int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}
			yr = 1;
			if (spectrum.Height < yr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.Y, spectrum.Height, ">= " + yr,
					(int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}
		}

		internal override void FourierTransform(Image2d image, Image2d output)
		{
			// Both images stay locked while native code writes through their raw buffer addresses.
			using (new ImageDataLock(new[] {image, output}))
			{
				// Source and destination are passed as raw buffers with their strides. The region
				// arguments start at the origin and take the output's width and height.
				IppPrimitives.PowerSpectrum(PixelType.Gray32Float, image.GetDataBufferAtOffset(), image.Width, image.Height, 0,0,output.Width, output.Height, image.Stride, PixelType.Gray32Float, output.GetDataBufferAtOffset(), output.Stride, 3);
				
			}
		}
		
		/// <summary>
		/// One worker instance keeps its partition cache across calls.
		/// </summary>
		private readonly RadialPowerSpectrumParallel rps = new RadialPowerSpectrumParallel();
		
		/// <summary>
		/// The shifted ORs copy the highest set bit into every lower bit, and subtracting
		/// x&gt;&gt;1 leaves only that top bit. For example, 640 becomes 1023 and then 1023 - 511 =
		/// 512. Exact powers of two are returned unchanged, and 0 gives 0.
		/// </summary>
		private static uint CropToPowerOfTwo(uint x)
		{
			x |= (x >> 1);
			x |= (x >> 2);
			x |= (x >> 4);
			x |= (x >> 8);
			x |= (x >> 16);
			return x - (x >> 1);
		}
		
		private static int CropToPowerOfTwo(int positiveInt)
		{
			// Negative values are rejected because the cast to uint would turn them into very
			// large numbers.
			if (positiveInt < 0) { throw new ArgumentOutOfRangeException("positiveInt"); }
			return (int) CropToPowerOfTwo((uint) positiveInt);
		}


		private sealed partial class RadialPowerSpectrumParallel
		{
			private ILookup<int, Partitioning.Triple> partioning;
			private int partitionBinning;
			private int partitionRmax0;
			
			[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "ZenlelioMacroLMSim.ZenlelioDrivesSim.Processing.PixelUtility.AddComplex``1(``0@,ZenlelioDrivesSim.Processing.Gray64ComplexFloatPixel@)")]
			public unsafe void CalculateRadialPowerSpectrum(Image2d fftImage, Image2d output, int binning, bool logarithmic)
			{
				// For example, a 512x256 FFT image gives 129. With an output 64 wide and binning
				// 2, this is then limited to 128.
				int rmax0 = (Math.Min(fftImage.Height, fftImage.Width)/2 + 1);
				rmax0 = System.Math.Min(rmax0, output.Width*binning); // to reduce dynamic range without binning

				output.Clear(0F);

				var inp = (float**) fftImage.GetDataLines();
				var radialPowerSpectrum = (float**) output.GetDataLines();

				var partition = Partition(rmax0, binning);

				Action<IGrouping<int, Partitioning.Triple>> workOnSegment;
				if (logarithmic)
				{
					workOnSegment = g => DoSegmentLog(inp, radialPowerSpectrum, g);
				}
				else
				{
					workOnSegment = g => DoSegment(inp, radialPowerSpectrum, g);
				}

				Parallel.ForEach(partition, workOnSegment);

			}

			private IEnumerable<IGrouping<int, Partitioning.Triple>> Partition(int rmax0, int binning)
			{
				// The index triples are rebuilt only when the radius limit or the binning differs
				// from the cached values.
				if (partioning == null || partitionRmax0 != rmax0 || partitionBinning != binning)
				{
					partioning = Partitioning.GenerateIndexTriples(rmax0, binning)
						                     .ToLookup(t => t.R);
					partitionRmax0 = rmax0;
					partitionBinning = binning;
				}
				return partioning;
			}
		}
	}
}
