/*
 * Chooses how two images are combined pixel by pixel. None is the default value 0, and only the
 * first five members carry beautifier strings.
 */
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the 2-place functions of SenA2/SiA2 and their way to transform them into
  /// one dimensional mathematical functions.
  /// </summary>
  [LocalizedEnum]
  public enum DyadicArithmeticMode
  {
    [LocalizedBeautifierString("ArithmeticNone")]
    None,

    [LocalizedBeautifierString("ArithmeticDivision")]
    Division,

    [LocalizedBeautifierString("ArithmeticMultiplication")]
    Multiplication,

    [LocalizedBeautifierString("ArithmeticAddition")]
    Addition,

    [LocalizedBeautifierString("ArithmeticSubtraction")]
    Subtraction,

    Average,

    Combine,

    /// <summary>
    /// Takes the smaller or the larger of the two pixels: 6 and 3 give 3 for Minimum and 6 for
    /// Maximum.
    /// </summary>
    Minimum,

    Maximum,
  }
}
