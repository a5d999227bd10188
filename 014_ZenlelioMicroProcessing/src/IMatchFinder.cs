/*
 * Computes the displacements between the overlapping tiles of a stitching run: the parameters of
 * the pairwise matching are set first, then the displacements are computed for all overlaps.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    internal interface IMatchFinder
    {
        void ComputePairwiseDisplacements(float percentage, bool allowShowIndeterminateProgress,
            IFunctionExecuteSite functionExecuteSite,
            int maxThreadCount, ref double accumulatedSubfunctionProgress);

        void SetParameters(BorderMode borderMode, StitchingComparer comparer, int paddingPercentage,
            Vector maximalShift, bool doSobel);
    }
}
