/*
 * Names the per-pixel operations used in processing. They range from plain arithmetic and
 * reductions such as weighted sums and statistics to the likelihood, gradient and regularization
 * terms for Poisson and Gauss statistics that the inline comments describe.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  public enum Operation
  {
    /// <summary>
    /// Addition is value 0, so an unset Operation field means Addition.
    /// </summary>
    Addition,

    Subtraction,

    Multiplication,

    Division,

    ConstrainedDivision,
    
    ConstrainedDivisionMerit,
    
    DotProduct,

    //Weighted sum of all pixels
    WeightedSum,

    // Statistics	
    Statistics,

    // Maximum	
    Maximum,

    // Minimum
    Minimum,

    // Use epsilon, if EitherOperando or Operand1 is SmallerRight than epsilon
    SquareRootEpsilon,

    Square,

    // [Coll95],(4.17) für Alpha = 0
    PoissonGradient,

    // [Coll95], (4.30) für Sigma = const
    GaussGradient,

    // [Coll95],(4.17) [Coll95],Table I: poisson case test for statistical deviation
    PoissonLikelihood,

    // [Coll95],(4.30) [Coll95],Table I: gauss case test for statistical deviation
    GaussLikelihood,


    // Liefert für die Part.-Ableitungen die Werte zu G( f )
    // wobei
    // D[i+1,j]+D[i,j+1]+D[i,j]+D[i+1,j+1]
    // p[i,j] = p[i+1,j] = p[i,j+1] = p[i+1,j+1] = --------------------------
    //                               4*a*a, a = 'range',
    //                               der Abstand zwischen zwei Datenpunkten
    GDifferencePenalty,

    // [Coll95], (4.21) für Alpha = 0
    DPoissonL,

    // [Coll95], (4.30) für Sigma=const
    DGaussL,

    // [Coll95], (4.38) Goods reg. condition weighted by Omega(P[f,Alpha 0])
    DGDifferenceR,

    // [Coll95], (4.43) Goods reg. condition weighted by Omega(P[f,Alpha 1])
    DGoodsRoughnessR,

    // [Coll95], (4.40) Tikonov-Miller reg. condition weighted by Omega(P[f,Alpha 2])
    DTikhonovMillerR,

    // [Gull86], (3.20) or [Vogl87], "3.2 Implementation" 
    // Create a new function which contains the Kss of
    // the Kth image estimate,
    NewKss,

    /// <summary>
    /// The four RegularizationGradient members differ by order (zero, one or two) and by the
    /// Minus2s suffix. Only order zero appears both with and without that suffix.
    /// </summary>
    RegularizationGradientOrderZeroMinus2s,

    RegularizationGradientOrderZero,

    RegularizationGradientOrderOneMinus2s,

    RegularizationGradientOrderTwoMinus2s,

    Normalization,

    PeriaswamyProbability,

    FactorOffset,

    /// <summary>
    /// Norm is value 31. Every member is numbered by its position, so
    /// inserting one earlier shifts all later values wherever they are stored as integers.
    /// </summary>
    Norm,

    // Terms of the constrained iterative deconvolution (estimate f = s * s, kss = K(s * s)):
    // likelihoods, their gradients and their first and second derivatives along the conjugate
    // direction, the penalty terms of the three regularization orders, and two helpers.
    PoissonProductionLikelihood,

    GaussProductionLikelihood,

    PoissonProductionLikelihoodGradient,

    GaussProductionLikelihoodGradient,

    PoissonProductionLikelihoodDGradientHessian,

    GaussProductionLikelihoodDGradientHessian,

    DeltaGammaSquareNorm,

    DeltaGammaGNorm,

    DeltaGammaHhNorm,

    DeltaGammaSquareGradWithBase,

    DeltaGammaGGradWithBase,

    DeltaGammaHhGradWithBase,

    FractionSubtract,

    MultiplyByConstant
  }
}
