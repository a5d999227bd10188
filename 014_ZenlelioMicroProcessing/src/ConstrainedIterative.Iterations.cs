/*
 * The conjugate-gradient run of the constrained iterative deconvolution on one channel. The
 * estimate is kept as f = s * s, so it stays non-negative; the likelihood term and its penalty
 * give the gradient with respect to s, ConjugateGradients the direction and the step width.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class ConstrainedIterative
    {
        /// <summary>
        /// Each channel (the base splits by channel) runs the iteration on its image and its PSF,
        /// with an equal share of the progress.
        /// </summary>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (HandleSkipAndCopyChannel(inputImageAccessorArray, outputImageAccessorArray))
            {
                return;
            }

            currentWeight = 1d / Math.Max(MultiChannelCount, 1);
            InternalExecute(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Runs at most MaximumNumberOfIterations conjugate-gradient steps from the first estimate and
        /// writes s * s to output. It stops early, as the fast iterative loop does, when the latest
        /// merit change falls below AutoStopPercentage of the largest one, when the merit grows by
        /// more than its own size (the Poisson merit is mostly negative), when no step decreases the
        /// merit, or on cancellation. Every SaveAfterNIterations steps the output is written on the
        /// way.
        /// </summary>
        private void ExecuteConstrainedIterative(ImageAccessor g, ImageAccessor psf, ImageAccessor output, double weight)
        {
            convolution.PSF = psf;
            conjGradients.RegularizationWeight = RegularizationParameter;

            int iterations = Math.Max(maxIterations, 1);
            weight /= iterations + 1;

            PixelType workType = g.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
            ImageAccessor s = ImageAccessor.CreateStandaloneInstance(g, workType);
            try
            {
                ImageAccessor estimate = GetFirstEstimate(g, output);
                double mean = FirstEstimate == EstimatePrecondition.Mean ? IterativeHelpers.GetMean(g) : 0d;
                IterativeHelpers.Map(estimate, s, v => (float)Math.Sqrt(FirstEstimate == EstimatePrecondition.Mean ? mean : (FirstEstimate == EstimatePrecondition.Zero ? 0d : Math.Max(v, 0f))));

                double oldMerit = 0;
                double maxDiff = 0;
                for (int i = 0; i < iterations; i++)
                {
                    if (ExecuteSite.CancellationPending)
                    {
                        break;
                    }

                    // kss = K(s * s), the gradient and the penalty's derivatives are computed anew
                    // for the current estimate; the conjugate direction is kept.
                    conjGradients.KssImage?.Dispose();
                    conjGradients.ClearCache();
                    ImageAccessor gradient = conjGradients.Gradient(g, s);
                    double merit = conjGradients.MeritFunction(g, conjGradients.KssImage, s);
                    if (Diagnostics != null)
                    {
                        Diagnostics.AddChartValue("MeritValues", merit);
                    }

                    if (i > 0)
                    {
                        double diff = Math.Abs(oldMerit - merit);
                        maxDiff = Math.Max(maxDiff, diff);
                        double percentage = maxDiff > 0 ? (diff / maxDiff) * 100 : AutoStopPercentage;
                        if (percentage < AutoStopPercentage || merit - oldMerit > Math.Abs(oldMerit))
                        {
                            composer.IncrementProgress((iterations - i) * weight);
                            break;
                        }
                    }

                    oldMerit = merit;

                    conjGradients.UpdateConjugateGradient(gradient, i == 0);
                    double kappa = conjGradients.GetStepWidth(g, s);
                    if (kappa == 0 || double.IsNaN(kappa))
                    {
                        composer.IncrementProgress((iterations - i) * weight);
                        break;
                    }

                    ImageAccessor next = conjGradients.Advance(s, kappa);
                    s.Dispose();
                    s = next;
                    composer.IncrementProgress(weight);

                    if (saveAfterNIterations > 0 && (i + 1) % saveAfterNIterations == 0)
                    {
                        WriteEstimate(s, output);
                    }
                }

                WriteEstimate(s, output);
                composer.IncrementProgress(weight);
            }
            finally
            {
                s.Dispose();
                conjGradients.KssImage?.Dispose();
                conjGradients.ClearCache();
            }
        }

        /// <summary>
        /// The image the iteration starts from: the last result for Last (when the output holds
        /// one), the inverse-filtered input for InverseFilter, else the input itself (Mean and Zero
        /// only take its layout).
        /// </summary>
        private ImageAccessor GetFirstEstimate(ImageAccessor g, ImageAccessor output)
        {
            switch (FirstEstimate)
            {
                case EstimatePrecondition.Last:
                    return (firstGlobalIteration || output == null || output.Bounds.GetTotalSize() != g.Bounds.GetTotalSize()) ? g : output;

                case EstimatePrecondition.InverseFilter:
                    ImageAccessor inverse = ImageAccessor.CreateStandaloneInstance(g, PixelType.Gray32Float);
                    convolution.Input = ImageDocumentHelpers.CreateDocument(g, conjGradients.ContainerDocument);
                    convolution.Output = ImageDocumentHelpers.CreateDocument(inverse, conjGradients.ContainerDocument);
                    convolution.Dimension = PSFAdaptationHelper.DetectDimension(convolution.Input);
                    convolution.Operand = ConvolutionOperand.PsfInverse;
                    convolution.Execute();
                    if (convolution.LastError != null)
                    {
                        ProcessingExceptionHelper.ThrowIfFaulted(this, convolution);
                    }

                    return inverse;

                default:
                    return g;
            }
        }

        /// <summary>
        /// f = s * s into the output: clipped to the output's range (Clip), or its range stretched
        /// over the output's full range (Auto).
        /// </summary>
        private void WriteEstimate(ImageAccessor s, ImageAccessor output)
        {
            float minimum = float.MaxValue;
            float maximum = float.MinValue;
            IterativeHelpers.ForEachPlane(s, values =>
            {
                foreach (float v in values)
                {
                    minimum = Math.Min(minimum, v * v);
                    maximum = Math.Max(maximum, v * v);
                }
            });

            float outputMax = (float)output.PixelType.GetMaxValue();
            float factor = 1f;
            float offset = 0f;
            if (Normalization == NormalizeMode.Auto && maximum > minimum)
            {
                factor = outputMax / (maximum - minimum);
                offset = -minimum;
            }

            IterativeHelpers.Map(s, output, v => Math.Min(Math.Max((v * v + offset) * factor, 0f), outputMax));
            maxOutput = (maximum + offset) * factor;
        }
    }
}
