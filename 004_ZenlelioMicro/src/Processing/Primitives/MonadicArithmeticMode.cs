/*
 * Chooses an operation that acts on one image pixel by pixel.
 */
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
  [LocalizedEnum]
  public enum MonadicArithmeticMode
  {
    [LocalizedBeautifierString("ArithmeticAddition")]
    Addition,

    [LocalizedBeautifierString("ArithmeticMultiplication")]
    Multiplication,

    [LocalizedBeautifierString("ArithmeticNegation")]
    Negation,

    [LocalizedBeautifierString("ArithmeticInversion")]
    Inversion,

    AbsoluteValue,

    Square,

    SquareRoot,

    Logarithm,

    Exponential,

    ArcTangent,
    
    /// <summary>
    /// Bitwise on pixel values: for example, 12 And 10 gives 8, 12 Or 10 gives 14, and 12 Xor 10
    /// gives 6.
    /// </summary>
    And,
    
    Or,
    
    Xor
  }
}
