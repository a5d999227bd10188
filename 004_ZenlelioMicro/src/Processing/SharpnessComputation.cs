/*
 * Scores image sharpness by running a gradient filter over an Image2d and taking a thresholded
 * mean of the result. CalculateSharpness dispatches on the measure's ScoreType. One path is a
 * Haar-gradient score averaged over several step sizes. The other is a Sobel score, optionally
 * preceded by a Gaussian blur. The class also acts as the filters' execute site, never requesting
 * cancellation and ignoring progress, and on normal return the input image has its original size
 * again.
 */
using System;

using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public class SharpnessComputation : IFunctionExecuteSite
    {
        #region IFunctionExecuteSite interface implement

        /// <summary>
        /// Always false, so filters run to completion.
        /// </summary>
        public bool CancellationPending
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Score types other than HaarGradient and Sobel return 0.
        /// </summary>
        public double CalculateSharpness(Image2d image2d, SharpnessMeasure sharpnessMeasure, bool normalized)
        {
            switch (sharpnessMeasure.ScoreType)
            {
                case ScoreType.HaarGradient:
                    return CalculateHaarGradient(image2d, sharpnessMeasure, normalized);
                case ScoreType.Sobel:
                    return CalculateSobelGradient(image2d, sharpnessMeasure, normalized);
            }
            return 0d;
        }

        public void SetProgress(double current, double maximum, string message)
        {
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Each parameter is a step size. The per-step scores are averaged, and an empty parameter
        /// list gives 0.
        /// </summary>
        private double CalculateHaarGradient(Image2d image2d, SharpnessMeasure sharpnessMeasure, bool normalized)
        {
            if (image2d == null)
            {
                return 0d;
            }

            double score = 0d;
            double gradientSum = 0d;
            // The mean grey value is taken once from the full image, before any deflation, and
            // used only for normalizing.
            double meanGreyValue = Image2dBasics.Mean(image2d);

            HaarGradientMagnitude2d haarGradient = new HaarGradientMagnitude2d();
            foreach (double stepSize in sharpnessMeasure.Parameters)
            {
                // Adjust image
                double stepSizeDouble = stepSize;
                // Truncates toward zero; for example, 2.7 becomes step size 2.
                int stepSizeInt = (int)stepSizeDouble;
                haarGradient.StepSize = stepSizeInt;
                Image2dBorder border = haarGradient.GetBorder2d();
                // Shrinks the image by the filter's border for this step; the output is allocated
                // at the shrunken size.
                image2d.DeflateSize(border);

                // Run
                Image2d output = new Image2d(image2d.Width, image2d.Height, image2d.PixelType, Image2dBorder.Empty);
                haarGradient.Input = image2d;
                haarGradient.Output = output;

                haarGradient.ExecuteSite = this;
                haarGradient.Execute();

                // Score Calculation
                double mean = Image2dBasics.Mean(output);
                // The gradient image's own mean is passed as the threshold.
                double thresholdedMean = Image2dBasics.ThresholdedMean(output, mean);
                if (normalized)
                {
                    // For example, a thresholded mean of 10 with a mean grey value of 100 becomes
                    // 0.2.
                    thresholdedMean = thresholdedMean * 2d / meanGreyValue;
                }
                gradientSum += thresholdedMean;

                output.Dispose();

                // Restoring the size here lets the next step size deflate from the full image
                // again.
                image2d.InflateSize(border);
            }

            if (sharpnessMeasure.Parameters.Count > 0)
            {
                // For example, step scores of 0.4 and 0.8 give 0.6. The normalized score is capped
                // at 1.
                score = gradientSum / sharpnessMeasure.Parameters.Count;
                if (normalized)
                {
                    score = Math.Min(score, 1d);
                }
            }

            return score;
        }

        /// <summary>
        /// Only the first parameter is read, as a Gaussian sigma; any further parameters are
        /// ignored.
        /// </summary>
        private double CalculateSobelGradient(Image2d image2d, SharpnessMeasure sharpnessMeasure, bool normalized)
        {
            if (image2d == null)
            {
                return 0d;
            }

            double score = 0d;
            double sigma = 0d;
            if (sharpnessMeasure.Parameters.Count > 0)
            {
                sigma = sharpnessMeasure.Parameters[0];
            }

            // Apply gauss only if sigma is given
            Image2d input = null;
            // A missing or non-positive sigma skips the blur, and Sobel runs directly on the
            // image.
            if (sigma > 0d)
            {
                Gauss2d gauss = new Gauss2d();
                gauss.UseCPP = false;
                gauss.SigmaX = sigma;
                gauss.SigmaY = sigma;
                gauss.Dimension = ProcessingDimensions.XY;
                Image2dBorder border = gauss.GetBorder2d();
                image2d.DeflateSize(border);

                input = new Image2d(image2d.Width, image2d.Height, image2d.PixelType, Image2dBorder.Empty);
                gauss.Input = image2d;
                gauss.Output = input;

                gauss.ExecuteSite = this;
                gauss.Execute();

                // The original is restored right after blurring; from here on the blurred copy is
                // the Sobel input.
                image2d.InflateSize(border);
            }

            Sobel2d sobel = new Sobel2d();
            sobel.UseCPP = false;
            Image2dBorder borderSobel = sobel.GetBorder2d();

            Image2d output = null;
            // The mean of whichever image feeds Sobel is used for normalizing.
            double mean = 1;
            if (input != null)
            {
                // The blurred copy is deflated without a later restore because it is disposed
                // afterwards.
                input.DeflateSize(borderSobel);
                sobel.Input = input;

                output = new Image2d(input.Width, input.Height, input.PixelType, Image2dBorder.Empty);
                mean = Image2dBasics.Mean(input);
            }
            else
            {
                image2d.DeflateSize(borderSobel);
                sobel.Input = image2d;

                output = new Image2d(image2d.Width, image2d.Height, image2d.PixelType, Image2dBorder.Empty);
                mean = Image2dBasics.Mean(image2d);
            }

            sobel.Output = output;

            sobel.Execute();

            // Score Calculation
            double mean2 = Image2dBasics.Mean(output);
            score = Image2dBasics.ThresholdedMean(output, mean2);
            if (normalized)
            {
                // For example, a score of 30 with a mean of 10 gives 30/10/6 = 0.5, capped at 1.
                score = Math.Min(score / mean / 6d, 1d);
            }

            output.Dispose();

            // The blurred copy is disposed; otherwise the original image is restored from the
            // Sobel deflation.
            if (input != null)
            {
                input.Dispose();
            }
            else
            {
                image2d.InflateSize(borderSobel);
            }

            return score;
        }
    }
}
