/*
 * And is value 0 and so the default.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary> 
  /// The Boolean function transforms binary images by applying a Boolean operation 
  /// on two images A and B: A' = A OP B, where OP is one of the following operations:
  /// And, Or, Xor.
  /// </summary>
  public enum BooleanOperation
  {
    And,

    Or,

    /// <summary>
    /// Sets a pixel where exactly one of A and B is set: A=1 and B=1 give 0, A=1 and B=0 give 1.
    /// </summary>
    Xor,
  }
}
