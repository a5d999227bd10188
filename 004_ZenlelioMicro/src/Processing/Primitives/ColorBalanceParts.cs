/*
 * Index constants into a nine-entry colour balance table: three colour axes times shadows,
 * midtones and highlights.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  internal struct ColorBalanceParts
  {
    /// <summary>
    /// Index = 3 × axis + tone. For example, blue-yellow midtones is 3×1+1 = 4. Size is the table
    /// length, one past the last index, 8.
    /// </summary>
    public const int ShadowsRedToCyan = 0;
    public const int MidtonesRedToCyan = 1;
    public const int HighlightsRedToCyan = 2;
    public const int ShadowsBlueToYellow = 3;
    public const int MidtonesBlueToYellow = 4;
    public const int HighlightsBlueToYellow = 5;
    public const int ShadowsGreenToMagenta = 6;
    public const int MidtonesGreenToMagenta = 7;
    public const int HighlightsGreenToMagenta = 8;
    public const int Size = 9;
  }
}
