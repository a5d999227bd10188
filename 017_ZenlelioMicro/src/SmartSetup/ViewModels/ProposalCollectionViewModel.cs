/*
 * Base for proposal collections that time their own generation. Initialize wraps the subclass's
 * InitializeCore between starting and stopping one shared Stopwatch, then announces the new Time.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public abstract class ProposalCollectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Never reset here, so each Initialize adds to the elapsed total: runs of 120 ms and 80 ms
        /// give Time of 200 ms.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        #region Constructors

        public ProposalCollectionViewModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposed publicly, so callers can reset it or time other work into the same total.
        /// </summary>
        public Stopwatch Stopwatch
        {
            get { return this.stopwatch; }
        }

        public TimeSpan Time
        {
            get { return this.stopwatch.Elapsed; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// If InitializeCore throws, Stop and the Time notification are skipped, and the watch
        /// keeps running.
        /// </summary>
        public void Initialize(SmartSetupEngine engine)
        {
            this.stopwatch.Start();
            InitializeCore(engine);
            this.stopwatch.Stop();

            OnPropertyChanged("Time");
        }

        protected virtual void InitializeCore(SmartSetupEngine engine)
        {
        }

        #endregion
    }
}
