/*
 * Finds local maxima, or minima when DetectMinima is set, in a float 3D image, optionally after
 * smoothing it first. Execute picks the smoothing: a Gaussian at Sigma, a difference of two
 * Gaussians at Sigma and Sigma+DeltaSigma, or none. It then hands the result to ExecuteOnData,
 * which runs the LocalExtrema kernel. Smoothing uses either a separable FIR kernel applied along
 * X, Y and Z or the reused Gauss3d instance. Each smoothed copy gets a one-pixel replicate border
 * that is then refilled from BlockContext. While a kernel runs, currentBorder holds that image's
 * border so GetBorder3d reports it; it is cleared afterwards.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Int32Box = CyriTix.Primitives.Int32Box;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalExtrema3d : FilterBase3d
    {
        /// <summary>
        /// Reused for every IIR smoothing pass; its sigmas and ExecuteSite are overwritten on each
        /// call.
        /// </summary>
        private Gauss3d gauss;
        /// <summary>
        /// Allocated fresh on each ExecuteOnData call, but only when CreateLocationArray is set, so
        /// ExtremaLocations reads it from the latest run.
        /// </summary>
        private ArrayContainer<Vector> points;
        /// <summary>
        /// Set by Execute when no Output was supplied; it sends ExecuteOnData down the in-place
        /// float path.
        /// </summary>
        private bool hasNoOutput;
        /// <summary>
        /// Non-empty only while a kernel is running; GetBorder3d returns it in place of its
        /// computed margin.
        /// </summary>
        private Image3dBorder currentBorder;

        public LocalExtrema3d()
        {
            gauss = new Gauss3d(true);
            this.Curvature = 1e-6;
            this.Sigma = 1.5;
            this.DeltaSigma = 0.4;
            this.SmoothingPrior = SmoothingPrior.Gaussian;
        }

        #region Properties

        #region Smoothing parameters
        public SmoothingPrior SmoothingPrior { get; set; }

        public BlockContext BlockContext { get; set; }
        #endregion

        public bool DetectMinima { get; set; }

        public bool CreateLocationArray { get; set; }
        
        public bool ExtremaInLocationArray { get; set; }
        
        public double Sigma { get; set; }

        public double DeltaSigma { get; set; }

        public double Curvature { get; set; }

        /// <summary>
        /// Reads points, which exists only after an ExecuteOnData call made with
        /// CreateLocationArray set.
        /// </summary>
        public Vector[] ExtremaLocations
        {
            get { return points.Items; }
        }

        public bool UseFIRFilter { get; set; }

        public bool ProvideDMC { get; set; }

        /// <summary>
        /// Assigned only on the in-place float path, and only when searching maxima with ProvideDMC
        /// set.
        /// </summary>
        public Vector DMC { get; private set; }

        #endregion

        /// <summary>
        /// Either scans the float input in place, or writes a UInt8 result into outputData; any
        /// other pixel-type pairing throws NotImplementedException.
        /// </summary>
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            if (CreateLocationArray)
            {
                points = new ArrayContainer<Vector>();
            }
            // Publishes the input border so GetBorder3d matches the data the kernel sees; it is
            // reset to empty once the scan ends.
            currentBorder = inputData.border;
            if (hasNoOutput && inputData.PixelType == PixelType.Gray32Float)
            {
                RunKernel(inputData, inputData, new KernelFloat(LocalExtrema));
                if (ProvideDMC && !DetectMinima)
                    DMC = GetDMC(inputData);
            }
            else if (outputData.PixelType == PixelType.Gray8 && inputData.PixelType == PixelType.Gray32Float)
                RunKernel(inputData, outputData, new KernelFloatByte(LocalExtrema));
            else
            {
                currentBorder = Image3dBorder.Empty;
                throw new NotImplementedException();
            }
            currentBorder = Image3dBorder.Empty;
        }

        public override void Execute()
        {
            // With no output image, a zero-sized UInt8 placeholder satisfies the lock below, and
            // the flag routes the work to the in-place path.
            if(Output == null)
            {
                Output = new Image3d(0, 0, 0, PixelType.Gray8, Image3dBorder.Empty);
                hasNoOutput = true;
            }
            using(new ImageDataLock(Input, Output))
            {
                if (SmoothingPrior == SmoothingPrior.Gaussian)
                {
                    using (var smoothedInput = this.CopyIfInput(this.CreateGaussPrior(Input, this.Sigma)))
                    {
                        using (new ImageDataLock(smoothedInput))
                        {
                            this.ExecuteOnData(smoothedInput.Data, Output.Data);
                        }
                    }
                }
                else if (SmoothingPrior == SmoothingPrior.DifferenceOfGaussians)
                {
                    // One extra pixel on every side lets the subtraction also cover the one-pixel
                    // replicate border that each smoothed copy carries.
                    var inflateBorder = new Image3dBorder(1);
                    using (var smoothedInputHigher = this.CopyIfInput(this.CreateGaussPrior(Input, this.Sigma + this.DeltaSigma)))
                    {
                        if (!smoothedInputHigher.Border.IsEmpty)
                        {
                            smoothedInputHigher.InflateSize(inflateBorder);
                        }
                        using (var smoothedInputLower = this.CopyIfInput(this.CreateGaussPrior(Input, this.Sigma)))
                        {
                            if (!smoothedInputLower.Border.IsEmpty)
                            {
                                smoothedInputLower.InflateSize(inflateBorder);
                            }

                            var da = new DyadicArithmetic2d { Operation = DyadicArithmeticMode.Subtraction };
                            for (int i = 0; i < smoothedInputLower.Depth; i++)
                            {
                                // Works slice by slice because the arithmetic is 2D; the third
                                // argument is the wider-blur slice, so the difference overwrites
                                // that image.
                                da.Execute(smoothedInputLower[i], smoothedInputHigher[i], smoothedInputHigher[i]);
                            }
                        }
                        // Shrinks the difference back to its core before the extrema scan, so the
                        // scan sees the same extent as in the Gaussian case.
                        smoothedInputHigher.DeflateSize(inflateBorder);
                        using (new ImageDataLock(smoothedInputHigher))
                        {
                            this.ExecuteOnData(smoothedInputHigher.Data, Output.Data);
                        }
                    }
                }
                else
                {
                    this.ExecuteOnData(Input.Data, Output.Data);
                }
            }
            if (hasNoOutput)
            {
                Output = null;
                hasNoOutput = false;
            }
        }

        public override Image3dBorder GetBorder3d()
        {
            if (!this.currentBorder.IsEmpty)
            {
                return this.currentBorder;
            }

            // Default one-pixel margin; with no real smoothing it uses replicate mode.
            int extremaBorder = 1;
            // Uses the same 0.45 cutoff below which CreateGaussPriorFIR and CreateGaussPriorIIR
            // return the input unsmoothed.
            if (this.Sigma > 0.45 && this.SmoothingPrior != SmoothingPrior.None)
            {
                double sigma = this.SmoothingPrior == SmoothingPrior.Gaussian ? this.Sigma
                                   : this.SmoothingPrior == SmoothingPrior.DifferenceOfGaussians ? this.Sigma + this.DeltaSigma
                                   : 0;
                // Three sigma plus one, truncated, plus the extrema pixel; for example Sigma 1.5
                // gives (int)5.5 + 1 = 6, and difference-of-Gaussians with DeltaSigma 0.4 uses
                // 1.9, giving (int)6.7 + 1 = 7.
                int gaussBorder = (int)Math.Max(1, 3 * sigma + 1) + extremaBorder;
                if (this.UseFIRFilter)
                {
                    return new Image3dBorder(gaussBorder, BorderMode.Zero);
                }
                // The IIR path asks for only extremaBorder + 1 (2) on two of the six sides and the
                // full Gaussian margin on the other four.
                return new Image3dBorder(extremaBorder + 1, gaussBorder, gaussBorder, extremaBorder + 1, gaussBorder, gaussBorder);
            }
            return new Image3dBorder(extremaBorder, BorderMode.Repeat);
        }


        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

        protected Image3d CreateGaussPrior(Image3d input, double sigma)
        {
           if(this.UseFIRFilter)
           {
               return this.CreateGaussPriorFIR(input, sigma);
           }
           return this.CreateGaussPriorIIR(input, sigma);
        }

        protected unsafe Image3d CreateGaussPriorFIR(Image3d input, double sigma)
        {
            // Sigma at or below 0.45 skips smoothing and returns the very same input image.
            if (sigma > .45)
            {
                Image3dBorder extremaBorder = new Image3dBorder(1);
                input.InflateSize(extremaBorder);
                // The kernel length follows the X border after inflation; for example a border of
                // 7 on both sides gives TotalWidth 14, so a 15-tap kernel centred on radius 7.
                float[] gaussKernel = MakeGaussFIRKernel(input.Border.TotalWidth+1, sigma);
                using (Image3d gaussInput = new Image3d())
                {
                    gaussInput.InitializeFrom(input, Image3dInitializeModes.Size);
                    // X needs no extra margin, so left and right are zeroed. Inflating by the
                    // remaining border makes the X pass also fill the rows that the Y and Z passes
                    // will read.
                    Image3dBorder realGaussBorder = input.Border;
                    realGaussBorder.right = realGaussBorder.left = 0;
                    
                    gaussInput.InflateSize(realGaussBorder);
                    input.InflateSize(realGaussBorder);
                    this.currentBorder = gaussInput.Border;
                    using (new ImageDataLock(new[] {input, gaussInput}))
                        this.RunKernelX(input.Data, gaussInput.Data, new KernelFloatSeparable(FIRGaussKernel), gaussKernel);
                    input.DeflateSize(realGaussBorder);
                    gaussInput.DeflateSize(realGaussBorder);

                    // Only the front and back margin is still needed for the Z pass, so the Y pass
                    // runs in place over that extent.
                    realGaussBorder.top = realGaussBorder.bottom = 0;
                    gaussInput.InflateSize(realGaussBorder);
                    this.currentBorder = gaussInput.Border;
                    using (new ImageDataLock(gaussInput))
                        this.RunKernelY(gaussInput.Data, new KernelFloatSeparable(FIRGaussKernel), gaussKernel);
                    gaussInput.DeflateSize(realGaussBorder);

                    this.currentBorder = gaussInput.Border;
                    using (new ImageDataLock(gaussInput))
                        this.RunKernelZ(gaussInput.Data, new KernelFloatSeparable(FIRGaussKernel), gaussKernel);
                    this.currentBorder = Image3dBorder.Empty;

                    gaussInput.DeflateSize(extremaBorder);
                    input.DeflateSize(extremaBorder);
                    // Copies the smoothed core into an image with a one-pixel replicate border, so
                    // the extrema scan has neighbours at the edges.
                    return this.ChangeBorder(gaussInput, new Image3dBorder(1, BorderMode.Repeat));
                }
            }
            else return input;
        }

        protected Image3d CreateGaussPriorIIR(Image3d input, double sigma)
        {
            if (sigma > .45)
            {
                Image3dBorder extremaBorder = new Image3dBorder(1);
                input.InflateSize(extremaBorder);
                using (Image3d gaussInput = new Image3d())
                {
                    gaussInput.InitializeFrom(input, Image3dInitializeModes.Size);
                    // Starts from the operator's Input border rather than the argument's, then
                    // clips each top, bottom, front and back side to the data that really lies
                    // beyond the block inside the bounding box. For example, y0 = 3 with a top
                    // border of 6 gives 3 - 6 < 0, so top becomes 3.
                    Image3dBorder realGaussBorder = this.Input.Border;
                    var z0 = this.BlockContext.InputBox.Z;
                    var y0 = this.BlockContext.InputBox.Y;
                    var back = this.BlockContext.InputBoundingBox.Depth - (z0 + this.BlockContext.InputBox.Depth) ;
                    var bottom = this.BlockContext.InputBoundingBox.Height - (y0 + this.BlockContext.InputBox.Height);
                    
                    if ((y0 - Input.Border.top < 0))
                    {
                        realGaussBorder.top = y0 ;
                    }
                    if ((bottom - Input.Border.bottom) < 0)
                    {
                        realGaussBorder.bottom = bottom;
                    }
                    if ((z0 - Input.Border.front) < 0)
                    {
                        realGaussBorder.front = z0;
                    }
                    if ((back - Input.Border.back) < 0)
                    {
                        realGaussBorder.back = back;
                    }
                    // The Gaussian is run without an X margin, as in the FIR path.
                    realGaussBorder.left = realGaussBorder.right = 0;

                    input.InflateSize(realGaussBorder);
                    gaussInput.InflateSize(realGaussBorder);

                    this.gauss.SigmaX = this.gauss.SigmaY = this.gauss.SigmaZ = sigma;
                    this.gauss.Dimension = ProcessingDimensions.XYZ;
                    // Lends this operator's ExecuteSite only for this call, then clears it so the
                    // shared Gauss3d keeps no reference.
                    this.gauss.ExecuteSite = this.ExecuteSite;
                    using (new ImageDataLock(new[] {input, gaussInput}))
                    {
                        this.gauss.ExecuteOnData(input.Data, gaussInput.Data);
                    }
                    this.gauss.ExecuteSite = null;
                    // Deflates in the reverse order of inflation, so both images return to their
                    // original extents.
                    gaussInput.DeflateSize(realGaussBorder);
                    input.DeflateSize(realGaussBorder);
                    gaussInput.DeflateSize(extremaBorder);
                    input.DeflateSize(extremaBorder);
                    return this.ChangeBorder(gaussInput, new Image3dBorder(1, BorderMode.Repeat));
                }
            }
            else return input;
        }

        private Image3d ChangeBorder(Image3d image, Image3dBorder border)
        {
            // A zero-sized image created with the target border; InitializeFrom then copies the
            // content of the inflated source, border area included.
            Image3d newimage = new Image3d(0, 0, 0, image.PixelType, border);
            image.InflateSize(border);
            newimage.InitializeFrom(image, Image3dInitializeModes.CopyContent);
            newimage.DeflateSize(border);
            // The border values just copied are refilled next, based on where the block sits in
            // the full data set.
            this.FillBorder(newimage);
            return newimage;
        }

        private Image3d CopyIfInput(Image3d image)
        {
            if (!ReferenceEquals(image, this.Input))
            {
                return image;
            }
            Image3dBorder border = image.Border;
            Image3d copy = new Image3d(0, 0, 0, image.PixelType, border);
            image.InflateSize(border);
            copy.InitializeFrom(image, Image3dInitializeModes.CopyContent);
            copy.DeflateSize(border);
            image.DeflateSize(border);
            return copy;
        }

        private void FillBorder(Image3d image)
        {
            // Trims the border to what the block's position in the bounding box allows, then
            // widens InputBox by the result. For example, X 10 and width 100 with a one-pixel left
            // and right margin give X 9 and width 102.
            Image3dBorder strippedBorder = FillBorders.StripBorder(image.Border, this.BlockContext.InputBox,
                                               this.BlockContext.InputBoundingBox);
            Image3dBorder modifiedBorder = FillBorders.GetModifiedBorder(strippedBorder, this.BlockContext.InputBox,
                                                                         this.BlockContext.InputBoundingBox, false);
            Int32Box intermediateBox = new Int32Box(this.BlockContext.InputBox.X - modifiedBorder.left,
                                                    this.BlockContext.InputBox.Y - modifiedBorder.top,
                                                    this.BlockContext.InputBox.Z - modifiedBorder.front,
                                                    this.BlockContext.InputBox.Width + modifiedBorder.TotalWidth,
                                                    this.BlockContext.InputBox.Height + modifiedBorder.TotalHeight,
                                                    this.BlockContext.InputBox.Depth + modifiedBorder.TotalDepth);
            using (new ImageDataLock(image))
            {
                FillBorders.Execute(image.Data, intermediateBox, this.BlockContext.InputBoundingBox, false);
            }
        }

        /// <summary>
        /// Builds a normalised Gaussian by walking the offset from kernelSize/2 downward. For size
        /// 5 the exponents are -4, -1, 0, -1, -4 over 2σ², and dividing by their sum makes the taps
        /// add up to 1.
        /// </summary>
        private float[] MakeGaussFIRKernel(int kernelSize, double sigma)
        {
            float[] kernel = new float[kernelSize];
            float kernelSum = 0;
            // From here on, sigma holds the variance.
            sigma*=sigma;
            int i = 0;
            int radium = kernelSize / 2;
            while (i < kernelSize)
            {
                double pos = -radium * radium;
                double val = Math.Exp((pos) / (2 * sigma));
                kernelSum += kernel[i] = (float)val;
                i++;
                radium--;
            }
            for(long k = 0; k < kernelSize; k++)
            {
                kernel[k] /= kernelSum;
            }
            return kernel;
        }

    }
}
