/*
 * Checks each numeric helper on its own: a test builds one diffraction integral, integrator,
 * Hankel transform, optimizer or vector, feeds it fixed inputs, and compares the result with a
 * closed-form value or with a second, freshly built instance. The tests share no state, so their
 * order does not matter.
 */
using System;
using Xunit;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// The numerics that PSF generation, registration and the fits run through: diffraction
    /// integrals, adaptive integration, Hankel transforms, golden-section search and vectors.
    /// </summary>
    public class NumericsTests
    {
        [Fact]
        public void VectorialIntensityAgreesBetweenSinglePointAndNodeArrayIntegration()
        {
            // GaussKronrod evaluates the integrand one angle at a time, GaussLegendre on the whole
            // node array; both apply the aplanatic factor.
            var parameters = new DiffractionParameters(0.8, 0.5);
            var legendre = new DiffractionIntegral(parameters) { Theory = DiffractionTheory.Vectorial };
            // Only Rule differs from the integral above, so any mismatch comes from the
            // integration rule and not from the diffraction parameters.
            var kronrod = new DiffractionIntegral(parameters) { Theory = DiffractionTheory.Vectorial, Rule = IntegrationRule.GaussKronrod };

            // The ratio is compared rather than the difference, so the two-decimal check does not
            // depend on the absolute intensity at (0.1, 0.2).
            Assert.Equal(1.0, kronrod.GetIntensity(0.1, 0.2) / legendre.GetIntensity(0.1, 0.2), 2);
        }

        [Fact]
        public void GaussKronrodMeetsAPurelyAbsoluteTolerance()
        {
            // RelativeError is zero, so the test expects the absolute tolerance of 1e-10 alone to
            // decide convergence; the exact integral of x² over [0, 1] is 1/3.
            var integrator = new Integrator((x, par) => x * x, IntegrationRule.GaussKronrod)
            {
                RelativeError = 0,
                AbsoluteError = 1e-10,
            };

            Assert.Equal(1.0 / 3.0, integrator.Integrate(0, 1).Re, 9);
        }

        [Fact]
        public void ForwardHankelTransformIsEvaluatedAtTheGivenOutputAbscissae()
        {
            double[] input = new double[16];
            for (int i = 0; i < input.Length; i++)
            {
                input[i] = Math.Exp(-i * 0.2);
            }

            double[] first = new double[16], second = new double[16];
            for (int i = 0; i < first.Length; i++)
            {
                first[i] = i * 0.5;
                second[i] = i * 0.25;
            }

            var hankel = new Hankel { MaxRadius = 8 };
            // The first call uses an abscissa step of 0.5. The second uses 0.25 and must equal the
            // result of a fresh instance, so nothing kept from the first grid may change the
            // second result.
            hankel.Transform(input, null, first, true);
            double[] result = hankel.Transform(input, null, second, true);

            double[] expected = new Hankel { MaxRadius = 8 }.Transform(input, null, second, true);
            Assert.Equal(expected, result);
        }

        [Fact]
        public void GoldenSectionFindsTheMinimumOfAParabola()
        {
            // The minimum of (x - 0.3)² + 1 lies inside [0, 1]. The returned array holds the
            // abscissa in [0] and the function value in [1].
            var optimizer = new Optimizer((x, par) => (x - 0.3) * (x - 0.3) + 1.0, Optimization.Golden) { Tolerance = 1e-8 };

            double[] minimum = optimizer.FindLocalMinimum(0, 1);

            // The abscissa is checked to only four decimals because the parabola is flat near its
            // minimum: an x error of 1e-4 changes the value by just 1e-8.
            Assert.Equal(0.3, minimum[0], 4);
            Assert.Equal(1.0, minimum[1], 8);
        }

        [Fact]
        public void SetOverTheWholeVectorSetsTheLastComponentToo()
        {
            var vector = new Vector(1.0, 2.0, 3.0);

            // The range from 0 to vector.Length spans all three components, so index 2 must be
            // written as well.
            vector.Set(7.0, 0, vector.Length);

            Assert.Equal(7.0, vector[2]);
        }
    }
}
