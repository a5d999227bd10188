/*
 * Arc end that also carries a feature accumulator, created up front as ChordFeat1All.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerPearlDens : TracerPearl
    {
        public TracerPearlDens()
        {
            Feat = new ChordFeat1All();
        }

        public ChordFeat Feat;
    }
}
