/*
 * Produces measurement results without analysing the image data. It waits in proportion to the
 * item count and returns a random value between 0 and 1 for every observable the setting makes
 * available.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Regions;
    using CyriTix;

    internal sealed class DummyAnalyzer : IAnalyzer
    {
        private const int MillisecondsPerItem = 100;
        private readonly ImageAnalysisSetting setting;

        public DummyAnalyzer(ImageAnalysisSetting setting)
        {
            this.setting = setting;
        }

        public IAnalyzerResult Process(IProcessingItem[] items, CancellationToken token)
        {
            // Waits 100 ms per item, so 5 items take 500 ms, but returns as soon as the token is
            // cancelled; a result is returned either way.
            token.WaitHandle.WaitOne(items.Length * MillisecondsPerItem);
            return DummyAnalyzerResult.Create(this.setting);
        }

        private sealed class DummyAnalyzerResult : IAnalyzerResult
        {
            private static readonly Random random = new Random();

            private readonly IDictionary<AnalysisObservableName, double> resultDictionary;

            private DummyAnalyzerResult(ImageAnalysisSetting setting)
            {
                var observableNames = AnalysisObservableName.GetAvailableObservableNames(setting);
                this.resultDictionary = observableNames.ToDictionary(k => k, v => random.NextDouble());
            }

            public static IAnalyzerResult Create(ImageAnalysisSetting setting)
            {
                // Random is not thread-safe, so the shared instance is only used inside this lock
                // while the values are drawn.
                lock (random)
                {
                    return new DummyAnalyzerResult(setting);
                }
            }

            public double GetMeasurement(RegionClass regionClass, MeasurementFeatureInfo feature)
            {
                // A region class and feature pair outside the setting's available observables is
                // not in the dictionary and throws KeyNotFoundException.
                return this.resultDictionary[AnalysisObservableName.ConstructObservableName(regionClass, feature)];
            }
        }
    }
}
