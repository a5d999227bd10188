/*
 * Holds the shared state of one running experiment: the request, its hardware data, the current
 * block, timing marks, and helpers for the processing graph and storage that are created against
 * this context. A pending updated request has its own lock object, and two manual-reset events
 * signal a change or a stop. The stop event is set by the handler for the controller's
 * active-experiment-changed event. Initialize and Uninitialize run the base context first and then
 * both helpers.
 */
using System;
using Zenlelio.Micro.Acquisition;
using System.Threading;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.AcquisitionEngine
{
    public sealed class ExperimentContext : Context
    {
        public ExperimentContext()
            : base()
        {
            this.ExperimentState = new ExperimentStateData();
            this.ProcessingGraphHelper = new ProcessingGraphHelper(this);
            this.StorageHelper = new StorageHelper(this);
            this.AcquistionBlockStart = DateTime.UtcNow;
            this.UpdatedExperimentRequestLock = new Object();
            // Both events start unsignalled; because they are manual-reset, once set they stay set
            // for every waiter until they are reset.
            this.ExperimentChanged = new ManualResetEvent(false);
            this.ExperimentStopped = new ManualResetEvent(false);
        }

        private ProcessingGraphHelper processingGraphHelper;

        public ExperimentController Controller { get; internal set; }

        public ExperimentRequest ExperimentRequest { get; internal set; }

        public HardwareExperimentData Experiment { get; internal set; }

        public ExperimentBlockBase ExperimentBlock { get; internal set; }

        public ExperimentRequest UpdatedExperimentRequest { get; set; }

        public Object UpdatedExperimentRequestLock { get; private set; }

        public ManualResetEvent ExperimentChanged { get; private set; }

        public ManualResetEvent ExperimentStopped { get; private set; }

        public int JumpBlockIndex { get; set; }

        public ExperimentStateData ExperimentState { get; set; }

        public DateTime ExperimentStart { get; set; }

        public ProcessingGraphHelper ProcessingGraphHelper
        {
            get
            {
                return processingGraphHelper;
            }
            set
            {
                // Uninitializes the outgoing helper only when a different instance replaces it.
                // Assigning the same helper again, or setting the first one, calls nothing, while
                // assigning null still releases the old helper.
                if (processingGraphHelper != null && processingGraphHelper != value)
                {
                    // Dispose the old helper!
                    processingGraphHelper.Uninitialize();
                }

                processingGraphHelper = value;
            }
        }

        public StorageHelper StorageHelper { get; set; }

        public DateTime AcquistionBlockStart { get; set; }

        public DateTime AcquistionBlockPause { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            this.ProcessingGraphHelper.Initialize();
            this.StorageHelper.Initialize();
        }

        public override void Uninitialize()
        {
            base.Uninitialize();
            this.ProcessingGraphHelper.Uninitialize();
            this.StorageHelper.Uninitialize();
        }

        public void ExperimentController_ActiveExperimentChanged(object sender, Zenlelio.Micro.Hardware.ExperimentChangedEventArgs e)
        {
            // Only a StopExperiment command sets the stop event; a null request or any other
            // command leaves both events untouched.
            if (e.ExperimentRequest != null && (e.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop))
            {
                ExperimentStopped.Set();
            }
        }
    }
}
