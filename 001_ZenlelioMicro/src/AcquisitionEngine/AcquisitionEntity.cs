/*
 * Base for the steps of an experiment run. Each step shares one ExperimentContext, which carries
 * the request, the experiment data, the current block, the reported state and a wait handle, and
 * each is linked to a parent so that Root finds the top step. Public lifecycle members forward to
 * overridable Core hooks, and subclasses implement Perform. While running, a step calls
 * IsStateChanged, which applies a posted experiment update and blocks during a pause, or
 * IsStateChangedAsync, which only reacts to the current command and returns at once. Both report
 * changes through SendExperimentState and pass pause, resume and update on to the root when it is
 * a LoopEntity.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// Base class for acquisition entities.
    /// </summary>
    public abstract class AcquisitionEntity : IDisposable
    {
        /// <summary>
        /// Cache filled on the first read of Root and never cleared, so setting Parent after Root
        /// has been read does not change the cached value.
        /// </summary>
        private AcquisitionEntity root;

        /// <summary>
        /// Nothing in this class assigns the context, so it must be set before Request, Experiment,
        /// ExperimentBlock or any state check is used, because they all read through it.
        /// </summary>
        private ExperimentContext context;

        private AcquisitionEntity parent;

        private string error;

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(AcquisitionEntity));

        private string logInfo;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionEntity"/> class.
        /// </summary>
        protected AcquisitionEntity()
        {
            // The name comes from GetType, so the prefix names the runtime subclass, e.g.
            // "[LoopEntity]" for a LoopEntity, and it tags every debug message below.
            this.LogInfo = "[" + this.GetType().Name + "]";
            this.Parent = null;
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public ExperimentContext Context
        {
            get
            {
                return this.context;
            }

            set
            {
                this.context = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        public AcquisitionEntity Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                this.parent = value;
            }
        }

        /// <summary>
        /// Gets the root.
        /// </summary>
        public AcquisitionEntity Root
        {
            get
            {
                // Walks up Parent to a step without one and caches the answer at each level: for C
                // under B under A, C.Root asks B.Root, which asks A.Root, which returns A.
                return this.root ?? (this.root = this.Parent != null ? this.Parent.Root : this);
            }
        }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public virtual string Error
        {
            get
            {
                return this.error;
            }

            set
            {
                this.error = value;
            }
        }

        protected string LogInfo
        {
            get { return this.logInfo; }
            private set { this.logInfo = value; }
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        protected ExperimentRequest Request
        {
            // Read through Context each time, so once CheckUpdateExperiment swaps in a new request
            // this already returns it; a reference kept from earlier would still be the old
            // request.
            get { return this.Context.ExperimentRequest; }
        }

        /// <summary>
        /// Gets the experiment.
        /// </summary>
        protected HardwareExperimentData Experiment
        {
            get { return this.Context.Experiment; }
        }

        /// <summary>
        /// Gets the experiment block.
        /// </summary>
        protected ExperimentBlockBase ExperimentBlock
        {
            // Can be null after an update whose new experiment has no block at the current block's
            // index.
            get { return this.Context.ExperimentBlock; }
        }

        protected bool Disposed
        {
            get { return this.disposed; }
            set { this.disposed = value;
            }
        }

        /// <summary>
        /// Initializes the acquisition entity.
        /// </summary>
        /// <returns>The success state.</returns>
        public virtual bool Initialize()
        {
            // Each public lifecycle member forwards to a protected Core hook whose default does
            // nothing or returns true, so a step that overrides no hook initializes and
            // uninitializes successfully.
            return this.InitializeCore();
        }

        /// <summary>
        /// Uninitializes the acquisition entity.
        /// </summary>
        /// <returns>The success state.</returns>
        public virtual bool Uninitialize()
        {
            return this.UninitializeCore();
        }

        /// <summary>
        /// Prepares the processing graph.
        /// </summary>
        /// <param name="graph">The graph.</param>
        public virtual void PrepareProcessingGraph(IProcessingGraph graph)
        {
            this.PrepareProcessingGraphCore(graph);
        }

        /// <summary>
        /// Updates the experiment.
        /// </summary>
        /// <param name="oldBlock">The old block.</param>
        /// <param name="newBlock">The new block.</param> 
        public virtual void Update(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            // CheckUpdateExperiment calls this on the root LoopEntity with the block before and
            // after an update; newBlock is null when no block matched.
            this.UpdateCore(oldBlock, newBlock);
        }

        /// <summary>
        /// Pause the acquisition entity.
        /// </summary>
        public virtual void Pause()
        {
            // IsStateChanged calls this on the root LoopEntity after reporting Pausing and before
            // it blocks; Resume is called the same way when a resume command is read.
            this.PauseCore();
        }

        /// <summary>
        /// Resume the acquisition entity.
        /// </summary>
        public virtual void Resume()
        {
            this.ResumeCore();
        }

        /// <summary>
        /// This method executes the given <see cref="AcquisitionEntity"/>
        /// </summary>
        /// <returns>
        /// Returns an <see cref="AcquisitionEntityResult"/> as result of the execution
        /// </returns>
        public abstract AcquisitionEntityResult Perform();

        /// <summary>
        /// Disposes all resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all resources.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                }

                this.Disposed = true;
            }
        }

        /// <summary>
        /// Sends the experiment state.
        /// </summary>
        /// <param name="sendAlways">if set to <c>true</c> [send always].</param>
        protected void SendExperimentState(bool sendAlways)
        {
            // Both times are milliseconds since a stored start and are measured against
            // DateTime.UtcNow, so those starts have to be UTC; a block started 1500.7 ms ago gives
            // ElapsedTime 1500, because the double is truncated to int before being widened to
            // long.
            this.Context.ExperimentState.ElapsedTime = (int)DateTime.UtcNow.Subtract(this.Context.AcquistionBlockStart).TotalMilliseconds;
            this.Context.ExperimentState.TotalElapsedTime = (int)DateTime.UtcNow.Subtract(this.Context.ExperimentStart).TotalMilliseconds;
            // The times are refreshed on every call, but while Paused an unforced call sends only
            // when the current block's RunMode has the EventOnPause flag; a forced call, or a call
            // in any other state, always sends a clone of the state to the controller.
            if (this.Context.ExperimentState.ExperimentState == ExperimentStateData.State.Paused && !sendAlways)
            {
                var block = this.Context.ExperimentBlock;
                if (block != null && block.RunMode.HasFlag(AcquisitionBlockRunMode.EventOnPause))
                {
                    this.Context.Controller.TakeExperimentStateAsync(this.Context, this.Context.ExperimentState.Clone() as ExperimentStateData);
                }
            }
            else
            {
                this.Context.Controller.TakeExperimentStateAsync(this.Context, this.Context.ExperimentState.Clone() as ExperimentStateData);
            }
        }

        /// <summary>
        /// Gives the same result as IsStateChanged with the pause and update flags thrown away:
        /// true for abort, stop or jump. It can still block through a pause and apply an experiment
        /// update.
        /// </summary>
        protected bool IsStopped(ExperimentStateData experimentState)
        {
            // ReSharper disable once UnusedVariable
            bool wasPaused;
            bool wasUpdated;
            return this.IsStateChanged(experimentState, out wasPaused, out wasUpdated);
        }

        /// <summary>
        /// Gets a value indicating to allow loop pausing.
        /// </summary>
        protected virtual bool AllowLoopPausing()
        {
            // An override returning false makes both state checks return false while a Pause
            // command is pending, leaving the command in place; in IsStateChanged it also skips
            // any pending experiment update.
            return true;
        }

        /// <summary>
        /// Determines whether [is state changed] [the specified experiment state].
        /// </summary>
        /// <param name="experimentState">State of the experiment.</param>
        /// <param name="wasPaused">if set to <c>true</c> [was paused].</param>
        /// <param name="wasUpdated">if set to <c>true</c> [was updated].</param>
        /// <returns>
        ///   <c>true</c> if [is state changed] [the specified experiment state]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.NullReferenceException"></exception>
        protected bool IsStateChanged(ExperimentStateData experimentState, out bool wasPaused, out bool wasUpdated)
        {
            // The outs are cleared first so every early return reports false for them.
            wasPaused = false;
            wasUpdated = false;
            if (experimentState == null)
            {
                // Thrown before anything is read, as a NullReferenceException rather than an
                // argument exception.
                throw new NullReferenceException();
            }
            // Once Aborting is set, here or by an earlier Stop, every later check returns true
            // without reading the command.
            if (experimentState.ExperimentState == ExperimentStateData.State.Aborting)
            {
                return true;
            }
            if (this.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Pause && !AllowLoopPausing())
            {
                Log.DebugFormat("{0} IsStateChanged(): Loop pausing is not allowed in this loop.", this.LogInfo);
                return false;
            }

            // The update is applied before the command is read, and its command mode is carried
            // over onto the new request, so a pending command survives the swap.
            this.CheckUpdateExperiment(out wasUpdated);
            // Only Pause goes round for a second pass; after its wait, the next pass handles the
            // command that ended it. Pause then Resume returns false with wasPaused true, and
            // Pause then Stop returns true. With Unknown from the start, nothing is done.
            while (this.Request.Command.CommandMode != ExperimentCommand.CommandModeType.NoCommand)
            {
                switch (this.Request.Command.CommandMode)
                {
                    case ExperimentCommand.CommandModeType.Stop:
                        Log.DebugFormat("{0} IsStateChanged(): Stop experiment", this.LogInfo);
                        experimentState.ExperimentState = ExperimentStateData.State.Aborting;
                        this.SendExperimentState(true);
                        return true;
                    case ExperimentCommand.CommandModeType.JumpToBlock:
                        Log.DebugFormat("{0} IsStateChanged(): Jump experiment block", this.LogInfo);
                        // Leaves both the state and the JumpBlock command as they are.
                        return true;
                    case ExperimentCommand.CommandModeType.Pause:
                        // Pausing is reported before the root is paused and before the thread
                        // blocks.
                        experimentState.ExperimentState = ExperimentStateData.State.Paused;
                        this.SendExperimentState(true);
                        // pausing loop hierarchically
                        var loopEntityPause = this.Root as LoopEntity;
                        // Pausing starts at the root, so a nested step's pause reaches the top
                        // step rather than only itself; when the root is not a LoopEntity, no
                        // Pause call is made.
                        if (loopEntityPause != null)
                        {
                            loopEntityPause.Pause();
                        }
                        Log.DebugFormat("{0} IsStateChanged(): Pause experiment", this.LogInfo);
                        do
                        {
                            // The thread blocks until ExperimentChanged is signalled, and Reset
                            // re-arms it for the next wait; the loop keeps waiting while the
                            // command is still Pause, so a signal that leaves the command at Pause
                            // does not end the pause.
                            this.Context.ExperimentChanged.WaitOne();
                            this.Context.ExperimentChanged.Reset();
                        }
                        while (this.Request.Command.CommandMode == ExperimentCommand.CommandModeType.Pause);

                        // Any update posted during the pause is applied before the new command is
                        // handled, and that command is kept across the swap.
                        bool updatedAfterPause;
                        this.CheckUpdateExperiment(out updatedAfterPause);
                        wasUpdated = wasUpdated || updatedAfterPause;

                        experimentState.ExperimentState = ExperimentStateData.State.Paused;
                        this.SendExperimentState(true);
                        break;
                    case ExperimentCommand.CommandModeType.Resume:
                        Log.DebugFormat("{0} IsStateChanged(): Resume experiment", this.LogInfo);
                        var loopEntityResume = this.Root as LoopEntity;
                        // Resume also goes to the root, mirroring the pause above.
                        if (loopEntityResume != null)
                        {
                            loopEntityResume.Resume();
                        }
                        // Resuming is sent first; Paused is sent after the command is reset to
                        // Unknown, so the state left on the shared object after a resume is
                        // Paused.
                        experimentState.ExperimentState = ExperimentStateData.State.Resumed;
                        this.SendExperimentState(true);
                        experimentState.ExperimentState = ExperimentStateData.State.Paused;
                        // Reset the command mode
                        this.Request.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                        this.SendExperimentState(true);
                        // wasPaused tells the caller a pause has just ended; with the command now
                        // Unknown, the next check does not resume again.
                        wasPaused = true;
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is state changed asynchronous] [the specified experiment state].
        /// </summary>
        /// <param name="experimentState">State of the experiment.</param>
        /// <param name="isPaused">if set to <c>true</c> [is paused].</param>
        /// <returns>
        ///   <c>true</c> if [is state changed asynchronous] [the specified experiment state]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsStateChangedAsync(ExperimentStateData experimentState, out bool isPaused)
        {

            // Non-blocking form: one pass over the command, with no experiment update and no root
            // Pause or Resume calls. A Pause command is not cleared, so each call while it stays
            // pending sends Pausing again and sets isPaused, and the caller has to keep polling
            // until Resume or Stop arrives.
            isPaused = false;
            if (experimentState == null)
            {
                throw new NullReferenceException();
            }
            if (experimentState.ExperimentState == ExperimentStateData.State.Aborting)
            {
                return true;
            }
            if (this.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Pause && !AllowLoopPausing())
            {
                Log.DebugFormat("{0} IsStateChangedAsync(): Loop pausing is not allowed in this loop.", this.LogInfo);
                return false;
            }
            switch (this.Request.Command.CommandMode)
            {
                case ExperimentCommand.CommandModeType.Stop:
                    Log.DebugFormat("{0} IsStateChangedAsync(): Stopped experiment", this.LogInfo);
                    experimentState.ExperimentState = ExperimentStateData.State.Aborting;
                    this.SendExperimentState(true);
                    return true;
                case ExperimentCommand.CommandModeType.JumpToBlock:
                    Log.DebugFormat("{0} IsStateChangedAsync(): Jump experiment block", this.LogInfo);
                    return true;
                case ExperimentCommand.CommandModeType.Pause:
                    Log.DebugFormat("{0} IsStateChangedAsync(): Paused experiment", this.LogInfo);
                    experimentState.ExperimentState = ExperimentStateData.State.Paused;
                    this.SendExperimentState(true);
                    isPaused = true;
                    return false;
                case ExperimentCommand.CommandModeType.Resume:
                    Log.DebugFormat("{0} IsStateChangedAsync(): Resumed experiment", this.LogInfo);
                    experimentState.ExperimentState = ExperimentStateData.State.Resumed;
                    this.SendExperimentState(true);
                    // Unlike IsStateChanged, this sends both Resuming and Paused before the
                    // command is reset.
                    experimentState.ExperimentState = ExperimentStateData.State.Paused;
                    this.SendExperimentState(true);
                    // Reset the command mode
                    this.Request.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Initializes the acquisition entity.
        /// </summary>
        /// <returns>The success state.</returns>
        protected virtual bool InitializeCore()
        {
            return true;
        }

        /// <summary>
        /// Uninitializes the acquisition entity.
        /// </summary>
        /// <returns>The success state.</returns>
        protected virtual bool UninitializeCore()
        {
            return true;
        }

        /// <summary>
        /// Prepares the processing graph.
        /// </summary>
        /// <param name="graph">The graph.</param>
        protected virtual void PrepareProcessingGraphCore(IProcessingGraph graph)
        {
        }

        /// <summary>
        /// Updates the experiment.
        /// </summary>
        /// <param name="oldBlock">The old block.</param>
        /// <param name="newBlock">The new block.</param> 
        protected virtual void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
        }

        /// <summary>
        /// This method will be called when the experiment is in a pausing state
        /// The default implementation does nothing
        /// </summary>
        protected virtual void PauseCore()
        {
        }

        /// <summary>
        /// This method will be called when the experiment is resumed
        /// The default implementation does nothing
        /// </summary>
        protected virtual void ResumeCore()
        {
        }

        /// <summary>
        /// Swaps in a pending updated request, if there is one. It keeps the current command mode,
        /// rebuilds Experiment from the new request and moves ExperimentBlock to the block at the
        /// same index. It then posts an "ExperimentUpdated" response, clears the pending request
        /// and tells the root LoopEntity about the old and new block.
        /// </summary>
        private void CheckUpdateExperiment(out bool wasUpdated)
        {
            wasUpdated = false;
            // The whole check, swap and clear runs under UpdatedExperimentRequestLock, so code
            // posting an update under the same lock cannot interleave; the root's Update also runs
            // while the lock is held.
            lock (this.Context.UpdatedExperimentRequestLock)
            {
                if (this.Context.UpdatedExperimentRequest != null)
                {
                    Log.DebugFormat("{0} CheckUpdateExperiment(): Update experiment available", this.LogInfo);
                    // Saved from the old request and written onto the new one, so a Stop or Pause
                    // pending when the update arrives is not lost.
                    ExperimentCommand.CommandModeType commandMode = this.Context.ExperimentRequest.Command.CommandMode;
                    var block = this.Context.ExperimentBlock;
                    // The block is found by reference in the old list, with the last match
                    // winning, and stays -1 when it is absent or null. At index 2 with 5 new
                    // blocks, the current block becomes new index 2; with only 2 new blocks it
                    // becomes null.
                    int blockIndex = -1;
                    for (int i = 0; i < this.Context.Experiment.ExperimentBlocks.Count; i++)
                    {
                        if (this.Context.Experiment.ExperimentBlocks[i] == block)
                        {
                            blockIndex = i;
                        }
                    }
                    this.Context.ExperimentRequest = this.Context.UpdatedExperimentRequest;
                    this.Context.ExperimentRequest.Command.CommandMode = commandMode;
                    this.Context.Experiment = this.Context.ExperimentRequest.GetData<ExperimentCommand>().GetExperiment<HardwareExperimentData>();

                    if (blockIndex >= 0 && blockIndex < this.Context.Experiment.ExperimentBlocks.Count)
                    {
                        this.Context.ExperimentBlock = this.Context.Experiment.ExperimentBlocks[blockIndex];
                    }
                    else
                    {
                        this.Context.ExperimentBlock = null;
                    }

                    // this.Request already returns the new request here, so the response is tied
                    // to it.
                    ServiceManager.Instance.TakeResponseAsync(new ResponseTask(this.Request, "ExperimentUpdated", null));
                    // Cleared so the same update is not applied twice.
                    this.Context.UpdatedExperimentRequest = null;
                    wasUpdated = true;

                    if (this.Root is LoopEntity)
                    {
                        (this.Root as LoopEntity).Update(block, this.Context.ExperimentBlock);
                    }
                }
            }
        }
    }
}
