/*
 * Codes each pair of crack directions in one byte: the value is the CrackCode of the first letter
 * plus 4 times that of the second, so NW = 1 + 4 × 2 = 9.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Pairs of successive crack code directions.
  /// </summary>
  internal enum CrackCode2 : byte
  {
    EE = 0,
    NE = 1,
    NN = 5,
    WN = 6,
    WW = 10,
    SW = 11,
    SS = 15,
    ES = 12,
    EN = 4,
    NW = 9,
    WS = 14,
    SE = 3,
    EW = 8,
    WE = 2,
    SN = 7,
    NS = 13
  }
}
