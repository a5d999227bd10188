/*
 * Routes each acquired image sub-block to the processing graph of its experiment block, either at
 * once on the caller's thread or through a shared queue worker. Initialize builds a map from block
 * position to graph and subscribes to the action events of each graph and its filters.
 * Uninitialize and StopProcessingGraph stop graphs under the same lock that AddSubBlock uses to
 * check graph state. Each queued or direct request interrupts the experiment while its graph is
 * overloaded, fills in position, time and dimension metadata, feeds the graph and then reports the
 * experiment state. Action events from graphs and filters are relayed to the service manager as
 * requests or responses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// Call Initialize once before images arrive and Uninitialize once at the end; both do nothing
    /// unless the experiment is really being executed.
    /// </summary>
    public class ProcessingGraphHelper : ExperimentContextEntry
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ProcessingGraphHelper));

        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ProcessingGraphHelper));

        /// <summary>
        /// One worker serves every block, so asynchronous requests for all graphs run in arrival
        /// order on a single queue.
        /// </summary>
        private readonly QueueWorker imageAvailableQueueWorker;

        public event EventHandler<EventArgs<ExperimentStateData>> SubBlockAppended;

        /// <summary>
        /// Keyed by the 1-based position of the block in the experiment's block list, counting
        /// inactive and non-acquisition blocks too; values may be null.
        /// </summary>
        private readonly Dictionary<int, IProcessingGraph> processingGraphs = new Dictionary<int, IProcessingGraph>();
        /// <summary>
        /// Shared by AddSubBlock's state check and the PrepareStop/Stop pair, so an image is never
        /// judged against a graph that is halfway through stopping.
        /// </summary>
        private readonly object stopProcessingGraphLock = new object();

        public ProcessingGraphHelper(ExperimentContext context)
            : base(context)
        {
            // Created and initialized in the constructor, so the worker exists even when
            // Initialize returns early; Uninitialize shuts it down only for executed experiments.
            this.imageAvailableQueueWorker = new QueueWorker();
            this.imageAvailableQueueWorker.QueueName = "HW_ImageRequest";
            this.imageAvailableQueueWorker.IsBackground = true;
            this.imageAvailableQueueWorker.Priority = ThreadPriority.Normal;
            this.imageAvailableQueueWorker.Initialize();
        }

        /// <summary>
        /// Maps straight onto the worker's pause flag, so it only affects the asynchronous path;
        /// synchronous AddSubBlock calls run Perform on the caller's thread regardless.
        /// </summary>
        public bool IsForwardToProcessingGraphPaused
        {
            get
            {
                return imageAvailableQueueWorker.IsPaused;
            }

            set
            {
                imageAvailableQueueWorker.IsPaused = value;
            }
        }

        /// <summary>
        /// False by default; when true, an overloaded graph makes the request interrupt the
        /// experiment and wait before adding its image.
        /// </summary>
        public bool IsPauseAcquisitionOnProcessingGraphOverloadEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// False by default, so AddSubBlock runs the request itself and returns its result unless
        /// this is set.
        /// </summary>
        public bool IsAddingImageSubBlockToProcessingGraphAsynchronous
        {
            get;
            set;
        }

        public override void Initialize()
        {
            if (this.Context.Experiment == null || !this.Context.Experiment.IsReallyExecuted)
            {
                return;
            }

            // Incremented before the skip checks, so the key is the block's position in the whole
            // list: with an inactive first block and an active acquisition block second, the graph
            // is stored under key 2.
            int i = 0;
            foreach (ExperimentBlockBase experimentBlock in this.Context.Experiment.ExperimentBlocks)
            {
                i++;
                if (!experimentBlock.IsActivated)
                {
                    continue;
                }

                AcquisitionBlockData acquisitionBlock = experimentBlock as AcquisitionBlockData;
                if (acquisitionBlock == null)
                {
                    continue;
                }

                IProcessingGraph processingGraph = acquisitionBlock.ProcessingGraph;
                if (processingGraph == null)
                {
                    // The base factory returns null, so a block without its own graph is stored
                    // with a null value and its images only update the experiment state.
                    processingGraph = CreateDefaultProcessingGraph();
                }

                IProcessingGraph graph = processingGraph;
                if (graph != null)
                {
                    // Removing before adding keeps exactly one subscription even if the graph or
                    // filter was already hooked up.
                    graph.ActionTriggered -= this.ProcessingFilter_ActionTriggered;
                    graph.ActionTriggered += this.ProcessingFilter_ActionTriggered;

                    foreach (IProcessingFilter child in graph.Filters)
                    {
                        child.ActionTriggered -= this.ProcessingFilter_ActionTriggered;
                        child.ActionTriggered += this.ProcessingFilter_ActionTriggered;
                    }
                }

                // Dictionary.Add throws on an existing key, so a second Initialize without a fresh
                // instance fails on the first block it re-adds.
                this.processingGraphs.Add(i, graph);
            }
        }

        public override void Uninitialize()
        {
            if (this.Context.Experiment == null || !this.Context.Experiment.IsReallyExecuted)
            {
                return;
            }

            if (this.imageAvailableQueueWorker != null)
            {
                // The worker is shut down before any graph is stopped, so queued requests are not
                // handed to graphs after they stop.
                this.imageAvailableQueueWorker.Uninitialize(5000);
            }

            foreach (ProcessingGraph processingGraph in this.processingGraphs.Values)
            {
                if (processingGraph != null && processingGraph.State == ProcessingFilterState.Working)
                {
                    // Make sure than no image was added to a stopped queue worker queue.
                    lock (this.stopProcessingGraphLock)
                    {
                        processingGraph.PrepareStop();
                        // Passes true only when the experiment was stopped rather than ending
                        // normally, letting the graph tell the two cases apart.
                        processingGraph.Stop(this.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop);
                    }
                }
            }

            // Unsubscribes through the blocks' current graphs, so default graphs created by
            // CreateDefaultProcessingGraph are not reached by this loop.
            foreach (ExperimentBlockBase experimentBlock in this.Context.Experiment.ExperimentBlocks)
            {
                if (!experimentBlock.IsActivated)
                {
                    continue;
                }

                AcquisitionBlockData acquisitionBlock = experimentBlock as AcquisitionBlockData;
                if (acquisitionBlock == null || acquisitionBlock.ProcessingGraph == null)
                {
                    continue;
                }

                acquisitionBlock.ProcessingGraph.ActionTriggered -= this.ProcessingFilter_ActionTriggered;

                foreach (IProcessingFilter child in acquisitionBlock.ProcessingGraph.Filters)
                {
                    child.ActionTriggered -= this.ProcessingFilter_ActionTriggered;
                }
            }
        }

        /// <summary>
        /// Returns null both for an unknown block index and for a block stored without a graph.
        /// </summary>
        public IProcessingGraph GetProcessingGraph(int blockIndex)
        {
            IProcessingGraph processingGraph = null;
            this.processingGraphs.TryGetValue(blockIndex, out processingGraph);
            return processingGraph;
        }

        public void StopProcessingGraph(int blockIndex)
        {
            if (this.imageAvailableQueueWorker != null)
            {
                // Draining the queue first lets images already queued for this block reach its
                // graph before PrepareStop and Stop run.
                this.imageAvailableQueueWorker.WaitUntilQueueIsEmpty();
            }

            if (this.processingGraphs.ContainsKey(blockIndex))
            {
                IProcessingGraph processingGraph = this.processingGraphs[blockIndex];
                if (processingGraph != null && processingGraph.State == ProcessingFilterState.Working)
                {
                    lock (this.stopProcessingGraphLock)
                    {
                        processingGraph.PrepareStop();
                        processingGraph.Stop(this.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the storage to every stored graph, skipping blocks that have none.
        /// </summary>
        public void UpdateProcessingGraph(IXStorage storage)
        {
            foreach (ProcessingGraph processingGraph in this.processingGraphs.Values)
            {
                if (processingGraph != null)
                {
                    processingGraph.RequestUpdate(storage);
                }
            }
        }

        /// <summary>
        /// Returns false only for a null sub-block or state; a stopped graph, or any queued
        /// request, returns true, and only the synchronous path can return false from PerformCore.
        /// </summary>
        public bool AddSubBlock(ImageSubBlock subBlock, ExperimentStateData experimentState, double? x, double? y, double? z, System.DateTime? t, SubsetBounds fullAcquisitionBounds, object userData)
        {
            if (subBlock == null)
            {
                return false;
            }

            if (experimentState == null)
            {
                return false;
            }

            // Raised before the graph checks, so listeners see every non-null sub-block even when
            // its graph is stopped and the image is dropped.
            this.OnSubBlockAppended(experimentState);

            ImageAvailableRequest request = new ImageAvailableRequest(this, subBlock, experimentState, fullAcquisitionBounds, userData);

            // With the default GetCoordinates every value comes back set, so null inputs become
            // 0.0 or the current time and still overwrite the image metadata later.
            Tuple<double, double, double, System.DateTime> coordinates = GetCoordinates(subBlock, x, y, z, t);
            request.X = coordinates.Item1;
            request.Y = coordinates.Item2;
            request.Z = coordinates.Item3;
            request.T = coordinates.Item4;

            // BlockIndexCurrent must use the same 1-based block numbering as Initialize, or the
            // request carries no graph and the image skips processing.
            if (this.processingGraphs.ContainsKey(experimentState.BlockIndexCurrent))
            {
                request.ProcessingGraph = this.processingGraphs[experimentState.BlockIndexCurrent];
            }

            if (request.ProcessingGraph != null)
            {
                // Make sure than no image was added to a stopped queue worker queue.
                lock (this.stopProcessingGraphLock)
                {
                    if (request.ProcessingGraph.State == ProcessingFilterState.Stopping || request.ProcessingGraph.State == ProcessingFilterState.Stopped)
                    {
                        Log.Debug("AddSubBlock(): Processing graph stopped ... ignoring further images.");
                        // The image is dropped but reported as handled, and no experiment state
                        // update follows for it.
                        return true;
                    }
                }
            }

            if (this.IsAddingImageSubBlockToProcessingGraphAsynchronous)
            {
                // The request is queued and true is returned at once; the result of a later
                // Perform is not reported back to the caller.
                this.imageAvailableQueueWorker.Add(request);
                return true;
            }

            return request.Perform();
        }

        /// <summary>
        /// Carries one image, its state and coordinates from AddSubBlock to PerformCore, which may
        /// run later on the queue worker's thread.
        /// </summary>
        private class ImageAvailableRequest : RequestBase
        {
            private readonly ProcessingGraphHelper parent;
            private readonly ImageSubBlock image;
            private readonly ExperimentStateData state;
            private readonly SubsetBounds fullAcquisitionBounds;
            private readonly Object userDdata;
            private double? x;
            private double? y;
            private double? z;
            private DateTime? t;
            private IProcessingGraph processingGraph;

            public ImageAvailableRequest(ProcessingGraphHelper parent, ImageSubBlock image, ExperimentStateData state, SubsetBounds fullAcquisitionBounds, object userData)
            {
                this.parent = parent;
                this.image = image;
                this.state = state;
                this.fullAcquisitionBounds = fullAcquisitionBounds;
                this.userDdata = userData;
            }

            /// <summary>
            /// The getters are private, so only the request reads these values; AddSubBlock only
            /// writes them.
            /// </summary>
            public double? X
            {
                private get { return this.x; }
                set { this.x = value; }
            }

            public double? Y
            {
                private get { return this.y; }
                set { this.y = value; }
            }

            public double? Z
            {
                private get { return this.z; }
                set { this.z = value; }
            }

            public DateTime? T
            {
                private get { return this.t; }
                set { this.t = value; }
            }

            public IProcessingGraph ProcessingGraph
            {
                get { return this.processingGraph; }
                set { this.processingGraph = value; }
            }

            /// <summary>
            /// Returns false, with no state update, when the experiment is already stopped;
            /// otherwise returns true after the image has been handled.
            /// </summary>
            public override bool PerformCore()
            {
                // Dont process any more images when experiment was aborted!
                lock (this.parent.Context.UpdatedExperimentRequestLock)
                {
                    if (this.parent.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop)
                    {
                        return false;
                    }
                }

                // The overload branch runs only when the option is on and this block has a graph
                // that reports overload.
                if (this.parent.IsPauseAcquisitionOnProcessingGraphOverloadEnabled && this.ProcessingGraph != null && this.ProcessingGraph.IsOverLoaded)
                {
                    if (this.parent.Context.ExperimentRequest.Command.CommandMode != ExperimentCommand.CommandModeType.Stop)
                    {
                        // Asks the service manager to interrupt the same controller and
                        // experiment, so no new images are acquired while the graph catches up.
                        ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ExecuteExperiment", new ExperimentCommand(this.parent.Context.ExperimentRequest.Command.ControllerId, this.parent.Context.ExperimentRequest.Command.ExperimentId, ExperimentCommand.InterruptionModeType.Interrupt)));
                    }

                    // Checks the command mode and then sleeps 1000 ms until the graph is no longer
                    // overloaded, or until the mode reads Stop, or Resume when the paused
                    // experiment was resumed meanwhile.
                    do
                    {
                        lock (this.parent.Context.UpdatedExperimentRequestLock)
                        {
                            if (this.parent.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop)
                            {
                                Log.DebugFormat("[{0}] Experiment was stopped during overload condition - skip image", this.Queue.QueueName);
                                return false;
                            }

                            if (this.parent.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Resume)
                            {
                                break;
                            }
                        }

                        Thread.Sleep(1000);
                    }
                    while (this.ProcessingGraph.IsOverLoaded);

                    Log.DebugFormat("[{0}] Overload condition vanished - resuming.", this.Queue.QueueName);

                    // Resumes the experiment only if it was not stopped during the wait.
                    if (this.parent.Context.ExperimentRequest.Command.CommandMode != ExperimentCommand.CommandModeType.Stop)
                    {
                        ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ExecuteExperiment", new ExperimentCommand(this.parent.Context.ExperimentRequest.Command.ControllerId, this.parent.Context.ExperimentRequest.Command.ExperimentId, ExperimentCommand.InterruptionModeType.Resume)));
                    }
                }

                if (this.ProcessingGraph != null)
                {
                    // The graph is started on its first image, while it is still in the Ready
                    // state.
                    if (this.ProcessingGraph.State == ProcessingFilterState.Ready)
                    {
                        this.ProcessingGraph.Start();
                    }

                    // NOTE: Later parts of the acquisition will assume that the single images claim to be part of the acquisition as 
                    // a whole. It would e.g. make no sense if an image claims to have a Time dimension when no Panel or Series has this 
                    // dimension.
                    ModifySubBlockMetadata(this.image);

                    // Runs after the coordinate metadata is written and before the item is built,
                    // so overrides can change the image's bounds and metadata before the graph
                    // sees it.
                    this.parent.BeforeAddingImageSubBlockToProcessingGraph(this.image, this.state, this.userDdata);
                    ProcessingItem item = new ProcessingItem();
                    item.DataBlock = this.image;
                    // Each item is tagged with no tile location and the whole-acquisition bounds
                    // passed to AddSubBlock.
                    item.ItemTags.TileLocation = RowCol.Empty;
                    item.ItemTags.FullAcquisitionBounds = this.fullAcquisitionBounds;
                    this.ProcessingGraph.AddProcessingItem(item);
                }

                // Runs whether or not the block has a graph, so the experiment state advances for
                // every image that gets this far.
                this.parent.Context.Controller.UpdateExperimentState(this.parent.Context, this.state);

                this.parent.AfterAddingImageSubBlockToProcessingGraph(this.image, this.state, this.userDdata);

                return true;
            }

            /// <summary>
            /// Only set values are copied; AddSubBlock fills all four, so with the default
            /// GetCoordinates a missing position becomes 0.0 in the metadata.
            /// </summary>
            private void ModifySubBlockMetadata(ImageSubBlock subBlock)
            {
                if (this.X.HasValue)
                {
                    subBlock.Metadata.StageXPosition = this.X.Value;
                }

                if (this.Y.HasValue)
                {
                    subBlock.Metadata.StageYPosition = this.Y.Value;
                }

                if (this.Z.HasValue)
                {
                    subBlock.Metadata.FocusPosition = this.Z.Value;
                }

                if (this.T.HasValue)
                {
                    subBlock.Metadata.AcquisitionTime = this.T.Value;
                }
            }
        }

        /// <summary>
        /// Missing x, y or z become 0.0 and a missing time becomes DateTime.Now when AddSubBlock
        /// runs, not when a queued request is performed.
        /// </summary>
        protected virtual Tuple<double, double, double, System.DateTime> GetCoordinates(ImageSubBlock image, double? x, double? y, double? z, System.DateTime? t)
        {
            double xDbl = 0.0;
            double yDbl = 0.0;
            double zDbl = 0.0;
            System.DateTime time = System.DateTime.Now;
            if (x != null)
            {
                xDbl = x.Value;
            }

            if (y != null)
            {
                yDbl = y.Value;
            }

            if (z != null)
            {
                zDbl = z.Value;
            }

            if (t != null)
            {
                time = t.Value;
            }

            return new Tuple<double, double, double, System.DateTime>(xDbl, yDbl, zDbl, time);
        }

        /// <summary>
        /// Counters in the state are 1-based and 0 means unset; each set counter becomes a 0-based
        /// start index, so TimeSeriesCurrent 3 gives StartT 2, while 0 leaves that bound unchanged.
        /// AddSubBlock already rejects null arguments, so the throw only matters for other callers
        /// such as overrides.
        /// </summary>
        protected virtual void BeforeAddingImageSubBlockToProcessingGraph(ImageSubBlock image, ExperimentStateData state, object userData)
        {
            if (state == null || image == null)
            {
                throw new NullReferenceException();
            }

            if (state.TimeSeriesCurrent > 0)
            {
                image.Bounds.StartT = state.TimeSeriesCurrent - 1;
            }

            if (state.ChannelsCurrent > 0)
            {
                image.Bounds.StartC = state.ChannelsCurrent - 1;
            }

            if (state.PhaseCurrent > 0)
            {
                image.Bounds.StartH = state.PhaseCurrent - 1;
            }

            if (state.ZStackCurrent > 0)
            {
                image.Bounds.StartZ = state.ZStackCurrent - 1;
            }

            if (state.TilesCurrent > 0)
            {
                image.Bounds.StartM = state.TilesCurrent - 1;
            }

            if (state.ScenesCurrent > 0)
            {
                image.Bounds.StartS = state.ScenesCurrent - 1;
            }

            if (state.AcquisitionBlockCurrent > 0)
            {
                image.Bounds.StartB = state.AcquisitionBlockCurrent - 1;
            }
        }

        /// <summary>
        /// Hook called after the state update at the end of PerformCore; the base does nothing.
        /// </summary>
        protected virtual void AfterAddingImageSubBlockToProcessingGraph(ImageSubBlock image, ExperimentStateData state, object userData)
        {
        }

        /// <summary>
        /// Service requests go to TakeServiceRequest and service responses go to TakeResponseAsync
        /// under their own id and payload; any other event arguments, and null payloads, are
        /// ignored.
        /// </summary>
        private void ProcessingFilter_ActionTriggered(object sender, EventArgs e)
        {
            ProcessingFilterActionServiceRequestEventArgs r = e as ProcessingFilterActionServiceRequestEventArgs;
            if (r != null)
            {
                ServiceRequest request = r.Request;
                if (request != null)
                {
                    ServiceManager.Instance.TakeServiceRequest(request);
                }
            }
            else
            {
                ProcessingFilterActionServiceResponseEventArgs s = e as ProcessingFilterActionServiceResponseEventArgs;
                if (s != null)
                {
                    ServiceResponse response = s.Response;
                    if (response != null)
                    {
                        ServiceManager.Instance.TakeResponseAsync(new ResponseTask(null, response.Id, response.Payload));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null here; overrides can supply a graph for blocks that lack their own.
        /// </summary>
        protected virtual ProcessingGraph CreateDefaultProcessingGraph()
        {
            return null;
        }

        private void OnSubBlockAppended(ExperimentStateData data)
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the call.
            var handler = this.SubBlockAppended;
            if (handler != null)
            {
                handler(this, new EventArgs<ExperimentStateData>(data));
            }
        }
    }
}
