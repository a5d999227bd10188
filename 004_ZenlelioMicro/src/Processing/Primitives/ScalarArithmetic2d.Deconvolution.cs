/*
 * The terms of the constrained iterative deconvolution (absent). The estimate is f = s * s and kss
 * its blurred image K f; along the conjugate direction d it is f(kappa) = (s + kappa d)^2, whose
 * blurred image is kss + 2 kappa K(s d) + kappa^2 K(d d). The likelihoods and their derivatives
 * along d are those of PoissonLikelihood/GaussLikelihood and DPoissonL/DGaussL. The gradient is
 * taken in the fraction form: the likelihood gradient writes q with dL/dkss = 1 - q (g / kss for
 * Poisson, 1 - 2 (kss - g) for Gauss; 1 where g is 0, which the likelihoods skip), the caller
 * convolves it with the adjoint PSF, and FractionSubtract gives dL/ds = 2 s (1 - K^T q). The
 * penalties: zero order sum (s^2 - g)^2 (as GDifferencePenalty), first order sum s (L s) with the
 * derivative image L s (Good's roughness of f = s^2, as DGoodsRoughnessR), second order
 * sum f (M f) with the Laplace of Laplace M (Tikhonov-Miller). Each *Norm returns the penalty's
 * first and second derivative along d at kappa; each *GradWithBase writes the likelihood gradient
 * plus weight times the penalty's gradient by s into the base gradient.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives {
  public partial class ScalarArithmetic2d {

    private static unsafe object ExecuteDeconvolutionTerm(float*[] pNInp, float*[] pNOut, int imageSize, double oneOperand, Operation operation) {
      switch (operation) {
      case Operation.PoissonProductionLikelihood:
        return PoissonLikelihood(pNInp, imageSize, oneOperand);
      case Operation.GaussProductionLikelihood:
        return GaussLikelihood(pNInp, imageSize, oneOperand);
      case Operation.PoissonProductionLikelihoodGradient:
        LikelihoodFraction(pNInp, pNOut, imageSize, true);
        return 0d;
      case Operation.GaussProductionLikelihoodGradient:
        LikelihoodFraction(pNInp, pNOut, imageSize, false);
        return 0d;
      case Operation.PoissonProductionLikelihoodDGradientHessian:
        return DPoissonL(pNInp, imageSize, oneOperand);
      case Operation.GaussProductionLikelihoodDGradientHessian:
        return DGaussL(pNInp, imageSize, oneOperand);
      case Operation.DeltaGammaSquareNorm:
        return DeltaGammaSquareNorm(pNInp, imageSize, oneOperand);
      case Operation.DeltaGammaGNorm:
        // Inputs L s, L d and d in DGoodsRoughnessR's order.
        return DGoodsRoughnessR(pNInp, imageSize, oneOperand);
      case Operation.DeltaGammaHhNorm:
        return DeltaGammaHhNorm(pNInp, imageSize, oneOperand);
      case Operation.FractionSubtract:
      case Operation.DeltaGammaSquareGradWithBase:
      case Operation.DeltaGammaGGradWithBase:
      case Operation.DeltaGammaHhGradWithBase:
        GradientWithBase(pNInp, pNOut, imageSize, oneOperand, operation);
        return 0d;
      case Operation.MultiplyByConstant:
        if (pNInp.Length != 1) {
          throw new ArgumentException("Wrong number of inputs for this operation.");
        }
        Multiplication(pNInp, pNOut, imageSize, oneOperand);
        return 0d;
      default:
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Inputs g and kss, one output: q with dL/dkss = 1 - q (Poisson: g / kss; Gauss: 1 - 2 (kss - g)).
    /// </summary>
    private static unsafe void LikelihoodFraction(float*[] pNInp, float*[] pNOut, int imageSize, bool poisson) {
      if (pNInp.Length != 2 || pNOut == null || pNOut.Length != 1) {
        throw new ArgumentException("Wrong number of images for this operation.");
      }
      float* pG = pNInp[0];
      float* pKss = pNInp[1];
      float* pOut = pNOut[0];
      for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
        float g = pG[pixelIndex];
        float kss = pKss[pixelIndex];
        float q = 1f;
        if (g != 0) {
          if (!poisson) {
            q = 1f - 2f * (kss - g);
          } else if (kss != 0) {
            q = g / kss;
          }
        }
        pOut[pixelIndex] = q;
      }
    }

    /// <summary>
    /// FractionSubtract: inputs s and the convolved fraction b, out = 2 s (1 - b). The *GradWithBase
    /// forms add weight times the penalty's gradient by s; their inputs are (g, s, b) for zero order
    /// (4 s (s^2 - g)), (L s, s, b) for first order (2 L s) and (M s^2, s, b) for second order
    /// (4 s M s^2).
    /// </summary>
    private static unsafe void GradientWithBase(float*[] pNInp, float*[] pNOut, int imageSize, double weight, Operation operation) {
      int expected = operation == Operation.FractionSubtract ? 2 : 3;
      if (pNInp.Length != expected || pNOut == null || pNOut.Length != 1) {
        throw new ArgumentException("Wrong number of images for this operation.");
      }
      float* pOut = pNOut[0];
      float* pS = pNInp[expected - 2];
      float* pBase = pNInp[expected - 1];
      float* pTerm = expected == 3 ? pNInp[0] : null;
      float w = (float)weight;
      for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
        float s = pS[pixelIndex];
        float value = 2f * s * (1f - pBase[pixelIndex]);
        switch (operation) {
        case Operation.DeltaGammaSquareGradWithBase:
          value += w * 4f * s * (s * s - pTerm[pixelIndex]);
          break;
        case Operation.DeltaGammaGGradWithBase:
          value += w * 2f * pTerm[pixelIndex];
          break;
        case Operation.DeltaGammaHhGradWithBase:
          value += w * 4f * s * pTerm[pixelIndex];
          break;
        }
        pOut[pixelIndex] = value;
      }
    }

    /// <summary>
    /// Inputs g, s and d: with t = (s + kappa d)^2, the derivatives of sum (t - g)^2 along d,
    /// {sum 4 d (s + kappa d)(t - g), sum 4 d^2 (3 t - g)}.
    /// </summary>
    private static unsafe double[] DeltaGammaSquareNorm(float*[] pNInp, int imageSize, double kappa) {
      if (pNInp.Length != 3) {
        throw new ArgumentException("Wrong number of inputs for this operation.");
      }
      float* pG = pNInp[0];
      float* pS = pNInp[1];
      float* pD = pNInp[2];
      double first = 0;
      double second = 0;
      for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
        double g = pG[pixelIndex];
        double d = pD[pixelIndex];
        double sk = pS[pixelIndex] + kappa * d;
        double t = sk * sk;
        first += 4 * d * sk * (t - g);
        second += 4 * d * d * (3 * t - g);
      }
      return new double[] { first, second };
    }

    /// <summary>
    /// Inputs s, d, M s^2, M d^2 and M (s d): with f(kappa) = (s + kappa d)^2 and
    /// M f = M s^2 + 2 kappa M(s d) + kappa^2 M d^2, the derivatives of sum f (M f) along d (M
    /// symmetric): {sum 4 d (s + kappa d) M f, sum 4 d^2 M f + 8 d (s + kappa d)(M(s d) + kappa M d^2)}.
    /// </summary>
    private static unsafe double[] DeltaGammaHhNorm(float*[] pNInp, int imageSize, double kappa) {
      if (pNInp.Length != 5) {
        throw new ArgumentException("Wrong number of inputs for this operation.");
      }
      float* pS = pNInp[0];
      float* pD = pNInp[1];
      float* pMss = pNInp[2];
      float* pMdd = pNInp[3];
      float* pMsd = pNInp[4];
      double first = 0;
      double second = 0;
      for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
        double d = pD[pixelIndex];
        double sk = pS[pixelIndex] + kappa * d;
        double mdf = pMsd[pixelIndex] + kappa * pMdd[pixelIndex];
        double mf = pMss[pixelIndex] + 2 * kappa * pMsd[pixelIndex] + kappa * kappa * pMdd[pixelIndex];
        first += 4 * d * sk * mf;
        second += 4 * d * d * mf + 8 * d * sk * mdf;
      }
      return new double[] { first, second };
    }
  }
}
