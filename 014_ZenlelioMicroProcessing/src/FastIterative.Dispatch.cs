/*
 * The run of the fast iterative deconvolution on one channel: the base splits the input by
 * channel and hands each channel's image and PSF here, where the driver of the chosen
 * likelihood and regularization runs.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;

    public partial class FastIterative
    {
        /// <summary>
        /// Richardson-Lucy or Meinel, each with total variation when that regularization is chosen,
        /// from the input, its mean, the last result or its inverse-filtered form (FirstEstimate).
        /// The channel's PSF adapter is kept for the next run. With volume expansion, the image is
        /// extended along Z by the PSF's reach (filled with its mean) and the driver's output step
        /// cuts the extension off again.
        /// </summary>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (this.HandleSkipAndCopyChannel(inputImageAccessorArray, outputImageAccessorArray))
            {
                return;
            }

            ImageAccessor input = inputImageAccessorArray[0];
            ImageAccessor output = outputImageAccessorArray[0];
            IImage psf = inputImageAccessorArray.Length > 1 && inputImageAccessorArray[1] != null ? inputImageAccessorArray[1] : this.PSF;
            int channel = Math.Min(Math.Max(this.MultiChannelParameterIndex, 0), this.psfChannelAdapters.Length - 1);

            this.convolution.PSF = psf;
            if (channel >= 0 && this.psfChannelAdapters[channel] != null)
            {
                this.convolution.PsfAdapter = this.psfChannelAdapters[channel];
            }

            double weight = 1d / Math.Max(this.MultiChannelCount, 1);
            ImageAccessor g = input;
            if (this.useVolumeExpansion && input.Bounds.IsZStack)
            {
                Image3dBorder margin = IterativeHelpers.GetVolumeExpansionMargins(input, psf, false);
                g = IterativeHelpers.CreateVolumeExpansion(input, margin, IterativeHelpers.GetMean(input));
            }

            ImageAccessor estimate = g;
            if (this.FirstEstimate == EstimatePrecondition.Mean)
            {
                estimate = ImageAccessor.CreateStandaloneInstance(g, this.pixelType);
                estimate.Fill((float)IterativeHelpers.GetMean(g));
            }
            else if (this.FirstEstimate == EstimatePrecondition.Last && !this.firstGlobalIteration
                && output.Bounds.GetTotalSize() == g.Bounds.GetTotalSize())
            {
                estimate = output;
            }
            else if (this.FirstEstimate == EstimatePrecondition.InverseFilter)
            {
                // The regularized inverse filter of the input, by the same convolution.
                estimate = ImageAccessor.CreateStandaloneInstance(g, this.pixelType);
                this.convolution.Input = this.CreateDocument(g);
                this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                this.convolution.Output = this.CreateDocument(estimate);
                this.convolution.Operand = ConvolutionOperand.PsfInverse;
                this.composer.ExecuteSubFunction(this.convolution, 0);
            }

            bool totalVariation = this.Regularization == Regularization.TotalVariation;
            if (this.Likelihood == Likelihood.PoissonRichardsonLucy)
            {
                if (totalVariation)
                {
                    this.ExecuteRichardsonLucyTv(g, estimate, output, weight);
                }
                else
                {
                    this.ExecuteRichardsonLucy(g, estimate, output, weight);
                }
            }
            else if (totalVariation)
            {
                this.ExecuteMeinelTv(g, estimate, output, weight);
            }
            else
            {
                this.ExecuteMeinel(g, estimate, output, weight);
            }

            if (channel >= 0)
            {
                this.psfChannelAdapters[channel] = this.convolution.PsfAdapter;
            }
        }
    }
}
