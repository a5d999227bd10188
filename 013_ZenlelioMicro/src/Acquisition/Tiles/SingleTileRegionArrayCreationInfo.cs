/*
 * What a newly drawn single tile region array is filled with: the layout of its positions, the
 * tile size they keep inside the outline, and their height.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionArrayCreationInfo
    {
        public SingleTileRegionArrayCreationInfo(SingleTileRegionArrayDistributionInfo distributionInfo, TileDimension tileDimension, double z)
        {
            DistributionInfo = distributionInfo;
            TileDimension = tileDimension;
            Z = z;
        }

        public SingleTileRegionArrayDistributionInfo DistributionInfo { get; private set; }

        public TileDimension TileDimension { get; private set; }

        public double Z { get; private set; }
    }
}
