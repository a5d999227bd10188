/*
 * Selects and validates Fourier-transform processing for images by reading the processing metadata
 * held by image documents and accessors. GetProcessingKind and the validity checks combine the
 * document subtype, the pixel type and the DFT metadata to choose a transform mode. CreateWindow
 * builds per-axis weighting arrays that can be half-swapped or inverted. GetFasterTransformLength
 * times real test transforms through FFTCost at a few candidate lengths and may recurse toward the
 * next power of two. IpShift builds the half-rotation index tables used for block shifting.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Helper functions for real to complex, complex to real and complex to complex fast Fourier transform (fft) processing.
    /// </summary>
    public partial class FFTHelpers
    {
        /// <summary>
        /// Get MetaData from an ImageDocument or a ImageAccessor
        /// </summary>
        /// <param name="image">Image to get Metadata from</param>
        /// <returns>Metadata store or null</returns>
        public static ImageMetadataStore GetMetaData(object image)
        {
            // Any object that is neither an ImageDocument nor an ImageAccessor yields null instead
            // of throwing.
            if (image is ImageDocument) { return (image as ImageDocument).Metadata; }
            if (image is ImageAccessor) { return (image as ImageAccessor).Metadata; }
            return null;
        }

        /// <summary>
        /// DFT meta data for input image (if any)
        /// </summary>
        /// <param name="image">Image to get DFT Metadata from</param>
        /// <returns>Metadata and parametrisation of the DFT processing or null</returns>
        public static ProcessingDFTMetadata GetDFTParameter(object image)
        {
            // Resolves the metadata store the same way GetMetaData does, then returns its DFT
            // section directly, so unsupported input types return null before any metadata is
            // touched.
            ImageMetadataStore metaDataStore = null;
            if (image is ImageDocument) { metaDataStore = (image as ImageDocument).Metadata; }
            else if (image is ImageAccessor) { metaDataStore = (image as ImageAccessor).Metadata; }
            else
                return null;

            return metaDataStore.Information.Processing.DFT;
        }

        /// <summary>
        /// Determines the type of Fourier transformation procedure to use for the input image
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="isInvers">Inversion / un-do transform type</param>
        /// <returns>The transformation procedure to be used</returns>
        public static FourierTransformMode GetProcessingKind(ImageDocument input, bool isInvers)
        {
            string subType = input.DocumentSubType;
            // A PSF image that passes IsValidNoneDFTImage is treated as if it were a DFT image;
            // every other non-DFT subtype becomes null.
            if (subType != "DFT") { subType = IsValidNoneDFTImage(input) ? "DFT" : null; }

            // Only the two complex float pixel types count as complex; every other pixel type is
            // handled as real input.
            bool isComplex = input.PixelType == PixelType.Gray64ComplexFloat || input.PixelType == PixelType.c64f;
            // A real, unmarked image going forward needs no DFT metadata and is the plain forward
            // case.
            if (subType == null && !isComplex && !isInvers)
                return FourierTransformMode.RealToComplex;

            ProcessingDFTMetadata itemProcessingDFT = GetDFTParameter(input);
            // Only images marked as DFT (or valid PSF), stored as complex and carrying DFT
            // metadata can be undone; a complex image without these marks falls to the plain
            // complex-to-complex branch below.
            if (itemProcessingDFT != null && subType == "DFT" && isComplex != false)
            {
                // The reference pixel type records what the transform came from, and without it
                // the direction of the inverse cannot be decided.
                if (!itemProcessingDFT.HasRefPixelType)
                    return FourierTransformMode.Invalid;

                PixelType refType = itemProcessingDFT.RefPixelType.Value;
                // A transform of a real source can only go back to real, and only when an inverse
                // is requested; a real source with isInvers false reaches the Invalid return
                // below.
                if (refType != PixelType.Gray64ComplexFloat && refType != PixelType.c64f && isInvers)
                    return FourierTransformMode.ComplexToReal;
                if (refType == PixelType.Gray64ComplexFloat || refType == PixelType.c64f)
                    return FourierTransformMode.ComplexToComplexInverse;
            }
            else if (isComplex)
                return FourierTransformMode.ComplexToComplex;

            // Reached, for example, by a real image marked as DFT, by an inverse request on a
            // plain real image, or by a real-sourced transform without isInvers.
            return FourierTransformMode.Invalid;
        }

        /// <summary>
        /// Creates a one-dimensional weighting window for FFT processing.
        /// </summary>
        /// <param name="size">Number of window elements.</param>
        /// <param name="isInverse">If <b>true</b>, the reciprocal values of the window are returned.</param>
        /// <param name="isBlockShifted">If <b>true</b>, the two halves of the window are swapped.</param>
        /// <param name="windowMode">The kind of window to create.</param>
        /// <returns>The window values.</returns>
        public static float[] CreateWindow(int size, bool isInverse, bool isBlockShifted, DftWindowMode windowMode)
        {
            // All values start at zero, so the None mode returns a window of zeros.
            float[] window = new float[size];

            switch (windowMode)
            {
                case DftWindowMode.Bartlett: // Bartlett (Triangle)
                    for (int i = 0; i < size; ++i)
                        window[i] = 1.0f - (float) Math.Abs((i - 0.5 * (size - 1)) / (0.5 * (size + 1)));
                    break;

                case DftWindowMode.Welch: // Welch
                    for (int i = 0; i < size; ++i)
                        window[i] = 1.0f - (float) Math.Pow((i - 0.5 * (size - 1)) / (0.5 * (size + 1)), 2);
                    break;

                case DftWindowMode.Hamming: // Hamming
                    // The cosine runs over size-1 steps, so the first and last elements both get
                    // 0.54-0.46 = 0.08 and the middle of an odd window gets 1.0.
                    for (int i = 0; i < size; ++i)
                        window[i] = (float)(0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (size -1)));
                    break;

                case DftWindowMode.Blackman: // Blackman
                    for (int i = 0; i < size; ++i)
                    {
                        double angle = 2 * Math.PI * i / (size - 1);
                        // With the bracket as written, factor is 0 at i=0 (0.42-0.50+0.08), and
                        // the next line lifts it to 0.08 + factor*0.92, so the end values are
                        // 0.08.
                        double factor = 0.42 - (0.50 * Math.Cos(angle) - 0.08 * Math.Cos(angle + angle));
                        window[i] = (float) (0.08 + factor * 0.92);
                    }
                    break;

                default://(DftWindowMode.Rectangular) 
                    break;
            }
            if(isBlockShifted)
            {
                // For odd sizes the first block is the larger one; for size 5, [a,b,c,d,e] becomes
                // [d,e,a,b,c], moving the centre element to index 0 to match the block-shifted
                // spectrum.
                int blockSize = (int) Math.Ceiling(size/2.0);
                int remainSize = (int) Math.Floor(size/2.0);

                float[] temp = new float[blockSize];
                // backup block0 (left part for even size, or left part +1 for odd size)
                for (int i = 0; i < blockSize; i++)
                    temp[i] = window[i];
                // shift block1 (right part for odd size, or right part -1 for even size)
                for (int i = 0; i < remainSize; i++)
                    window[i] = window[i + blockSize];
                // move back block0 to the end
                for (int i = 0; i < blockSize; i++)
                    window[i + remainSize] = temp[i];
            }
            // expert option: inverse transformation
            if (isInverse)
            {
                // Each value is replaced by its reciprocal, so a zero element (for example from
                // the None window) becomes infinity.
                for (int i = 0; i < size; ++i)
                    window[i] = 1 / window[i];
            }

            return window;
        }

        /// <summary>
        /// Indicates, whether the image is a valid none-DFT image for dft processing e.g. PSF.
        /// </summary>
        /// <param name="image">Image to check for.</param>
        /// <returns><b>true</b>, if the image seems to be a none-DFT image that is valid for DFT processing.</returns>
        public static bool IsValidNoneDFTImage(ImageDocument image)
        {
            // Only PSF documents qualify as usable non-DFT images; every other subtype fails
            // immediately.
            if (image.DocumentSubType != "PSF")
                return false;

            ImageMetadataStore metaData = FFTHelpers.GetMetaData(image);
            // The PSF must carry DFT metadata whose reference image type is its own subtype,
            // "PSF", as checked next.
            if (!metaData.Information.Processing.HasDFT)
                return false;

            ProcessingDFTMetadata itemProcessingDFT = metaData.Information.Processing.DFT;
            if (!itemProcessingDFT.HasRefImageType || itemProcessingDFT.RefImageType != image.DocumentSubType)
                return false;

            // The PSF section must also record a PSF type; the combination of all these checks
            // marks the PSF as produced for DFT processing.
            if (
                metaData.Information.Processing.HasPSF
                && metaData.Information.Processing.PSF.HasType
               )
                return true;

            return false;
        }

        /// <summary>
        /// Indicates Whether a given image is a Fourier transformation itself
        /// </summary>
        /// <param name="image">Image that might be a transformed image</param>
        /// <returns>True, if the image is a Fourier transformation of another image</returns>
        public static bool IsValidFourierTransform(ImageDocument image)
        {
            // Both DFT-marked images and qualifying PSF images go on to the metadata check.
            if (image.DocumentSubType != "DFT" && !IsValidNoneDFTImage(image))
                return false;

            ProcessingDFTMetadata itemProcessingDFT = GetDFTParameter(image);
            // A complete set of DFT parameters is accepted outright; otherwise the image is still
            // accepted if its recorded source pixel type is complex.
            return
                (
                    itemProcessingDFT.HasProcessingDimension
                    && itemProcessingDFT.HasWindowMode
                    && itemProcessingDFT.HasBlockShift
                    && itemProcessingDFT.HasRefWidth
                    && itemProcessingDFT.HasRefPixelType
                    && itemProcessingDFT.HasThirdDimension
                    && itemProcessingDFT.HasRefImageType
                )
                ? true
                : itemProcessingDFT.HasRefPixelType && itemProcessingDFT.RefPixelType.Value.IsComplex();
        }

        /// <summary>
        /// Retrieves the pixel type of the original image that was the basis for the Fourier transformed image
        /// </summary>
        /// <param name="image">The Fourier transformed image</param>
        /// <returns>The pixel type of the original image</returns>
        public static PixelType GetDFTReferencePixelType(ImageDocument image)
        {
            // The result stays na when no reference pixel type is stored.
            PixelType epixelType = PixelType.na;

            ProcessingDFTMetadata itemProcessingDFT = GetDFTParameter(image);
            if (itemProcessingDFT.HasRefPixelType)
            {
                epixelType = itemProcessingDFT.RefPixelType.Value;
            }

            // A PSF-derived image always reports na, even when a reference pixel type is stored.
            if (IsValidNoneDFTImage(image))
                epixelType = PixelType.na;

            return epixelType;
        }

        /// <summary>
        /// Retrieves the pixel type of the input for a certain Fourier transformed image
        /// </summary>
        /// <param name="image">The Fourier transformed image</param>
        /// <returns>The pixel type of the original image</returns>
        public static PixelType GetDFTReferencePixelType(ImageAccessor image)
        {
            ProcessingDFTMetadata itemProcessingDFT = GetDFTParameter(image);
            // Same rule as the ImageDocument overload, using the accessor's container for the PSF
            // check: na for PSF images or a missing reference type, otherwise the stored type.
            return ((IsValidNoneDFTImage(image.Container as ImageDocument)) || !itemProcessingDFT.HasRefPixelType) ? PixelType.na : itemProcessingDFT.RefPixelType.Value;
        }

        /// <summary>
        /// Retrieves a length that leads to the fastest transformation between all length from initialLength to 2*initialLength
        /// </summary>
        /// <param name="initialLength">The initial length that is tested first</param>
        /// <param name="processingKind">The processing type for initial length. For one-sided transformations the back transformation cost are added  to reflect the halv aliasing</param>
        /// <returns>The fastes length</returns>
        public static int GetFasterTransformLength(int initialLength, FourierTransformMode processingKind)
        {
            // An odd length is rounded up by one; for example 101 becomes 102.
            int result = initialLength + (initialLength % 2); // make it even

            int paddedLength = result;
            // Adding length%4 to an even length gives the next multiple of four when the length is
            // not one already: 102 becomes 104.
            int paddedLengthPlus2 = paddedLength + paddedLength % 4;

            int nPow2 = NextPowerOfTwo(paddedLength);
            // When the length is already a multiple of four (100), the second candidate becomes
            // length+2 (102) so that two distinct lengths are timed.
            if (paddedLength == paddedLengthPlus2)
                paddedLengthPlus2 += 2;

            // Each candidate is timed with 10 runs on a 10-row test image, giving three summed
            // times in milliseconds.
            double cost0 = FFTCost(processingKind, paddedLength, 10, 10);
            double cost1 = FFTCost(processingKind, paddedLengthPlus2, 10, 10);
            double cost2 = FFTCost(processingKind, nPow2, 10, 10);

            // One-sided transforms also add the opposite direction's time, so the length is chosen
            // for the full forward and back round trip.
            if (processingKind == FourierTransformMode.RealToComplex)
            {
                cost0 += FFTCost(FourierTransformMode.ComplexToReal, paddedLength, 10, 10);
                cost1 += FFTCost(FourierTransformMode.ComplexToReal, paddedLengthPlus2, 10, 10);
                cost2 += FFTCost(FourierTransformMode.ComplexToReal, nPow2, 10, 10);
            }
            else if (processingKind == FourierTransformMode.ComplexToReal)
            {
                cost0 += FFTCost(FourierTransformMode.RealToComplex, paddedLength, 10, 10);
                cost1 += FFTCost(FourierTransformMode.RealToComplex, paddedLengthPlus2, 10, 10);
                cost2 += FFTCost(FourierTransformMode.RealToComplex, nPow2, 10, 10);
            }
            // The +2 candidate wins only when it is strictly faster, so ties keep the smaller
            // length.
            if (cost1 < cost0)
                result = paddedLengthPlus2;
            cost0 = Math.Min(cost0, cost1);
            cost1 = cost2;
            if (cost1 < cost0)
            {
                // The ratio is how many times faster the power-of-two length is; a zero time
                // counts as a ratio of 2.
                double ratio = (cost1 > 0) ? (cost0/cost1) : 2.0;
                // The weight lowers the power-of-two bonus for lengths far below it; with nPow2
                // 128, a length of 102 gives weight 1.0, while 70 gives 2*70/128-0.5 = 0.59.
                double weight = Math.Min(1.0, 2.0 * paddedLength / nPow2 - 0.5);
                DebugTracer.Write($"Speed ratio={ratio:g4}, Weight={weight:g4}\n");
                // The loop only moves on when the power of two beats the best nearby length by 30%
                // after weighting.
                if (ratio * weight > 1.3)
                {
                    if (result < nPow2)
                    {
                        DebugTracer.Write($"recursive\n");
                        // Adding one and recursing evens the length again, so 102 is retried as
                        // 104; recursion ends when result reaches nPow2 or the power of two no
                        // longer wins by enough.
                        result += 1;
                        return GetFasterTransformLength(result, processingKind);
                    }
                }
            }
            return result;
        }

        private static double FFTCost(FourierTransformMode kind, int width, int height, int testLoopCount)
        {
            // Builds a width by height test chirp suited to the transform kind; both images are
            // disposed when the timing ends.
            using (Image2d test = GenerateTestChirp(kind, width, height))
            {
                ProcessingDimensions processingDimension = ProcessingDimensions.X;
                // For complex-to-complex the axes are swapped, so the length under test becomes
                // the column count, and the test instead runs as a 2D real-to-complex transform.
                if (kind == FourierTransformMode.ComplexToComplex)
                {
                    IpMath.Swap(ref width, ref height);
                    processingDimension = ProcessingDimensions.XY;
                    kind = FourierTransformMode.RealToComplex;
                }

                // Complex-to-real writes into a 16-bit signed destination; every other kind writes
                // complex float.
                PixelType destPixelType = (kind == FourierTransformMode.ComplexToReal) ? PixelType.s16 : PixelType.Gray64ComplexFloat;
                using (Image2d dest = new Image2d(width, height, destPixelType, Image2dBorder.Empty))
                {
                    FFT2d fft1 = new FFT2d(test, dest);
                    fft1.ProcessingKind = kind;
                    fft1.ProcessingDimension = processingDimension;
                    fft1.TilingDimension = processingDimension;
                    fft1.TileContext = new TileContext(new Int32Rect(0, 0, width, height));
                    fft1.Window = DftWindowMode.Rectangular;
                    fft1.Normalization = FTNormalization.None;
                    // The stopwatch is started and stopped around each run without a reset, so the
                    // elapsed time is the total over all runs.
                    var sw = new Stopwatch();
                    using (var lck = new ImageDataLock(test, dest))
                    {
                        for (int n = 0; n < testLoopCount; ++n)
                        {
                            // Only the transform call is timed; the image data lock is taken once
                            // outside the loop.
                            sw.Start();
                            fft1.ExecuteOnData(test.Data, dest.Data);
                            sw.Stop();
                        }
                    }
                    return sw.Elapsed.TotalMilliseconds;
                }
            }
        }

        private static int NextPowerOfTwo(int size)
        {
            int nPow2 = 1;
            // Doubling stops at the first power of two not below size, with a ceiling of 32768:
            // for size 100 it returns 128, and any size above 32768 still returns 32768.
            while (nPow2 < 32767)
            {
                if (nPow2 >= size)
                    break;
                nPow2 <<= 1;
            }
            return nPow2;
        }

        /// <summary>
        /// Holds a rotation index table that maps each position to the source index of a half
        /// shift.
        /// </summary>
        public class IpShift
        {
            public IpShift(int n)
            {
                idx = MakeIndexTable(n, false);
            }

            public IpShift(int n, bool invrs)
            {
                idx = MakeIndexTable(n, invrs);
            }

            private int[] idx;

            /// <summary>
            /// Make the definition index table
            /// </summary>
            public static int[] MakeIndexTable(int n, bool inv)
            {
                // k is the number of leading elements moved to the end: for n=5 it is 3 normally
                // and 2 when inv is set; for even n both give n/2.
                int k = (int) (inv ? Math.Floor(n / 2.0) : Math.Ceiling(n / 2.0));
                int pos = 0;
                int[] result = new int[n];
                int i = k;
                // The upper part k..n-1 is written first, then 0..k-1, so n=5 gives [3,4,0,1,2],
                // or [2,3,4,0,1] with inv set.
                while (i < n)
                {
                    result[pos] = i;
                    i++;
                    pos++;
                }
                i = 0;
                while (i < k)
                {
                    result[pos] = i;
                    i++;
                    pos++;
                }
                return result;
            }

            /// <summary>
            /// Follows the chain i to idx[i] and stores each step's target in buc[c], until c
            /// reaches the table length.
            /// </summary>
            public static bool RecursiveBucketChain(int i, int c, ref int[] idx, ref int[] buc)
            {
                if (idx.Length <= c) return true;
                if (c >= 2 && buc[c] == buc[c - 2]) return false; // no cyclic solution
                // For n=5 and [3,4,0,1,2], starting at 0 the chain stores 3,1,4,2,0 and so visits
                // every index once.
                buc[c] = idx[i];
                RecursiveBucketChain(idx[i], c + 1, ref idx, ref buc);
                return true;
            }

            /// <summary>
            /// Rotate with one extra buffer
            /// </summary>
            public int[] GetBucketChain()
            {
                // The chain is built only for odd lengths; an even length, or a failed chain,
                // returns null.
                if ((idx.Length & 1) != 0) // length of odd number only
                {
                    int[] sibucket = new int[idx.Length];
                    if (RecursiveBucketChain(0, 0, ref idx, ref sibucket)) return sibucket;
                }
                return null;
            }
        }
    }
}
