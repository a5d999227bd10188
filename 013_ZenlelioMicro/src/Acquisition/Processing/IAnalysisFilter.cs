/*
 * Contract for a sink filter that analyses incoming processing items and raises
 * ObservablesAvailable when results are ready. Its configuration properties are write-only, so
 * callers push the setting, the active observables, the channel names and the expected bounds in.
 * They read data back only through GetAvailableObservableNames and the event.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IAnalysisFilter : ISinkProcessingFilter, IProcessingFilter, IXPersistable
    {
        event EventHandler<ObservablesAvailableEventArgs> ObservablesAvailable;
        ImageAnalysisSetting Setting { set; }
        IEnumerable<AnalysisObservableName> ActiveObservables { set; }
        string[] ChannelNames { set; }
        SubsetBounds ExpectedBounds { set; }
        AnalysisObservableName[] GetAvailableObservableNames();
    }
}
