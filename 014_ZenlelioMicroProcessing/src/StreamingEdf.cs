/*
 * Builds one single-plane image from a Z-stack by grouping the input sub-blocks into stacks that
 * share the same start in every dimension except Z. Each stack then passes through a three-stage
 * pipeline. Loader brings its data in, Processor runs the shared ExtendedDepthOfFocus instance on
 * a temporary document shifted to the origin and moves the results into Output, and Unloader
 * releases data from both the input and the result sub-blocks. Loader and Unloader lock the same
 * object, so loading and releasing never overlap. PreExecuteOverride must run before ExecuteCore,
 * because it validates the properties, sizes Output and creates the context and progress helper
 * that Processor uses; PostExecuteOverride drops them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Declared for monochrome Z-stacks only; CheckData enforces the Z requirement again at run
    /// time.
    /// </summary>
    [ImageProcessing(1, 1, AffectedImageParts.ImageStructure, SupportedImageTypes = SupportedImageTypes.IImage, RequiredImageDimensions = Dimensions.Z, CanProcessMultiBlockImages = false)]
    [Function("StreamingEdf", "Runs the extended depth of focus algorithm.")]
    public class StreamingEdf : FunctionBase, IExposeFunctionProperties
    {
        /// <summary>
        /// Exists only between SetupExecutionContext and PostExecuteOverride; GetProgressInfo falls
        /// back to the base info while it is null.
        /// </summary>
        private ProgressHelper helper;
        /// <summary>
        /// Captured on the thread that calls PreExecuteOverride; AddToOutput posts to it when the
        /// function runs asynchronously.
        /// </summary>
        private SynchronizationContext synchronizationCtx;

        private ImageDocument input;
        private ImageDocument output;

        public StreamingEdf()
        {
            // The property list is built on the first request, so coreEdf's parameters are
            // collected once and cached.
            props = new Lazy<IList<IFunctionProperty>>(GetFunctionProperties);
        }

        /// <summary>
        /// Handlers are accepted and dropped, because the property list never changes after it is
        /// built.
        /// </summary>
        event EventHandler IExposeFunctionProperties.FunctionPropertiesChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>Input zStack image.</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input
        {
            get
            {
                return input;
            }

            set
            {
                // Throws while a run is in progress, so Input cannot be swapped mid-pipeline.
                VerifyAccess();
                input = value;
            }
        }

        /// <summary>Output 2d image.</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public ImageDocument Output
        {
            get
            {
                return output;
            }

            set
            {
                VerifyAccess();
                output = value;
            }
        }

        public override ProgressInfo GetProgressInfo()
        {
            var info = base.GetProgressInfo();
            return helper?.GetProgressInfo(info) ?? info;
        }

        /// <summary>
        /// A new list is returned on every call, so callers cannot change the cached one.
        /// </summary>
        IList<IFunctionProperty> IExposeFunctionProperties.GetFunctionProperties()
        {
            return new List<IFunctionProperty>(props.Value);
        }

        /// <summary>
        /// CheckData comes first because InitializeOutput reads Input.Bounds and writes to Output,
        /// which must both be present.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            CheckData();
            InitializeOutput();
            SetupExecutionContext();
        }

        protected override void ExecuteCore()
        {
            var inputZStacks = GetInputZStacks();

            this.CheckCancel();

            // Shared only by Loader and Unloader; Processor never takes this lock.
            var syncObject = new object();
            // The stages are created in reverse order of use, so each one is disposed only after
            // the stage that feeds it.
            using (var unloader = new Unloader(syncObject))
            {
                using (var processor = new Processor(this, unloader, inputZStacks.Length))
                {
                    using (var loader = new Loader(syncObject))
                    {
                        // Cancelled either by Monitor when the job's cancel handle is signalled,
                        // or in the finally block to stop the monitor.
                        var cts = new CancellationTokenSource();
                        var token = cts.Token;
                        using (var monitorTask = MonitorCancelHandle(cts, token))
                        {
                            try
                            {
                                // Every stack is queued to the loader up front, and its
                                // continuation hands the loaded stack on to the processor.
                                foreach (var enumerable in inputZStacks)
                                {
                                    var imageSubBlocks = enumerable.ToArray();
                                    void Work(ImageSubBlock[] st) => processor.Process(st, token);
                                    loader.Load(imageSubBlocks, Work, token);
                                }

                                // The loader is drained first, because its continuations are what
                                // queue processor work; once it is idle, no new stacks can reach
                                // the processor. Polling every 300 ms lets CheckCancel throw in
                                // the meantime.
                                while (!loader.Wait(300))
                                {
                                    this.CheckCancel();
                                }

                                while (!processor.Wait(300))
                                {
                                    this.CheckCancel();
                                }
                            }
                            finally
                            {
                                // Cancelling ends Monitor's loop, and the wait makes sure the
                                // background task has finished before the method returns.
                                cts.Cancel();
                                monitorTask.Wait();
                            }
                        }
                    }
                }
            }
        }
        
        protected override void PostExecuteOverride()
        {
            helper = null;
            synchronizationCtx = null;
        }

        /// <summary>
        /// Polls the handle every 300 ms. A signal cancels cts, and because token comes from that
        /// same source, the loop then exits on its next check.
        /// </summary>
        private static void Monitor([NotNull]WaitHandle handle, [NotNull]CancellationTokenSource cts, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (handle.WaitOne(300))
                {
                    cts.Cancel();
                }
            }
        }

        private Task MonitorCancelHandle([NotNull]CancellationTokenSource cts, CancellationToken token)
        {
            var handle = ((IGetJobHandles)this).GetCancelHandle();
            // LongRunning asks for a dedicated thread, since this loop blocks for the whole run;
            // passing the token skips the task entirely if cancellation came first.
            return Task.Factory.StartNew(() => Monitor(handle, cts, token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void VerifyAccess()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("You may not modify the function's properties while it is running.");
            }
        }

        private void SetupExecutionContext()
        {
            synchronizationCtx = SynchronizationContext.Current;
            // Sub-function failures are rethrown as a subroutine error that names both this
            // function and the failing one.
            helper = new ProgressHelper(f => RunSubFunction(f, ex => throw ProcessingExceptionHelper.SubroutineError(Name, f.Name, ex)));
        }

        /// <summary>
        /// Output keeps Input's bounds with Z collapsed to one invalid plane, for example
        /// 512×512×40 becomes 512×512×1, and gets Input's metadata with its Z part removed.
        /// </summary>
        private void InitializeOutput()
        {
            var zBounds = Input.Bounds.Clone();
            zBounds.SizeZ = 1;
            zBounds.ValidZ = false;

            var metadata = Input.Metadata.Clone();
            ExtendedDepthOfFocus.RemoveZ(metadata);

            Output.ChangeBounds(zBounds);
            Output.SetMetadata(metadata);
        }

        /// <summary>
        /// Groups all input sub-blocks by their start in every contained dimension except Z, so the
        /// planes of one tile position form one stack. The groups are then ordered by those same
        /// dimensions.
        /// </summary>
        private IEnumerable<ImageSubBlock>[] GetInputZStacks()
        {
            var originalSubBlocks = Input.CreateAccessor().GetSubBlocks(null, 1.0d, 0.01d);

            this.CheckCancel();

            bool IsNotZ(ImageDimension d) => d != ImageDimension.Z;
            var dimension = Input.Bounds.GetContainedDimensions(false, true).Where(IsNotZ).ToArray();
            var comparer = BoundsComparer.GetComparer(dimension);

            SubsetBounds ContainerSelector(ImageSubBlock b) => b.Bounds;
            IEqualityComparer<SubsetBounds> comparer2 = new BoundsStartEqualityComparer(dimension);
            var groups = originalSubBlocks.ToLookup(ContainerSelector, comparer2);

            // Each group is ordered by the bounds of its first sub-block.
            SubsetBounds LookResultSelector(IGrouping<SubsetBounds, ImageSubBlock> group) => group.First().Bounds;
            var ordered = groups.OrderBy(LookResultSelector, comparer);
            return ordered.ToArray<IEnumerable<ImageSubBlock>>();
        }
        
        private void CheckData()
        {
            if (Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            // Input must be a Z-stack whose Z dimension is valid.
            if (!Input.Bounds.IsZStack || !Input.Bounds.ValidZ)
            {
                throw ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.Z, 1, "> 1");
            }

            if (Output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(Name);
            }
        }

        // we combine extended depth of focus properties with our own function parameters
        private IList<IFunctionProperty> GetFunctionProperties()
        {
            var properties = FunctionProperty.Extract(this);

            // Only the parameter properties of coreEdf are added; its Input and Output stay hidden
            // because Processor binds them to temporary documents.
            var generalizedFunction = new GeneralizedFunction(coreEdf);

            var parameters = generalizedFunction.FunctionProperties.Where(f => f.IsParameter());
            foreach (var parameter in parameters)
            {
                properties.Add(parameter);
            }

            return properties;
        }

        /// <summary>
        /// One instance is reused for every stack.
        /// </summary>
        [NotNull]
        private readonly ExtendedDepthOfFocus coreEdf = new ExtendedDepthOfFocus();

        [NotNull]
        private readonly Lazy<IList<IFunctionProperty>> props;

        /// <summary>
        /// Makes each stack's pixel data available on a background queue, then calls the
        /// continuation with the stack.
        /// </summary>
        private sealed class Loader : IDisposable
        {
            [NotNull]
            private readonly BlockingQueueWorker blockingQueueWorker = new BlockingQueueWorker(2);
            [NotNull]
            private readonly object syncObject;

            public Loader([NotNull]object syncObject)
            {
                this.syncObject = syncObject;
            }

            public void Dispose()
            {
                blockingQueueWorker.Dispose();
            }

            public void Load([NotNull]ImageSubBlock[] stack, [NotNull]Action<ImageSubBlock[]> continueWith, CancellationToken token)
            {
                blockingQueueWorker.Enqueue(() =>
                {
                    LoadCore(stack, token);
                    continueWith(stack);
                }, token);
            }

            public bool Wait(int milliseconds)
            {
                return blockingQueueWorker.Wait(milliseconds);
            }

            private void LoadCore([NotNull]IEnumerable<ImageSubBlock> stack, CancellationToken token)
            {
                lock (syncObject)
                {
                    // The shared lock is held for the whole stack, so Unloader cannot release data
                    // while it is being loaded; loading stops at the first cancellation it sees.
                    foreach (var subBlock in stack)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        subBlock.BeginImageDataAccess();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the EDF step for one stack at a time on its own queue and moves each result into
        /// Output.
        /// </summary>
        private sealed class Processor : IDisposable
        {
            [NotNull]
            private readonly BlockingQueueWorker blockingQueueWorker = new BlockingQueueWorker(2);
            [NotNull]
            private readonly StreamingEdf owner;
            [NotNull]
            private readonly Unloader unloader;
            /// <summary>
            /// Both temporary documents are reused for every stack and emptied after each one.
            /// </summary>
            [NotNull]
            private readonly ImageDocument tmpInput = new ImageDocument();
            [NotNull]
            private readonly ImageDocument tmpOutput = new ImageDocument();
            private readonly int numStacks;
            /// <summary>
            /// Counts the stacks started, for the progress message; the first message reads "0 /
            /// N".
            /// </summary>
            private int i;

            public Processor([NotNull]StreamingEdf owner, [NotNull]Unloader unloader, int numStacks)
            {
                this.owner = owner;
                this.unloader = unloader;
                this.numStacks = numStacks;

                // Binds coreEdf to the temporary documents once, before any stack is processed.
                this.owner.coreEdf.Input = tmpInput;
                this.owner.coreEdf.Output = tmpOutput;
            }

            public void Dispose()
            {
                blockingQueueWorker.Dispose();

                // The sub-block lists are cleared before disposal, so the temporary documents no
                // longer hold sub-blocks that Input or Output own.
                tmpInput.SubBlocks.Clear();
                tmpInput.Dispose();
                tmpOutput.SubBlocks.Clear();
                tmpOutput.Dispose();
            }

            public void Process([NotNull]ImageSubBlock[] stack, CancellationToken token)
            {
                blockingQueueWorker.Enqueue(() => ProcessCore(stack, token), token);
            }

            public bool Wait(int milliseconds)
            {
                return blockingQueueWorker.Wait(milliseconds);
            }

            /// <summary>
            /// Makes every non-Z dimension of the stack valid on a result sub-block, with size 1
            /// and start 0, so that the later Offset can move it into place. For example, a result
            /// with no channel, taken from a stack at channel start 2, gets channel start 0 and
            /// then 2 after the offset.
            /// </summary>
            private static void EnsureDimensions([NotNull]SubsetBounds outputBounds, [NotNull]IEnumerable<ImageDimension> dimensions)
            {
                foreach (var dimension in dimensions)
                {
                    if (dimension == ImageDimension.Z || outputBounds.GetValid(dimension))
                    {
                        continue;
                    }

                    outputBounds.SetValid(dimension, true);
                    outputBounds.SetSize(dimension, 1);
                    outputBounds.SetStart(dimension, 0);
                }
            }

            private void AddToOutput([NotNull]IEnumerable<ImageSubBlock> subBlocks)
            {
                // When running asynchronously, the add is posted to the captured context and
                // happens later on that context's thread; otherwise it runs directly on the worker
                // thread.
                if (owner.RunsAsync)
                {
                    SendOrPostCallback post = param =>
                                              {
                                                  owner.Output.SubBlocks.Add(subBlocks);
                                              };
                    
                    owner.synchronizationCtx.Post(post, null);
                }
                else
                {
                    owner.Output.SubBlocks.Add(subBlocks);
                }
            }

            private void CheckCancel()
            {
                owner.CheckCancel();
            }

            [NotNull]
            private SubsetBounds GetBounds([NotNull]IEnumerable<ImageSubBlock> stack)
            {
                // we union all the bounds in the stack. the main reason for doing this is
                // that if we have a stack of 4 planes and one of these planes is damaged and
                // therefore is missing, then we have to process only three planes. the stack
                // being processed might even have different XY Start of ROI values for different
                // planes.
                var bounds = stack.First().Bounds.Clone();

                foreach (var bounds2 in stack.Skip(1))
                {
                    bounds.Union(bounds2.Bounds);
                }

                // the function must not modify areas that are not within its
                // original input bounds
                bounds.Intersect(owner.Input.Bounds);
                // For example, planes with X starts 10 and 12 and the same width give a union
                // starting at X 10, clipped to Input's bounds.
                return bounds;
            }

            private void ProcessCore([NotNull]ImageSubBlock[] stack, CancellationToken token)
            {
                owner.ProgressMessage = $"{i++} / {numStacks}";
                
                this.CheckCancel();

                var zStackBounds = GetBounds(stack);

                // The stack is shifted so that it starts at zero: for a stack at X 1024, the
                // temporary input starts at X 0.
                var inputBounds = zStackBounds.Clone();
                inputBounds.OffsetNegative(zStackBounds);
                tmpInput.ChangeBounds(inputBounds);

                foreach (var subBlock in stack)
                {
                    var tmpSubBlock = subBlock.ShallowClone();
                    // Each clone is shifted by the same offset, so the planes keep their relative
                    // positions.
                    tmpSubBlock.Bounds.OffsetNegative(zStackBounds);
                    tmpInput.SubBlocks.Add(tmpSubBlock);
                }

                // Each stack carries 1/numStacks of the progress, for example 0.125 each for 8
                // stacks.
                owner.helper.ExecuteSubFunction(owner.coreEdf, 1.0d / numStacks);

                this.CheckCancel();

                // unload input
                unloader.Unload(stack, token);

                // remove all input stack parts from the architecture
                tmpInput.SubBlocks.Clear();

                // The stack bounds are collapsed to one plane so that, as an offset and a
                // dimension list, they match the single-plane result.
                zStackBounds.SizeZ = 1;
                zStackBounds.ValidZ = false;

                foreach (var subBlock in tmpOutput.SubBlocks)
                {
                    EnsureDimensions(subBlock.Bounds, zStackBounds.GetContainedDimensions(true));
                    // Results computed at the origin are moved back to the stack's position in
                    // Output.
                    subBlock.Bounds.Offset(zStackBounds);
                }

                // add the current result to the output
                var outputSubBlocks = tmpOutput.SubBlocks.ToArray();
                AddToOutput(outputSubBlocks);

                // do not dispose the stolen subBlocks - the output documents own them now
                // - but unload them
                unloader.Unload(outputSubBlocks, token);

                // remove the current results from the original tmpOutput document
                tmpOutput.SubBlocks.Clear();
            }
        }

        /// <summary>
        /// Releases sub-block data on its own queue, under the lock it shares with Loader.
        /// </summary>
        private sealed class Unloader : IDisposable
        {
            [NotNull]
            private readonly BlockingQueueWorker blockingQueueWorker = new BlockingQueueWorker(10);
            [NotNull]
            private readonly object syncObject;

            public Unloader([NotNull]object syncObject)
            {
                this.syncObject = syncObject;
            }

            public void Dispose()
            {
                blockingQueueWorker.Dispose();
            }

            public void Unload([NotNull]ImageSubBlock[] stack, CancellationToken token)
            {
                blockingQueueWorker.Enqueue(() => UnloadCore(stack, token), token);
            }

            private void UnloadCore([NotNull]IEnumerable<ImageSubBlock> stack, CancellationToken token)
            {
                lock (syncObject)
                {
                    // Stops at the first cancellation it sees; the lock is released in every case.
                    foreach (var subBlock in stack)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        subBlock.MakeSpace(2);
                    }
                }
            }
        }
    }
}
