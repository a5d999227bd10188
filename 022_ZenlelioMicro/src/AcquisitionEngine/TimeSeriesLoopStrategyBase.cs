/*
 * Gives every ITimeSeriesLoopStrategy member a default, so a plug-in overrides only the hooks it
 * needs. Initialize stores the context and acquisition block and derives protocol mode, and it
 * must run before anything reads Context, including a setting of IsLoopBreakRequested. The
 * object-typed hooks called by loop entities unpack their argument and forward it to public
 * virtual typed overloads, which return null by default. IsRequired starts false, so a strategy
 * that never sets it is dropped by the recorder after Initialize.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.LM.AcquisitionEngine;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// Base class for strategies used in the context of TimeSeries.
    /// </summary>
    public abstract class TimeSeriesLoopStrategyBase : ITimeSeriesLoopStrategy
    {
        #region Private variables

        /// <summary>
        /// Backing field, so the setter can signal the context when a break is requested.
        /// </summary>
        private bool isLoopBreakRequested;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public TimeSeriesLoopStrategyBase()
        {
            // Both flags start false; derived classes turn them on from Initialize or from a hook.
            IsRequired = false;
            IsLoopBreakRequested = false;
        }

        #endregion

        #region ITimeSeriesLoopStrategy implementation

        /// <summary>
        /// This flag indicates whether the implementation is required for the current time series.
        /// </summary>
        /// <remarks>
        /// Default value is <code>false</code>.
        /// </remarks>
        public bool IsRequired { get; protected set; }

        /// <summary>
        /// This flag can be used to early terminate the time series loop.
        /// Default value is <code>false</code>.
        /// </summary>
        public bool IsLoopBreakRequested
        {
            get
            {
                return isLoopBreakRequested;
            }
            protected set
            {
                // Setting true also signals Context.ExperimentChanged so code waiting on it wakes
                // up; setting false only clears the flag. Context must already be set by
                // Initialize.
                isLoopBreakRequested = value;
                if (isLoopBreakRequested)
                    Context.ExperimentChanged.Set();
            }
        }

        /// <summary>
        /// ExperimentContext.
        /// </summary>
        public ExperimentContext Context { get; private set; }

        /// <summary>
        /// AcquisitionBlock data belonging to the current Context.
        /// </summary>
        public AcquisitionBlockData AcquisitionBlock { get; private set; }

        /// <summary>
        /// The way the implementation will treat Perform calls, either create a protocol or act "in place".
        /// </summary>
        public bool IsProtocolMode { get; private set; }

        /// <summary>
        /// The initialization method, should be called before the class is used.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public virtual void Initialize(ExperimentContext context)
        {
            Context = context;
            // AcquisitionBlock is null when the context's block is not AcquisitionBlockData, and
            // IsProtocolMode is then false.
            AcquisitionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            IsProtocolMode = AcquisitionBlock != null && AcquisitionBlock.IsProtocolMode();
        }

        /// <summary>
        /// Uninitialize the instance.
        /// </summary>
        public virtual void Uninitialize()
        {
        }

        /// <summary>
        /// This method is called when the experiment block has changed.
        /// </summary>
        /// <param name="oldBlock">Old state of the experiment block</param>
        /// <param name="newBlock">The new state of the experiment block</param>
        public virtual void Update(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
        }

        /// <summary>
        /// Callback method used to prepare the processor graph.
        /// </summary>
        /// <param name="graph">The processor graph.</param>
        public virtual void PrepareProcessingGraph(IProcessingGraph graph)
        {
        }

        /// <summary>
        /// This method is called if the acquisition should be paused.
        /// </summary>
        public virtual void Pause()
        {
        }

        /// <summary>
        /// This method is called if the acquisition should be resumed.
        /// </summary>
        public virtual void Resume()
        {
        }

        /// <summary>
        /// 'Perform' hook for the PreLoop action.
        /// </summary>
        /// <param name="data">May contain an <see cref="HighLevelProtocolList"/> instance as data.</param>
        public AcquisitionEntityResult PreLoopAction(object data)
        {
            // Any data that isn't a HighLevelProtocolList, null included, reaches the typed
            // overload as null.
            return PreLoopAction(data as HighLevelProtocolList);
        }

        /// <summary>
        /// 'Perform' hook for the PreBeforeSetting action.
        /// </summary>
        /// <param name="data">May contain a tuple, with the already built timeseries content block and the timeseries content block belonging to the current run</param>
        public AcquisitionEntityResult PreBeforeSettingAction(object data)
        {
            // Only an exact Tuple<object, object> unpacks, since generic classes aren't covariant;
            // a Tuple<HighLevelProtocolList, HighLevelProtocolList> gives two nulls. Each item
            // that isn't a HighLevelProtocolList becomes null on its own, so (list, "x") gives
            // (list, null).
            Tuple<object, object> timeSeriesContents = data as Tuple<object, object>;
            return PreBeforeSettingAction(timeSeriesContents == null ? null : timeSeriesContents.Item1 as HighLevelProtocolList, timeSeriesContents == null ? null : timeSeriesContents.Item2 as HighLevelProtocolList);
        }

        /// <summary>
        /// 'Perform' hook for the PostBeforeSetting action.
        /// </summary>
        /// <param name="data">May contain a tuple, with the already built timeseries content block and the timeseries content block belonging to the current run</param>
        public AcquisitionEntityResult PostBeforeSettingAction(object data)
        {
            // Same unpacking as in PreBeforeSettingAction.
            Tuple<object, object> timeSeriesContents = data as Tuple<object, object>;
            return PostBeforeSettingAction(timeSeriesContents == null ? null : timeSeriesContents.Item1 as HighLevelProtocolList, timeSeriesContents == null ? null : timeSeriesContents.Item2 as HighLevelProtocolList);
        }


        /// <summary>
        /// 'Perform' hook for the PreAfterSetting action.
        /// </summary>
        /// <param name="data">May contain a tuple, with the already built timeseries content block and the timeseries content block belonging to the current run</param>
        public AcquisitionEntityResult PreAfterSettingAction(object data)
        {
            // Same unpacking as in PreBeforeSettingAction.
            Tuple<object, object> timeSeriesContents = data as Tuple<object, object>;
            return PreAfterSettingAction(timeSeriesContents == null ? null : timeSeriesContents.Item1 as HighLevelProtocolList, timeSeriesContents == null ? null : timeSeriesContents.Item2 as HighLevelProtocolList);
        }

        /// <summary>
        /// 'Perform' hook for the PostAfterSetting action.
        /// </summary>
        /// <param name="data">May contain a tuple, with the already built timeseries content block and the timeseries content block belonging to the current run</param>
        public AcquisitionEntityResult PostAfterSettingAction(object data)
        {
            // Same unpacking as in PreBeforeSettingAction.
            Tuple<object, object> timeSeriesContents = data as Tuple<object, object>;
            return PostAfterSettingAction(timeSeriesContents == null ? null : timeSeriesContents.Item1 as HighLevelProtocolList, timeSeriesContents == null ? null : timeSeriesContents.Item2 as HighLevelProtocolList);
        }

        /// <summary>
        /// 'Perform' hook for the PostLoop action.
        /// </summary>
        /// <param name="data">May contain an <see cref="HighLevelProtocolList"/> instance as data.</param>
        public AcquisitionEntityResult PostLoopAction(object data)
        {
            // Same conversion as in PreLoopAction.
            return PostLoopAction(data as HighLevelProtocolList);
        }

        /// <summary>
        /// 'Perform' hook for the PreLoop action.
        /// </summary>
        /// <param name="protocol">The loop protocol.</param>
        public virtual AcquisitionEntityResult PreLoopAction(HighLevelProtocolList protocol)
        {
            // A null result means the strategy did nothing; the recorder discards the return
            // values of its loop hooks.
            return null;
        }

        /// <summary>
        /// 'Perform' hook for the PreBeforeSetting action.
        /// </summary>
        /// <param name="protocol">The actual protocol of time series</param>
        /// <param name="timeSeriesContent">The previously built list which will be added before the setting of timeseries files.</param>
        public virtual AcquisitionEntityResult PreBeforeSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            // Default does nothing and returns null.
            return null;
        }

        /// <summary>
        /// 'Perform' hook for the PostBeforeSetting action.
        /// </summary>
        /// <param name="protocol">The actual protocol of time series</param>
        /// <param name="timeSeriesContent">The previously built list which will be added for the setting of timeseries files.</param>
        public virtual AcquisitionEntityResult PostBeforeSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            // Default does nothing and returns null; the bleaching strategy overrides this one.
            return null;
        }

        /// <summary>
        /// 'Perform' hook for the PreAfterSetting action.
        /// </summary>
        /// <param name="protocol">The actual protocol of time series</param>
        /// <param name="timeSeriesContent">The previously built list which will be added after the setting of timeseries files.</param>
        public virtual AcquisitionEntityResult PreAfterSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            // Default does nothing and returns null.
            return null;
        }

        /// <summary>
        /// 'Perform' hook for the PostAfterSetting action.
        /// </summary>
        /// <param name="protocol">The actual protocol of time series</param>
        /// <param name="timeSeriesContent">The previously built list which will be added after the setting of timeseries files.</param>
        public virtual AcquisitionEntityResult PostAfterSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            // Default does nothing and returns null.
            return null;
        }


        /// <summary>
        /// 'Perform' hook for the PostLoop action.
        /// </summary>
        /// <param name="protocol">The current protocol.</param>
        public virtual AcquisitionEntityResult PostLoopAction(HighLevelProtocolList protocol)
        {
            // Default does nothing and returns null.
            return null;
        }

        #endregion
    }
}
