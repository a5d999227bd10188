/*
 * Gives typed access to the helper and dimension setups stored in an acquisition block, plus its
 * protocol description and protocol-mode flag. Most accessors fall back to a new default instance
 * when the setup is missing, so callers can read IsActivated and other values without a null
 * check. BleachingData, FocusData and RegionsData instead return whatever the block holds, which
 * can be null.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// A set of extension methods for the <see cref="AcquisitionBlockData"/> class.
    /// </summary>
    public static class AcquisitionBlockDataExtensions
    {
        /// <summary>
        /// Reads a helper setup, unlike the dimension setups below. A fallback instance is not
        /// stored in the block, so changes made to it are lost.
        /// </summary>
        public static AcquisitionModeData AcquisitionModeData(this AcquisitionBlockData block)
        {
            return block.GetHelperSetup<AcquisitionModeData>() ?? new AcquisitionModeData();
        }

        public static BleachingData BleachingData(this AcquisitionBlockData block)
        {
            return block.GetHelperSetup<BleachingData>();
        }

        public static FocusData FocusData(this AcquisitionBlockData block)
        {
            return block.GetHelperSetup<FocusData>();
        }

        public static MultiTrackData MultiTrackData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<MultiTrackData>() ?? new MultiTrackData();
        }

        public static ZStackData ZStackData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<ZStackData>() ?? new ZStackData();
        }

        /// <summary>
        /// May return null, which is why IsTilesAcquisition checks the result.
        /// </summary>
        public static RegionsData RegionsData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<RegionsData>();
        }

        public static FocusMapData FocusMapData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<FocusMapData>() ?? new FocusMapData();
        }

        public static ApoTomePhaseData ApoTomePhaseData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<ApoTomePhaseData>() ?? new ApoTomePhaseData();
        }

        public static LineScanData LineScanData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<LineScanData>() ?? new LineScanData();
        }

        public static TimeSeriesData TimeSeriesData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<TimeSeriesData>() ?? new TimeSeriesData();
        }

        public static HalfPupilData HalfPupilData(this AcquisitionBlockData block)
        {
            return block.GetDimensionSetup<HalfPupilData>() ?? new HalfPupilData();
        }

        /// <summary>
        /// Read from the block's context, not from its setups. HighLevelProtocolBase caches what
        /// this returns.
        /// </summary>
        public static HighLevelProtocolDescription ProtocolDescription(this AcquisitionBlockData block)
        {
            return block.Context.Get<HighLevelProtocolDescription>();
        }

        /// <summary>
        /// True whenever ProtocolMode is among the RunMode flags, whatever other flags are set.
        /// </summary>
        public static bool IsProtocolMode(this AcquisitionBlockData block)
        {
            return block.RunMode.HasFlag(AcquisitionBlockRunMode.ProtocolMode);
        }
    }
}
