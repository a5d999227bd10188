/*
 * Names input connection patterns, from None through a single Point to a PointPoint pair.
 */
using CyriTix;

namespace Zenlelio.Micro.Reflection
{
  public enum VInputConnectPattern
  {
    None,
    Point,
    PointPoint
  }
}
