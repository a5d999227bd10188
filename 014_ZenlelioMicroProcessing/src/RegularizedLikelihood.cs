/*
 * Extends the likelihood term with an optional weighted smoothness penalty of zero, first or
 * second order, and adds the penalty's share to both the gradient and the two step-length terms.
 * Gradient fills the cached derivative of the estimate s through CCSImage. DGradientHessian then
 * reuses that image together with derivatives of the conjugate gradient image, which are cached
 * through CCDImage and CCsDkImage. All three caches are standalone images shaped like KssImage,
 * and Dispose releases them.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

using System;

namespace Zenlelio.Micro.Processing
{
    public class RegularizedLikelihood : LikelihoodTerm
    {
        /// <summary>
        /// With None, or a weight of zero, both Gradient and DGradientHessian return only the
        /// likelihood part.
        /// </summary>
        public Regularization Regularization
        { get; set; }

        /// <summary>
        /// Scales the penalty's contribution. A value of 0 switches the penalty off, just as None
        /// does.
        /// </summary>
        public double RegularizationWeight
        { get; set; }

        /// <summary>
        /// Cached derivative of the estimate. For first order it is the Laplacian of s times -4;
        /// for second order it is the Laplace-of-Laplace of s squared.
        /// </summary>
        private ImageAccessor ccsImage;
        protected ImageAccessor CCSImage
        {
            get
            {
                // The cache is rebuilt only when it is missing or its outer bounds no longer equal
                // those of KssImage. The old image is disposed before a fresh one is allocated.
                if (ccsImage == null && KssImage != null || !ccsImage.Bounds.Matches(KssImage.Bounds, SubsetComparisonMode.OutBoundsEquals))
                {
                    if (ccsImage != null)
                        ccsImage.Dispose();

                    ccsImage = ImageAccessor.CreateStandaloneInstance(KssImage);
                }

                return ccsImage;
            }
        }

        /// <summary>
        /// Cached derivative of the conjugate gradient image, filled on demand by DGradientHessian.
        /// </summary>
        private ImageAccessor ccdImage;
        protected ImageAccessor CCDImage
        {
            get
            {
                if (ccdImage == null && KssImage != null || !ccdImage.Bounds.Matches(KssImage.Bounds, SubsetComparisonMode.OutBoundsEquals))
                {
                    if (ccdImage != null)
                        ccdImage.Dispose();

                    ccdImage = ImageAccessor.CreateStandaloneInstance(KssImage);
                }

                return ccdImage;
            }
        }

        /// <summary>
        /// Cached Laplace-of-Laplace of s times the conjugate gradient image, used only by
        /// second-order regularization.
        /// </summary>
        private ImageAccessor ccsdkImage;
        protected ImageAccessor CCsDkImage
        {
            get
            {
                if (ccsdkImage == null && KssImage != null || !ccsdkImage.Bounds.Matches(KssImage.Bounds, SubsetComparisonMode.OutBoundsEquals))
                {
                    if (ccsdkImage != null)
                        ccsdkImage.Dispose();

                    ccsdkImage = ImageAccessor.CreateStandaloneInstance(KssImage);
                }

                return ccsdkImage;
            }
        }

        /// <summary>
        /// Fields are set to null after disposal so that the property getters allocate new images
        /// on their next use.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (ccsImage != null)
            {
                ccsImage.Dispose();
                ccsImage = null;
            }

            ClearCCDnCCSDK();
        }

        /// <summary>
        /// Dropping the cache also frees all three derivative images, so they are recomputed on the
        /// next call.
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();
            Dispose();
        }

        public double[] DGradientHessian(ImageAccessor g, ImageAccessor s, ImageAccessor ksdk, ImageAccessor kdd, double kappa)
        {
            // A kappa of zero drops the direction-dependent caches, so their derivatives are
            // computed again from the current conjugate gradient image.
            if (kappa == 0d)
                ClearCCDnCCSDK();

            var baseResult = base.DGradientHessian(g, ksdk, kdd, kappa);
            if (RegularizationWeight == 0 || Regularization == Regularization.None)
            {
                return new double[] { baseResult[0], baseResult[1] };
            }
            else
            {
                var CCs = ConjugateGradientImage;

                double[] regResult;
                switch (Regularization)
                {
                    case Regularization.ZeroOrder:
                        regResult = (double[])ScalarArithmetic.Execute(Operation.DeltaGammaSquareNorm, kappa, g, s, CCs);
                        break;
                    case Regularization.FirstOrder:
                        // The cached derivative of s is only assigned through CCSImage inside
                        // Gradient, so Gradient has to run before this in each iteration.
                        var CCd = ccdImage ?? DerivativeOperator(CCs, CCDImage, true, false);
                        var CCs1 = ccsImage;
                        regResult = (double[])ScalarArithmetic.Execute(Operation.DeltaGammaGNorm, kappa, CCs1, CCd, CCs);
                        break;
                    case Regularization.SecondOrder:
                        // Both products are taken before the filter runs. The filter then writes
                        // into the cache image that is reused while kappa stays nonzero.
                        var CCsdk = ccsdkImage ?? LaplaceOfLaplaceOfProduct(s, CCs, CCsDkImage);
                        var CCd2 = ccdImage ?? LaplaceOfLaplaceOfProduct(CCs, CCs, CCDImage);
                        var CCs2 = ccsImage;
                        regResult = (double[])ScalarArithmetic.Execute(Operation.DeltaGammaHhNorm, kappa, s, CCs, CCs2, CCd2, CCsdk);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // The combined result adds the weighted penalty terms to the likelihood terms. For
                // example, a base of [2, 5], a weight of 0.1 and a penalty of [10, 20] give [3,
                // 7].
                var regWeight = RegularizationWeight;
                return new double[] {
                    baseResult[0] + regWeight * regResult[0],
                    baseResult[1] + regWeight * regResult[1]
                };
            }
        }

        public override ImageAccessor Gradient(ImageAccessor g, ImageAccessor s)
        {
            var baseGradient = base.Gradient(g, s);

            IImage result = baseGradient;
            if (RegularizationWeight == 0 || Regularization == Regularization.None)
            {
                // partial derivative of the log-likelihood part of JRLS in mean / poisson scenario
                ScalarArithmetic.Execute(Operation.FractionSubtract, null, ref result, s, baseGradient);
            }
            else
            {
                var regWeight = RegularizationWeight;
                switch (Regularization)
                {
                    case Regularization.ZeroOrder:
                        // Each penalty operation gets the base gradient both as its input and as
                        // the target passed by reference.
                        ScalarArithmetic.Execute(Operation.DeltaGammaSquareGradWithBase, regWeight, ref result, g, s, baseGradient);
                        break;
                    case Regularization.FirstOrder:
                        // For first order, the Laplacian of s times -4 is computed once and then
                        // kept in the cache.
                        var CCs = ccsImage ?? DerivativeOperator(s, CCSImage, true, false);
                        ScalarArithmetic.Execute(Operation.DeltaGammaGGradWithBase, regWeight, ref result, CCs, s, baseGradient);
                        break;
                    case Regularization.SecondOrder:
                        var sSquare = ccsImage ?? LaplaceOfLaplaceOfProduct(s, s, CCSImage);
                        ScalarArithmetic.Execute(Operation.DeltaGammaHhGradWithBase, regWeight, ref result, sSquare, s, baseGradient);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            return baseGradient;
        }

        /// <summary>
        /// Runs a normalized Laplace filter from input into derivative. It processes a z-stack as a
        /// volume and other stacks plane by plane. With laplaceOfLaplace set, it applies the
        /// operator twice. A failed filter run is rethrown through ProcessingExceptionHelper. With
        /// applyMinus4 set, the output is scaled by -4 in place. The caller's derivative image is
        /// returned.
        /// </summary>
        protected ImageAccessor DerivativeOperator(ImageAccessor input, ImageAccessor derivative, bool applyMinus4, bool laplaceOfLaplace)
        {
            Deallocate(ProfilingEvent.DerivativeOperator);
            using (var derivativeIPF = new Laplace() { 
                IsJobmanagerVisible = false })
            {
                derivativeIPF.Input = input;
                derivativeIPF.Output = derivative;
                derivativeIPF.LaplaceOfLaplace = laplaceOfLaplace;
                derivativeIPF.Normalization = NormalizeMode.Normalized;
                derivativeIPF.Dimension3rd = input.Bounds.IsZStack ? ThirdProcessingDimension.Z : ThirdProcessingDimension.OneByOne;
                derivativeIPF.Execute();

                if (derivativeIPF.LastError != null)
                    ProcessingExceptionHelper.ThrowIfFaulted(this, derivativeIPF);
            }
            if (applyMinus4)
            {
                IImage result = derivative;
                ScalarArithmetic.Execute(Operation.MultiplyByConstant, -4d, ref result, derivative);
            }
            return derivative;
        }

        private ImageAccessor LaplaceOfLaplaceOfProduct(ImageAccessor a, ImageAccessor b, ImageAccessor derivative)
        {
            using (ImageAccessor product = a * b)
            {
                return DerivativeOperator(product, derivative, false, true);
            }
        }

        /// <summary>
        /// Frees only the caches that depend on the conjugate gradient image. The derivative of s
        /// is kept.
        /// </summary>
        private void ClearCCDnCCSDK()
        {
            if (ccsdkImage != null)
            {
                ccsdkImage.Dispose();
                ccsdkImage = null;
            }

            if (ccdImage != null)
            {
                ccdImage.Dispose();
                ccdImage = null;
            }
        }
    }
}
