/*
 * The conjugate direction and the two ways GetStepWidth finds the step along it. Along the
 * direction d the estimate is f(kappa) = (s + kappa d)^2, so K f = kss + 2 kappa K(s d) + kappa^2
 * K(d d): both steps work with K(s d) and K(d d), which DGradientHessian takes as ksdk and kdd.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class ConjugateGradients
    {
        /// <summary>
        /// The conjugate direction; kept apart from the term's buffers, which ClearCache drops.
        /// </summary>
        private ImageAccessor direction;

        /// <summary>
        /// Fletcher-Reeves update (standard definition): d = -r + (|r|^2 / |r_prev|^2) d, with
        /// d = -r on a restart. The direction is copied into the conjugate-gradient image that
        /// DGradientHessian reads.
        /// </summary>
        public void UpdateConjugateGradient(ImageAccessor gradient, bool restart)
        {
            double normRk = Convert.ToDouble(ScalarArithmetic.Execute(Operation.DotProduct, null, gradient, gradient));
            ImageAccessor next;
            if (restart || direction == null || lastNormRk == 0)
            {
                next = gradient * -1d;
            }
            else
            {
                using (ImageAccessor scaled = direction * (normRk / lastNormRk))
                {
                    next = scaled - gradient;
                }
            }

            direction?.Dispose();
            direction = next;
            lastNormRk = normRk;
            ConjugateGradientImage.CopyPixelsFromOtherAccessor(direction);
        }

        /// <summary>
        /// The current estimate moved by kappa along the conjugate direction: s + kappa d.
        /// </summary>
        public ImageAccessor Advance(ImageAccessor s, double kappa)
        {
            using (ImageAccessor step = direction * kappa)
            {
                return s + step;
            }
        }

        /// <summary>
        /// Newton-Raphson on the merit along d: kappa -= D(kappa) / H(kappa), from kappa = 0, at most
        /// maxNewtonIterations times, until the change is negligible or the curvature vanishes.
        /// </summary>
        private double NewtonRaphsonOptimized(ImageAccessor g, ImageAccessor s)
        {
            ImageAccessor d = ConjugateGradientImage;
            using (ImageAccessor ksdk = Convolve(s * d, ConvolutionOperand.Psf, true))
            using (ImageAccessor kdd = Convolve(d * d, ConvolutionOperand.Psf, true))
            {
                double kappa = 0;
                for (int i = 0; i < maxNewtonIterations; i++)
                {
                    double[] dh = DGradientHessian(g, s, ksdk, kdd, kappa);
                    if (dh[1] == 0 || double.IsNaN(dh[1]) || double.IsInfinity(dh[1]))
                    {
                        break;
                    }

                    double delta = dh[0] / dh[1];
                    kappa -= delta;
                    if (Math.Abs(delta) <= 1e-6 * Math.Max(1d, Math.Abs(kappa)))
                    {
                        break;
                    }
                }

                return kappa;
            }
        }

        /// <summary>
        /// Backtracking line search (Armijo rule): from kappa = 1, halved until the merit of
        /// kss + 2 kappa K(s d) + kappa^2 K(d d) lies below merit(0) + 1e-4 kappa D(0); 0 when no
        /// step decreases it.
        /// </summary>
        private double LineSearch(ImageAccessor g, ImageAccessor s)
        {
            ImageAccessor d = ConjugateGradientImage;
            using (ImageAccessor ksdk = Convolve(s * d, ConvolutionOperand.Psf, true))
            using (ImageAccessor kdd = Convolve(d * d, ConvolutionOperand.Psf, true))
            {
                double slope = DGradientHessian(g, s, ksdk, kdd, 0d)[0];
                double merit0 = MeritFunction(g, KssImage, s);
                for (double kappa = 1d; kappa > 1e-10; kappa /= 2)
                {
                    double merit;
                    using (ImageAccessor lin = ksdk * (2 * kappa))
                    using (ImageAccessor quad = kdd * (kappa * kappa))
                    using (ImageAccessor partial = KssImage + lin)
                    using (ImageAccessor kss = partial + quad)
                    using (ImageAccessor sk = Advance(s, kappa))
                    {
                        merit = MeritFunction(g, kss, sk);
                    }

                    if (merit <= merit0 + 1e-4 * kappa * slope)
                    {
                        return kappa;
                    }
                }

                return 0d;
            }
        }
    }
}
