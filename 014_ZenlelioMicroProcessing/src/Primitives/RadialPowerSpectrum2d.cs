/*
 * Computes a radial power spectrum to judge focus. FourierTransform runs a forward complex DFT,
 * with a Hanning window and 1/sqrt(N) normalization, into a half-width complex image.
 * CalculateRadialPowerSpectrum then reduces that image by radius into a one-row float image,
 * either linear or logarithmic. The Initialize methods size the two outputs, and the Check methods
 * validate outputs a caller supplies, using the same size formulas. CalculateRadialPowerSpectrum
 * reads FftImage, so it relies on the transform having filled that image first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// 2Dimensional radial power spectrum processing pritimive
	/// </summary>
	public sealed partial class RadialPowerSpectrum2d : RadialPowerSpectrum2dBase
	{
		public override void InitializeFftImage(Image2d input, Image2d fftImage)
		{
			if (input == null) { throw new ArgumentNullException("input"); }
			if (fftImage == null) { throw new ArgumentNullException("fftImage"); }

			// Only Width/2+1 columns are kept, the non-redundant half of the spectrum of a real
			// image. For example, a 640x480 input needs a 321x480 complex image.
			int xr = input.Width / 2 + 1;
			int yr = input.Height;

			// The image is reinitialized only when it is too small or has the wrong pixel type. A
			// larger image of the right type is reused as it is.
			if (fftImage.Width < xr || fftImage.Height < yr || fftImage.PixelType != PixelType.Gray64ComplexFloat)
			{
				fftImage.Initialize(xr, yr, PixelType.Gray64ComplexFloat);
			}
		}

		public override void InitializePowerSpectrumImage(Image2d input, Image2d radialPowerSpectrum, int binning)
		{
			if (input == null) { throw new ArgumentNullException("input"); }
			if (radialPowerSpectrum == null) { throw new ArgumentNullException("radialPowerSpectrum"); }
			if (binning < 1) { throw new ArgumentOutOfRangeException("binning"); }

			// Integer division sets the number of radius bins. For example, 640x480 with binning 2
			// gives (240+1)/2 = 120 bins.
			int r = (Math.Min(input.Height, input.Width) / 2 + 1) / binning;

			if (radialPowerSpectrum.Width < r || radialPowerSpectrum.Height < 1 || radialPowerSpectrum.PixelType != PixelType.Gray32Float)
			{
				radialPowerSpectrum.Initialize(r, 1, PixelType.Gray32Float);
			}
		}

		internal override void FourierTransform(Image2d image, Image2d output)
		{
			// One tile covers the whole image, so the transform runs once over the full input and
			// output without splitting them into tiles.
			Int32Rect imageRect = new Int32Rect(0, 0, image.Width, image.Height);
			Int32Rect outputRect = new Int32Rect(0, 0, output.Width, output.Height);

			fft.TileContext = new TileContext(imageRect)
			{
				InputRect = imageRect,
				InputBoundingRect = imageRect,
				OutputRect = outputRect,
				OutputBoundingRect = outputRect
			};

			fft.Execute(image, output);
		}

		internal override void CalculateRadialPowerSpectrum()
		{
			rsp.CalculateRadialPowerSpectrum(FftImage, RadialPowerSpectrum, Binning, IsLogarithmic);
		}

		internal override void CheckFftImage(Image2d fftImage, int inputHeight, int inputWidth)
		{
			if (fftImage == null)
			{
				throw ProcessingExceptionHelper.MissingOutput(ToString(), (int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
			if (fftImage.PixelType != PixelType.Gray64ComplexFloat)
			{
				throw ProcessingExceptionHelper.UnsupportedOutputPixelType(ToString(), fftImage.PixelType,
					(int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
			int xr = inputWidth / 2 + 1;
			if (fftImage.Width < xr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.X, fftImage.Width, ">= " + xr, (int) FftOutput.FftImage, FftOutput.FftImage.ToString());
			}
			int yr = inputHeight;
			if (fftImage.Height < yr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.Y, fftImage.Height, ">= " + yr, (int)FftOutput.FftImage, FftOutput.FftImage.ToString());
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
			// This must match the formula in InitializePowerSpectrumImage, or images that were
			// sized by that method would be rejected here.
			int r = (Math.Min(inputHeight, inputWidth) / 2 + 1) / Binning;
			if (spectrum.Width < r)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.X, spectrum.Width, ">= " + r, (int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}
			int yr = 1;
			if (spectrum.Height < yr)
			{
				throw ProcessingExceptionHelper.WrongOutputSize(ToString(), ImageDimension.Y, spectrum.Height, ">= " + yr,
					(int) FftOutput.RadialPowerSpectrum, FftOutput.RadialPowerSpectrum.ToString());
			}
		}

		/// <summary>
		/// One configured transform is reused by every call on this instance, and each
		/// FourierTransform call replaces its tile context.
		/// </summary>
		private readonly FFT2d fft = new FFT2d {BlockShift = false, ProcessingDimension = ProcessingDimensions.XY, TilingDimension = ProcessingDimensions.XY, ProcessingKind = FourierTransformMode.RealToComplex, Normalization = FTNormalization.OneOverSqrtN, Window = DftWindowMode.Hanning};
		private readonly RadialPowerSpectrumParallel rsp = new RadialPowerSpectrumParallel();


		/// <summary>Utility class that allows putting related methods into one object.</summary>
		private sealed class RadialPowerSpectrumSequential
		{
		}
		private sealed partial class RadialPowerSpectrumParallel
		{
			/// <summary>
			/// The lookup maps each radius key R to its index triples. It is cached together with
			/// the rmax0 and binning values it was built for.
			/// </summary>
			private ILookup<int, Partitioning.Triple> partioning;
			private int partitionRmax0;
			private int partitionBinning;

			[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "ZenlelioDrivesSim.Processing.PixelUtility.AddComplex``1(``0@,ZenlelioDrivesSim.Processing.Gray64ComplexFloatPixel@)")]
			public unsafe void CalculateRadialPowerSpectrum(Image2d fftImage, Image2d output, int binning, bool logarithmic)
			{
				int rmax0 = Math.Min(fftImage.Height, fftImage.Width);
				// For example, a 321x480 FFT image with an output 120 wide and binning 2 gives
				// min(321, 480) = 321, then min(321, 240) = 240.
				rmax0 = Math.Min(rmax0, output.Width*binning); // to reduce dynamic range without binning

				// Zeroing first means no values from an earlier call remain in the spectrum.
				output.Clear(0F);

				var inp = (Gray64ComplexFloatPixel**) fftImage.GetDataLines();
				var radialPowerSpectrum = (float**) output.GetDataLines();
				// Partition is called before the worker is chosen, so the cached lookup is rebuilt
				// at most once per call.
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

				// Each group holds all triples of one key R, and the groups are processed in
				// parallel over the shared row pointers.
				Parallel.ForEach(partition, workOnSegment);
			}

			private IEnumerable<IGrouping<int, Partitioning.Triple>> Partition(int rmax0, int binning)
			{
				// The triples are regenerated only when the radius limit or the binning changes.
				// Repeated frames of the same size reuse the cached lookup.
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
