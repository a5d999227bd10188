/*
 * The Richardson-Lucy fix-point steps of the fast iterative deconvolution, and the weighted pixel
 * pass that every step hands its images to.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using Zenlelio.Micro.Processing.Primitives;

    public partial class FastIterative
    {
        /// <summary>
        /// Runs one pixel pass of the current operation over the accessors, with the given share of
        /// the progress.
        /// </summary>
        private void InternalExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray, double weight)
        {
            this.currentWeight = weight;
            this.BaseExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// One Richardson-Lucy step (standard definition): fkp1 = fk * K^T(g / K fk), with K the PSF
        /// convolution and K^T its adjoint. The merit is that of the ratio g / K fk, as in the Meinel
        /// step. The two convolutions and the two pixel passes each get a quarter of the weight.
        /// </summary>
        private void FixPointIterationRichardsonLucy(ImageAccessor g, ImageAccessor fk, ImageAccessor fkp1, double weight)
        {
            weight /= 4;
            if (fk.PixelType != this.pixelType)
            {
                this.convolution.SetOutputPixelType(this.pixelType);
            }

            this.convolution.Input = this.CreateDocument(fk);
            this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
            this.convolution.Operand = ConvolutionOperand.Psf;

            this.composer.ExecuteSubFunction(this.convolution, weight);

            var blurred = this.convolution.Output as ImageDocument;
            var blurredOutput = this.convolution.Output;

            using (var ones = ImageAccessor.CreateStandaloneInstance(fk, this.pixelType))
            using (var ratio = ImageAccessor.CreateStandaloneInstance(fk, this.pixelType))
            {
                ones.Fill(1f);

                // ratio = g / K fk; the Meinel pass with a unit multiplier.
                this.meritValue = 0;
                this.minimumValue = float.MaxValue;
                this.maximumValue = float.MinValue;
                this.operation = FastIterativeOperation.MeinelUpdate;
                using (var kfk = new ImageAccessor(blurred.SubBlocks, blurred.Bounds))
                {
                    this.InternalExecuteImageAccessorArray(new[] { g, ones, kfk }, new[] { ratio }, weight);
                }

                double merit = this.meritValue;

                // K^T ratio, in place.
                this.convolution.Input = this.CreateDocument(ratio);
                this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                this.convolution.Output = this.convolution.Input;
                this.convolution.Operand = ConvolutionOperand.PsfAdjoint;
                this.composer.ExecuteSubFunction(this.convolution, weight);
                this.convolution.Output = blurredOutput;

                // fkp1 = fk * K^T ratio; the pass also gives the range of the new estimate.
                this.meritValue = 0;
                this.minimumValue = float.MaxValue;
                this.maximumValue = float.MinValue;
                this.InternalExecuteImageAccessorArray(new[] { ratio, fk, ones }, new[] { fkp1 }, weight);
                this.meritValue = merit;
            }

            if (this.Diagnostics != null && this.Regularization != Regularization.TotalVariation)
            {
                this.Diagnostics.AddChartValue("MeritValues", this.meritValue);
            }
        }

        /// <summary>
        /// A Richardson-Lucy step into a temporary buffer, then the total-variation pass that divides
        /// it by (1 - dt div(grad u / |grad u|)) into fkp1, as the Meinel variant does; each half gets
        /// half the weight.
        /// </summary>
        private void FixPointIterationRichardsonLucyTv(ImageAccessor g, ImageAccessor fk, ImageAccessor fkp1, double weight)
        {
            weight /= 2;
            this.meritValue = 0;
            using (var tmp = ImageAccessor.CreateStandaloneInstance(fk))
            {
                this.FixPointIterationRichardsonLucy(g, fk, tmp, weight);
                this.operation = FastIterativeOperation.RlTvUpdate;
                var document = (ImageDocument)this.convolution.Output;
                this.InternalExecuteImageAccessorArray(new[] { tmp, fk, document.CreateAccessor() }, new[] { fkp1 }, weight);
            }

            if (this.Diagnostics != null)
            {
                this.Diagnostics.AddChartValue("MeritValues", this.meritValue);
            }
        }
    }
}
