/*
 * Checks how ProcessingGraphHelper treats an image whose processing graph reports overload while
 * pausing on overload is enabled. The test builds an ExperimentContext by reflection, giving it an
 * interrupt-mode experiment request and a controller. It then plants a fake graph straight into
 * the helper's private graph dictionary under block index 1. The fake reports overload for a fixed
 * time after it is built, and for each item it receives it records whether it was still overloaded
 * at that moment.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Tests.AcquisitionEngine
{
    public class ProcessingGraphHelperTests
    {
        // With the overload pause on (as LiMiExperimentController adds its images), an image for an
        // overloaded graph pauses the experiment (the interrupt reads as Pause) and reaches the
        // graph only once the graph has caught up.
        [Fact]
        public void AnImageForAnOverloadedGraphWaitsWhileTheExperimentIsPaused()
        {
            var context = new ExperimentContext();
            var interrupt = new ServiceRequest("ExecuteExperiment", new ExperimentCommand("Controller", "42", ExperimentCommand.InterruptionModeType.Interrupt));
            // ExperimentRequest is built through its non-public instance constructor, with null
            // and the interrupt service request as the two arguments in that order.
            object request = Activator.CreateInstance(typeof(ExperimentRequest), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, interrupt }, null);
            typeof(ExperimentContext).GetProperty("ExperimentRequest").SetValue(context, request);
            typeof(ExperimentContext).GetProperty("Controller").SetValue(context, new ExperimentController("Controller"));
            var graph = new OverloadedGraph(TimeSpan.FromSeconds(1.5));
            // The helper keeps its graphs in a private dictionary keyed by int, so the fake is
            // registered under 1 to match BlockIndexCurrent 1 of the sub-block added below.
            var graphs = (Dictionary<int, IProcessingGraph>)typeof(ProcessingGraphHelper).GetField("processingGraphs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.ProcessingGraphHelper);
            graphs.Add(1, graph);
            context.ProcessingGraphHelper.IsPauseAcquisitionOnProcessingGraphOverloadEnabled = true;
            // Both switches are set before the sub-block is added, since AddSubBlock reads them
            // when the image arrives.
            context.ProcessingGraphHelper.IsAddingImageSubBlockToProcessingGraphAsynchronous = true;

            Assert.True(context.ProcessingGraphHelper.AddSubBlock(new ImageSubBlock(PixelType.Gray8, 4, 4), new ExperimentStateData { BlockIndexCurrent = 1 }, null, null, null, null, null, null));
            // Stopping the block's graph first lets the queued image reach it.
            context.ProcessingGraphHelper.StopProcessingGraph(1);

            // Exactly one item arrived, and the graph was no longer overloaded when it did; true
            // in the list would mean the image went in during the 1.5 seconds of overload.
            Assert.Equal(new[] { false }, graph.AddedWhileOverloaded);
        }

        private sealed class OverloadedGraph : IProcessingGraph
        {
            /// <summary>
            /// Fixed once at construction from UtcNow, so IsOverLoaded turns false by itself once
            /// the given span has passed.
            /// </summary>
            private readonly DateTime overloadedUntil;

            public OverloadedGraph(TimeSpan overload)
            {
                this.overloadedUntil = DateTime.UtcNow + overload;
            }

            public List<bool> AddedWhileOverloaded { get; } = new List<bool>();

            public event EventHandler<EventArgs> ActionTriggered { add { } remove { } }

            public string Name => "Overloaded";

            public IEnumerable<IProcessingFilter> Filters => new IProcessingFilter[0];

            public ProcessingFilterState State => ProcessingFilterState.Working;

            public bool IsOverLoaded => DateTime.UtcNow < this.overloadedUntil;

            /// <summary>
            /// Records the overload state at arrival instead of the item itself, since that state
            /// is all the test inspects.
            /// </summary>
            public void AddProcessingItem(IProcessingItem item) => this.AddedWhileOverloaded.Add(this.IsOverLoaded);

            public void PrepareStart() { }

            public void Start() { }

            public void PrepareStop() { }

            public void Stop(bool cancelPending) { }

            public void RequestUpdate(IXStorage storage) { }

            public T TryGetFilter<T>(string name) where T : class, IProcessingFilter => null;

            public T TryGetFilter<T>() where T : class, IProcessingFilter => null;

            public void Compress() { }

            public void LoadFromXml(IXStorage st) { }

            public void SaveToXml(IXStorage st) { }
        }
    }
}
