/*
 * Checks the deconvolution terms computed by ScalarArithmetic2d on 6 x 4 float images built from
 * the per-pixel functions S, D and G. Run executes an operation without an output image and
 * returns its scalar result, and RunImage writes the per-pixel result into a new image. Each test
 * first compares the slope of a gradient image along D with the first step term. It then checks
 * the first and second step terms against central differences with h = 0.01.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The terms of the constrained iterative deconvolution through ScalarArithmetic2d (the
    /// primitive ScalarArithmetic runs per tile; the function itself holds WPF metadata), with the
    /// identity as PSF and derivative operator (kss = s^2, K(s d) = s d, K(d d) = d^2): the
    /// gradient by s (fraction form, FractionSubtract or *GradWithBase) must give the slope that
    /// the step-width terms report along d, and their second value must be the slope's derivative.
    /// </summary>
    public class ConstrainedIterativeTermsTests
    {
        private const int Width = 6, Height = 4;

        /// <summary>
        /// S cycles through 1.0 to 1.4 and G through 1.5 to 1.9, both positive, while D is a signed
        /// direction of magnitude at most 0.3.
        /// </summary>
        private static float S(int i) => 1f + 0.1f * (i % 5);
        private static float D(int i) => 0.3f * (float)Math.Sin(i + 1);
        private static float G(int i) => 1.5f + 0.2f * (i % 3);

        private static unsafe Image2d Make(Func<int, float> value)
        {
            var image = new Image2d(Width, Height, PixelType.Gray32Float);
            image.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    ((float**)image.Data.dataLines)[y][x] = value(y * Width + x);
            image.EndAccess();
            return image;
        }

        private static unsafe float[] Read(Image2d image2d)
        {
            var result = new float[Width * Height];
            image2d.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    result[y * Width + x] = ((float**)image2d.Data.dataLines)[y][x];
            image2d.EndAccess();
            return result;
        }

        private static object Run(Operation operation, object operand, params Image2d[] inputs)
        {
            var primitive = new ScalarArithmetic2d { Operation = operation, ScalarOperand = operand };
            // A null output array, so the operation reports only through ScalarResult.
            primitive.Execute(inputs, (Image2d[])null);
            return primitive.ScalarResult;
        }

        private static Image2d RunImage(Operation operation, object operand, params Image2d[] inputs)
        {
            var output = new Image2d(Width, Height, PixelType.Gray32Float);
            new ScalarArithmetic2d { Operation = operation, ScalarOperand = operand }.Execute(inputs, new[] { output });
            return output;
        }

        private static double Slope(float[] gradient)
        {
            double sum = 0;
            // Directional derivative: the dot product of the gradient with D over all 24 pixels.
            for (int i = 0; i < gradient.Length; i++) sum += gradient[i] * D(i);
            return sum;
        }

        /// <summary>
        /// With the identity PSF this is (s + kappa d) squared per pixel: Kss(0) is s^2, and
        /// Kss(±h) moves the estimate a step h along d.
        /// </summary>
        private static Image2d Kss(double kappa) => Make(i => (float)((S(i) + kappa * D(i)) * (S(i) + kappa * D(i))));

        [Theory]
        [InlineData(Likelihood.Poisson)]
        [InlineData(Likelihood.Gauss)]
        public void TheLikelihoodGradientGivesTheSlopeAlongTheDirection(Likelihood likelihood)
        {
            bool poisson = likelihood == Likelihood.Poisson;
            Image2d g = Make(G), s = Make(S), ksdk = Make(i => S(i) * D(i)), kdd = Make(i => D(i) * D(i));

            Image2d fraction = RunImage(poisson ? Operation.PoissonProductionLikelihoodGradient : Operation.GaussProductionLikelihoodGradient, null, g, Kss(0));
            // FractionSubtract combines s and the fraction into the gradient by s whose slope is
            // compared next.
            float[] gradient = Read(RunImage(Operation.FractionSubtract, null, s, fraction));

            Operation term = poisson ? Operation.PoissonProductionLikelihoodDGradientHessian : Operation.GaussProductionLikelihoodDGradientHessian;
            // Step value 0 with g, Kss(0), d squared and s times d; the returned array holds the
            // slope along d first and its derivative second.
            double[] atZero = (double[])Run(term, 0d, g, Kss(0), kdd, ksdk);
            Assert.Equal(Slope(gradient), atZero[0], 3);

            // the merit's change along d and the slope's change give the first and second value
            const double h = 1e-2;
            Operation merit = poisson ? Operation.PoissonProductionLikelihood : Operation.GaussProductionLikelihood;
            // Central difference of the merit at s ± h d, whose error shrinks with h squared; the
            // tolerance is 1% of the value plus 1e-3.
            double meritSlope = ((double)Run(merit, (int)1, g, Kss(h)) - (double)Run(merit, (int)1, g, Kss(-h))) / (2 * h);
            Assert.Equal(atZero[0], meritSlope, Math.Abs(atZero[0]) * 1e-2 + 1e-3);
            // The same central difference applied to the first term at ±h gives the derivative
            // that the second value must equal.
            double curvature = (((double[])Run(term, h, g, Kss(0), kdd, ksdk))[0] - ((double[])Run(term, -h, g, Kss(0), kdd, ksdk))[0]) / (2 * h);
            Assert.Equal(atZero[1], curvature, Math.Abs(atZero[1]) * 1e-2 + 1e-3);
        }

        [Theory]
        [InlineData(Regularization.ZeroOrder)]
        [InlineData(Regularization.FirstOrder)]
        [InlineData(Regularization.SecondOrder)]
        public void ThePenaltyGradientGivesTheSlopeOfItsStepTerms(Regularization order)
        {
            const double weight = 0.5;
            Image2d s = Make(S), d = Make(D), g = Make(G), noLikelihood = Make(i => 1f);
            Func<double, double[]> terms;
            Image2d gradient;
            switch (order)
            {
                case Regularization.ZeroOrder:
                    terms = k => (double[])Run(Operation.DeltaGammaSquareNorm, k, g, s, d);
                    gradient = RunImage(Operation.DeltaGammaSquareGradWithBase, weight, g, s, noLikelihood);
                    break;
                case Regularization.FirstOrder:
                    terms = k => (double[])Run(Operation.DeltaGammaGNorm, k, s, d, d);
                    gradient = RunImage(Operation.DeltaGammaGGradWithBase, weight, s, s, noLikelihood);
                    break;
                default:
                    // The second-order term takes s and d and their three per-pixel products, all
                    // precomputed here.
                    Image2d ss = Make(i => S(i) * S(i)), dd = Make(i => D(i) * D(i)), sd = Make(i => S(i) * D(i));
                    terms = k => (double[])Run(Operation.DeltaGammaHhNorm, k, s, d, ss, dd, sd);
                    gradient = RunImage(Operation.DeltaGammaHhGradWithBase, weight, ss, s, noLikelihood);
                    break;
            }

            double[] atZero = terms(0);
            // The gradient is built with weight 0.5 and the step terms are not, so the slope
            // equals half the first term.
            Assert.Equal(weight * atZero[0], Slope(Read(gradient)), 3);
            const double h = 1e-2;
            double curvature = (terms(h)[0] - terms(-h)[0]) / (2 * h);
            Assert.Equal(atZero[1], curvature, Math.Abs(atZero[1]) * 1e-2 + 1e-3);
            // A positive second value means the penalty curves upward along d for each order.
            Assert.True(atZero[1] > 0);
        }
    }
}
