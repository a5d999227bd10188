/*
 * Turns one analyzer result into observable name/value pairs and hands them to a callback. The
 * constructor fixes the analysis setting, the list of observables to report and the event-raising
 * delegate. ReportResults joins the setting's object region classes and their features against
 * that list and reads each matching measurement from the result. ReportResult then raises the
 * event with the non-NaN pairs unless cancellation was requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    internal sealed class ObservableReporter : IObservableReporter
    {
        private static readonly ILog2 defaultLogger = Log4NetWrapper.GetLogger(typeof (ObservableReporter));
        private readonly AnalysisObservableName[] activeObservables;
        private readonly ILog2 logger;
        private readonly Action<ObservablesAvailableEventArgs> raiseEvent;
        private readonly ImageAnalysisSetting setting;

        public ObservableReporter(ILog2 logger, ImageAnalysisSetting setting,
            AnalysisObservableName[] activeObservables, Action<ObservablesAvailableEventArgs> raiseEvent)
        {
            if (activeObservables == null)
            {
                throw new ArgumentNullException(nameof(activeObservables));
            }
            if (raiseEvent == null)
            {
                throw new ArgumentNullException(nameof(raiseEvent));
            }

            this.setting = setting;
            this.raiseEvent = raiseEvent;
            this.activeObservables = activeObservables;
            // A null logger falls back to the shared class logger, so the logging calls below need
            // no null check.
            this.logger = logger ?? defaultLogger;
        }

        public void ReportResults(IAnalyzerResult result, CancellationToken token)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            logger.Debug("Reporting analyzer results.");
            logger.Debug(result);

            var localActiveObservables = activeObservables;

            // An empty active list or an early cancellation raises no event at all.
            if (token.IsCancellationRequested || localActiveObservables == null ||
                !localActiveObservables.Any())
            {
                return;
            }
            // Only region classes of type Collection count. Each feature's name from
            // ConstructObservableName must equal an active observable, and NaN measurements are
            // dropped. For example, two object classes with three features each give six
            // candidates, and only the active, non-NaN ones reach the event.
            var relevantReportItems =
                from item in
                    setting.GetRegionClassList(true, true).Where(item => item.RegionClassType == RegionClassType.Collection)
                from feature in item.Features.Features
                join observableName in localActiveObservables on AnalysisObservableName.ConstructObservableName(
                    item, feature) equals observableName
                let value = result.GetMeasurement(item, feature)
                where !double.IsNaN(value)
                select new KeyValuePair<object, double>(observableName, value);
            ReportResult(relevantReportItems, token);
        }

        private void ReportResult(IEnumerable<KeyValuePair<object, double>> items, CancellationToken token)
        {
            var eventArgs = new ObservablesAvailableEventArgs(items);

            // Cancellation is checked again here because it may be requested after the query was
            // built.
            if (!token.IsCancellationRequested)
            {
                raiseEvent(eventArgs);
            }
        }
    }
}
