/*
 * Decides whether a tile can go ahead by checking that every pairwise correlation result it needs
 * is already stored. It walks the tile's ranked stitching directions from the highest rank down
 * and skips the bottom partner. Each other partner is looked up in the shared TileInfoStore under
 * its canonical pair key, and one missing result makes the answer false.
 */
using PairwiseCorrelation = Zenlelio.Micro.Acquisition.Processing.PairwiseCorrelation;

namespace Zenlelio.Micro.Acquisition.Processing
{
  using System;

  public class CorrDataManagerWaitForAllResults : CorrDataManager
  {
    public CorrDataManagerWaitForAllResults(CheckerBoardBitArray checkerBoardBitArray)
      :
      this(checkerBoardBitArray, null)
    {
    }

    public CorrDataManagerWaitForAllResults(CheckerBoardBitArray checkerBoardBitArray, Func<PairwiseCorrelation.CorrelationResult, bool> funcIsCorrelationSufficient)
      :
      base(checkerBoardBitArray, funcIsCorrelationSufficient)
    {
    }

    protected override bool CheckIfAllCorrelationResultsAreAvailable(RowCol rowColTemplate, GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo)
    {
      for (int rank = 0; rank < 4; rank++)
      {
        if (!stitchingInfo.HasStitchingDirectionOfRank(rank))
        {
          break;
        }

        RowCol rowColPartner;
        var stitchingDirection = stitchingInfo.GetStitchingDirectionOfRank(rank);
        // Bottom partners are never waited for, so a tile whose only ranked direction is ToBottom,
        // or which has none at all, reports true at once.
        if (stitchingDirection != GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToBottom)
        {
          if (stitchingInfo.CalcRowColOfStitchingPartnerWithRank(rank, rowColTemplate, out rowColPartner))
          {
            var rowColPair = CreateCanonicalRowColPair(rowColPartner, rowColTemplate);
            var corrDataInfo = TileInfoStore.GetCorrelationResult(rowColPair);
            if (corrDataInfo == null)
            {
              return false;
            }
          }
        }
      }

      return true;
    }
  }
}
