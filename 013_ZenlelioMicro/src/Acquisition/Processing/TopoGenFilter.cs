/*
 * Collects widefield and confocal stack items for each sample position and waits until each set is
 * complete, then computes a surface height map from them and sends it on. Items and height
 * information for a position can arrive in either order. After every arrival of either kind,
 * CheckIfStacksAreDone compares each position's stored item count with its expected plane count.
 * Finished positions are removed from both stores and queued as tasks. Each task builds the two
 * image documents, sets their Z positions, runs the topography function and delivers the resulting
 * sub-blocks downstream. The stores exist only between PrepareStartCore and StopCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Acquisition.Processing
{
    [PlugIn(typeof (IProcessingFilter))]
    public class TopoGenFilter : SourceProcessingFilterBase
    {
        private static class XmlSerializationNames
        {
            public const string VitroTopographyIPFunctionParametersName = "FunctionParameters";
        }

        /// <summary>
        /// Runs queued position tasks with a cancellation token. It is initialised on each start,
        /// and it is cancelled or drained on stop.
        /// </summary>
        private readonly TaskQueueHelper<ProcessZStackInformation> taskQueueHelper;

        private ProcessingItemStore processingItemStore;
        private HeightInformationStore heightInformationStore;
        private IXStorage functionParameters;

        public TopoGenFilter(string filterName)
            : base(filterName)
        {
            this.taskQueueHelper = new TaskQueueHelper<ProcessZStackInformation>();
        }

        public int ProposedWaitTime
        {
            get { return 0; }
        }

        public IXStorage FunctionParameters
        {
            get { return functionParameters; }
            set { functionParameters = value; }
        }

        #region private nested classes
        /// <summary>
        /// Bundles everything a queued task needs for one S and M position: the removed item group
        /// and its Z-position source.
        /// </summary>
        private class ProcessZStackInformation
        {
            private int indexS;
            private int indexM;
            private IEnumerable<IProcessingItem> stacks;
            private IGetPositionForVitroZStack getPosition;

            public ProcessZStackInformation(int indexS, int indexM, IEnumerable<IProcessingItem> stacks, IGetPositionForVitroZStack getPosition)
            {
                this.indexS = indexS;
                this.indexM = indexM;
                this.getPosition = getPosition;
                this.stacks = stacks;
            }

            public int IndexS
            {
                get { return indexS; }
            }

            public int IndexM
            {
                get { return indexM; }
            }

            public IGetPositionForVitroZStack GetPositionForVitroZStack
            {
                get { return getPosition; }
            }

            public IEnumerable<IProcessingItem> ProcessingItems
            {
                get { return stacks; }
            }
        }
        #endregion

        #region public methods
        public void AddProcessingItem(IProcessingItem dataItem)
        {
            StoreProcessingItem(dataItem);

            // optimization based on the known structure
            if (processingItemStore.GetTotalNumberOfItemsStored() == 302)
                CheckIfStacksAreDone();

            // A completion check runs after every stored item, so the position whose last item
            // just arrived is dispatched at once.
            CheckIfStacksAreDone();
        }

        public void AddHeightInformation(int indexS, int indexM, IGetPositionForVitroZStack getPosition)
        {
            heightInformationStore.AddHeightInformation(indexS, indexM, getPosition);
            // Height information that arrives after all of its items is dispatched here, since no
            // further item arrival would trigger the check.
            CheckIfStacksAreDone();
        }

        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            // Fresh stores on every start mean that items left over from an earlier run are never
            // mixed into a new one.
            processingItemStore = new ProcessingItemStore();
            heightInformationStore = new HeightInformationStore();
            taskQueueHelper.Initialize();
        }

        protected override void StopCore(bool cancelPending)
        {
            // On cancellation, queued tasks are cancelled before the wait; otherwise every queued
            // position is still processed before the stores are dropped.
            if (cancelPending)
                StopImmediately();
            else
                StopFinishAllWork();
            processingItemStore = null;
            heightInformationStore = null;

            base.StopCore(cancelPending);
        }
        #endregion

        #region private methods
        private void CheckIfStacksAreDone()
        {
            heightInformationStore.EnumHeightAndNumberOfZs((indexS, indexM, totalNumberOfZsExpected, getPosition) =>
                {
                    // Example: 20 confocal and 20 widefield planes give an expected 40, so the
                    // 40th stored item for that position triggers dispatch. Items with any C value
                    // count toward this total.
                    if (processingItemStore.GetTotalNumberOfItems(indexS, indexM) >= totalNumberOfZsExpected)
                    {
                        var stacks = processingItemStore.RemoveProcessingItems(indexS, indexM);
                        // A null result means another thread already removed and queued this
                        // position's group, so it is not queued twice.
                        if (stacks != null)
                        {
                            var zStackInformation = new ProcessZStackInformation(indexS, indexM, stacks, getPosition);
                            taskQueueHelper.AddTask(zStackInformation, ProcessZStackTask);
                            // The height entry is removed only after the task is queued, so a
                            // finished position is never matched again.
                            heightInformationStore.TryRemove(indexS, indexM);
                        }
                    }
                    // Returning true makes one pass handle every finished position, not just the
                    // first.
                    return true;
                });
        }

        private void StopImmediately()
        {
            taskQueueHelper.CancelTasks();
            taskQueueHelper.WaitUntilAllTasksDone();
        }

        private void StopFinishAllWork()
        {
            taskQueueHelper.WaitUntilAllTasksDone();
        }

        private void StoreProcessingItem(IProcessingItem dataItem)
        {
            processingItemStore.Add(dataItem);
        }

        private void ProcessZStackTask(ProcessZStackInformation zStackInformation, CancellationToken token)
        {
            GenerateOutput(zStackInformation, token);
        }

        private void GenerateOutput(ProcessZStackInformation zStackInformation, CancellationToken token)
        {
            var wideFieldConfocalStacks = GetZStacks(zStackInformation);
            CalcTopoHeightMapDocument(wideFieldConfocalStacks, zStackInformation, token);
        }

        private Tuple<IList<IProcessingItem>, IList<IProcessingItem>> GetZStacks(ProcessZStackInformation zStackInformation)
        {
            var processingItems = zStackInformation.ProcessingItems;
            // Channel index 0 marks widefield items and index 1 marks confocal items. Items
            // without a valid C index, or with any other index, go into neither list.
            var widefield = processingItems.Where(pi => pi.Bounds.ValidC && pi.Bounds.StartC == 0).ToList();
            var confocal = processingItems.Where(pi => pi.Bounds.ValidC && pi.Bounds.StartC == 1).ToList();
            return new Tuple<IList<IProcessingItem>, IList<IProcessingItem>>(widefield, confocal);
        }

        private void SetupZStackInformation(ImageDocument stack, VitroZStackType vitroZStackType,
                                            IGetPositionForVitroZStack getPosition)
        {
            // Without a position source, the Z metadata built by the document factory is left as
            // it is.
            if (getPosition == null)
                return;

            double start, increment;
            if (getPosition.TryGetEquistantInformation(vitroZStackType, out start, out increment))
            {
                var zMetadata = stack.Metadata.Information.Image.Dimensions.Z;
                // In both branches the Z positions are set from index 0 onward, matching the
                // indices given to the position source.
                zMetadata.StartPosition = 0;
                zMetadata.Positions.Interval.Start = start;
                zMetadata.Positions.Interval.Increment = increment;
            }
            else
            {
                var positions = new List<double>();
                var indexZ = 0;
                // Asks for positions at index 0, 1, 2 and so on until the source reports an index
                // out of range, so the list length equals the stack's plane count.
                for (;;)
                {
                    double pos;
                    if (!getPosition.TryGetZPos(vitroZStackType, indexZ, out pos))
                        break;
                    positions.Add(pos);
                    indexZ++;
                }
                var zMetadata = stack.Metadata.Information.Image.Dimensions.Z;
                zMetadata.StartPosition = 0;
                zMetadata.Positions.SetListTryToCompact(positions);
            }
        }

        private void CalcTopoHeightMapDocument(Tuple<IList<IProcessingItem>, IList<IProcessingItem>> wideFieldConfocalStacks,
                                               ProcessZStackInformation zStackInformation,
                                               CancellationToken token)
        {
            // Cancellation is checked before building the documents and again before the
            // topography run. Once that run starts, this method no longer checks the token.
            token.ThrowIfCancellationRequested();

            var imgDocFactory = new ImageDocumentFactory();
            var imgDocWideField = imgDocFactory.CreateImageDocument(wideFieldConfocalStacks.Item1, new List<string> { "Widefield" });
            var imgDocConfocal = imgDocFactory.CreateImageDocument(wideFieldConfocalStacks.Item2, new List<string> { "Confocal" });

            SetupZStackInformation(imgDocWideField, VitroZStackType.Widefield, zStackInformation.GetPositionForVitroZStack);
            SetupZStackInformation(imgDocConfocal, VitroZStackType.Confocal, zStackInformation.GetPositionForVitroZStack);

            token.ThrowIfCancellationRequested();

            var imgDocHeightMap = RunVitroTopMapIpFunction(imgDocWideField, imgDocConfocal);

            // Each sub-block of the height map becomes its own output item and is delivered
            // downstream in turn.
            var items = ProcessingItemFactory.CreateProcessingItems(imgDocHeightMap.SubBlocks);
            foreach (var item in items)
                DeliverDownStream(item);
        }

        private ImageDocument RunVitroTopMapIpFunction(ImageDocument imgDocWideField, ImageDocument imgDocConfocal)
        {
            var ipFunc = new VitroTopography();

            // Stored parameters, if any, are applied before the stacks and the output document are
            // assigned.
            var functionParameters = FunctionParameters;
            if (functionParameters != null)
                ipFunc.LoadFromXml(functionParameters);

            // Job manager visibility is turned off, and the function writes its height map into
            // the new document passed as TopoImage.
            ipFunc.IsJobmanagerVisible = false;
            ipFunc.WidefieldZStack = imgDocWideField;
            ipFunc.CompositeZStack = imgDocConfocal;

            var imgDocTopographyMap = new ImageDocument();
            ipFunc.TopoImage = imgDocTopographyMap;

            ipFunc.Execute();
            return imgDocTopographyMap;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            var functionParameters = st.GetElement(XmlSerializationNames.VitroTopographyIPFunctionParametersName);
            // The element is stored as a clone. A missing element resets the parameters to null,
            // so loaded settings never carry over from an earlier load.
            FunctionParameters = functionParameters == null ? null : functionParameters.Clone();
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            var functionParameters = FunctionParameters;
            // The element is written only when parameters are set, so an empty filter saves
            // nothing under this name.
            if (functionParameters != null)
                st.AddElement(functionParameters);
        }
        #endregion
    }
}
