/*
 * Delivers the chords of a binary image in batches: a caller passes a ChordBin buffer to
 * NextChords, gets back an int plus cury, and stops once IsEnd is true.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Delivers the chords of a binary image.
  /// </summary>
  internal interface IBinChorderBase
  {
    int ChordBufferLength { get; }

    bool IsEnd { get; }

    int NextChords(ChordBin[] chords, out int cury);
  }
}
