/*
 * Bleaching plug-in that joins a time series only when the block's bleaching data is activated,
 * preparing BleachingHelper during initialization. In its PostBeforeSetting hook, it adds
 * bleaching entries to the protocols in protocol mode, or bleaches at once for the current time
 * point.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// Strategy covering the bleaching of time series.
    /// </summary>
    [PlugIn(typeof(ITimeSeriesLoopStrategy))]
    public class TimeSeriesLoopStrategyBleaching : TimeSeriesLoopStrategyBase
    {
        #region Private variables

        private BleachingHelper bleachingHelper;

        #endregion

        #region ITimeSeriesLoopStrategy implementation

        /// <summary>
        /// The initialization method, should be called before the class is used.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public override void Initialize(ExperimentContext context)
        {
            base.Initialize(context);

            // The helper is fetched even when bleaching is off. Only when bleaching is activated
            // is it initialized, the block prepared and IsRequired set; otherwise the recorder
            // drops this strategy.
            bleachingHelper = Context.Get<BleachingHelper>();
            if (AcquisitionBlock.BleachingData() != null && AcquisitionBlock.BleachingData().IsActivated)
            {
                bleachingHelper.Initialize();
                bleachingHelper.PrepareAcquisitionBlock();
                this.IsRequired = true;
            }
        }

        /// <summary>
        /// 'Perform' hook for the PostBeforeSetting action.
        /// </summary>
        /// <param name="protocol">The actual protocol of time series</param>
        /// <param name="timeSeriesContent">The previously built list which will be added for the setting of timeseries files.</param>
        public override AcquisitionEntityResult PostBeforeSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            // Bleaching is active in protocol mode?
            if (IsProtocolMode)
            {
                if (AcquisitionBlock.BleachingData().IsActivated)
                {
                    // The bleach that comes before the series goes into the outer protocol, and a
                    // bleach entry goes into timeSeriesContent.
                    protocol.Entries.Add(bleachingHelper.CreateBeforeTimeseriesBleachingProtocol());
                    timeSeriesContent.Entries.Add(bleachingHelper.CreateBleachingProtocol());
                }
            }
            else
            {
                // TimeSeriesCurrent is 1-based, so the third time point passes index 2.
                bleachingHelper.PerformBleaching(Context.ExperimentState.TimeSeriesCurrent - 1);
            }

            return new AcquisitionEntityResult(true);
        }

        #endregion
    }
}
