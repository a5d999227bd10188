/*
 * The result of an analysis, queried for one numeric value per region class and measurement
 * feature.
 */
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    internal interface IAnalyzerResult
    {
        double GetMeasurement(RegionClass regionClass, MeasurementFeatureInfo feature);
    }
}
