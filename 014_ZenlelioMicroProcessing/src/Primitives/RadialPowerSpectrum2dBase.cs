/*
 * Implements the shared flow of radial power spectrum primitives: check the images,
 * Fourier-transform the input, then reduce the FFT to a radial spectrum. Subclasses supply the
 * transform, the buffer checks, the initialisation and the radial reduction. Partitioning
 * generates the radius index for each quarter-plane offset, and static helpers measure spectrum
 * rows.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    public abstract partial class RadialPowerSpectrum2dBase : ImageProcessingPrimitive
    {
        private int binning = 1;

        internal RadialPowerSpectrum2dBase()
        {
        }

        /// <summary>
        /// Values below one are rejected by the setter, so division by the binning never sees zero.
        /// </summary>
        [ValueRange(true, MinInclusive=1.0)]
        public int Binning
        {
            get => 
                this.binning;
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Binning must be greater than or equal to one.");
                }
                this.binning = value;
            }
        }

        public Image2d FftImage { get; set; }

        public Image2d Input { get; set; }

        public bool IsLogarithmic { get; set; }

        public Image2d RadialPowerSpectrum { get; set; }

        /// <summary>
        /// Returns one value per row of the spectrum image, with each row reduced by
        /// SumDiffsSquaredUnsafe over its full width.
        /// </summary>
        public static double[] SumDiffsSquared(Image2d spectra)
        {
            if (spectra == null)
            {
                throw new ArgumentNullException("spectra");
            }
            double[] target = new double[spectra.Height];
            int width = spectra.Width;
            // Each call writes only its own row index y, so the rows never write to the same
            // element.
            spectra.ForEachLine(delegate (int y, IntPtr line) {
                target[y] = SumDiffsSquaredUnsafe(line, width);
            });
            return target;
        }

        /// <summary>
        /// The order is fixed: validation first, then the transform fills fftImage, and only then
        /// is the radial spectrum computed from it.
        /// </summary>
        public override void Execute()
        {
            Image2d input;
            Image2d fftImage;
            Image2d spectrum;
            this.GetImages(out input, out fftImage, out spectrum);
            this.FourierTransform(input, fftImage);
            // CalculateRadialPowerSpectrum takes no arguments and reads the images through the
            // properties; DoUnsafe is given both images it works on.
            Image2dBasics.DoUnsafe(new Action(this.CalculateRadialPowerSpectrum), new Image2d[] { fftImage, spectrum });
        }

        public sealed override bool SupportsInputPixelType(PixelType pixelType) => 
            (pixelType == PixelType.Gray32Float);

        /// <summary>
        /// Sums the curve curvature |f''| / (1 + f'²)^1.5 along one float row, using a sliding
        /// window of three samples. Rows shorter than three return 0.
        /// </summary>
        private static unsafe double CalculateCurvatureUnsafe(IntPtr spectrum, int width)
        {
            float* spectrumPointer = (float*) spectrum.ToPointer();
            double curvature = 0.0;
            int previous = 0;
            int current = 1;
            int next = 2;
            while (next < width)
            {
                float nextValue = spectrumPointer[next];
                float previousValue = spectrumPointer[previous];
                // For the values 0, 1, 4: f' = 0.5·(4 − 0) = 2 and f'' = 0.25·(4 − 2 + 0) = 0.5,
                // giving a term of 0.5 / 5^1.5 ≈ 0.045.
                double firstDerivative = 0.5 * (nextValue - previousValue);
                double secondDerivative = 0.25 * ((nextValue - (2f * spectrumPointer[current])) + previousValue);
                curvature += Math.Abs(secondDerivative) / Math.Pow(1.0 + (firstDerivative * firstDerivative), 1.5);
                current++;
                next++;
                previous++;
            }
            return curvature;
        }

        /// <summary>
        /// Checks run in a fixed order: missing input, then pixel type, then the subclass checks of
        /// the spectrum and FFT buffers against the input size.
        /// </summary>
        private void GetImages(out Image2d input, out Image2d fftImage, out Image2d spectrum)
        {
            input = this.Input;
            fftImage = this.FftImage;
            spectrum = this.RadialPowerSpectrum;
            if (input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.ToString());
            }
            if (!this.SupportsInputPixelType(input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.ToString(), input.PixelType, 0, null);
            }
            int height = input.Height;
            int width = input.Width;
            this.CheckSpectrum(spectrum, width, height);
            // The two checks take width and height in opposite orders, matching their abstract
            // signatures.
            this.CheckFftImage(fftImage, height, width);
        }

        internal abstract void CalculateRadialPowerSpectrum();
        internal abstract void CheckFftImage(Image2d fftImage, int inputHeight, int inputWidth);
        internal abstract void CheckSpectrum(Image2d spectrum, int inputWidth, int inputHeight);
        public abstract void InitializeFftImage(Image2d input, Image2d fftImage);
        public abstract void InitializePowerSpectrumImage(Image2d input, Image2d radialPowerSpectrum, int binning);
        internal abstract void FourierTransform(Image2d image, Image2d output);

        internal static class Partitioning
        {
            /// <summary>
            /// Lazily yields every (x, y) in the quarter-plane with x² + y² &lt; rmax0², together
            /// with its bin index floor(√(x² + y²) / binning). For example, with rmax0 3 and
            /// binning 2, (2, 0) gets bin 1, (1, 1) gets bin 0 and (2, 2) gets bin 1.
            /// </summary>
            internal static IEnumerable<Triple> GenerateIndexTriples(int rmax0, int binning)
            {
                int[] squares = new int[rmax0];
                // Squares are filled only when enumeration starts, because the method is an
                // iterator. An rmax0 of zero yields nothing.
                Parallel.For(0, rmax0, r => squares[r] = r * r);
                int rMaxSquare = rmax0 * rmax0;
                for (int ry = 0; ry < rmax0; ry++)
                {
                    double ryy = squares[ry];
                    for (int rx = 0; rx < rmax0; rx++)
                    {
                        double ryxy = squares[rx] + ryy;
                        // Breaking here is valid because the squares grow with rx, so no later rx
                        // in this row can fall inside the radius again.
                        if (ryxy >= rMaxSquare)
                        {
                            break;
                        }
                        Triple t = new Triple {
                            X = rx,
                            Y = ry,
                            R = (int) (Math.Sqrt(ryxy) / binning)
                        };
                        yield return t;
                    }
                }
            }

            internal struct Triple
            {
                public int X;
                public int Y;
                public int R;
            }
        }
    }
}
