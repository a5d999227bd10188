/*
 * Names the CRC-16 variant used to compute a checksum.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  public enum CrcMode
  {
    Ccitt,

    XModem,

    X25,
  }
}
