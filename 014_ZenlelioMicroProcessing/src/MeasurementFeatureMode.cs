/*
 * How the measurement of a physiology region becomes one value.
 */
namespace Zenlelio.Micro.Processing
{
    public enum MeasurementFeatureMode
    {
        Generic,
        Mean,
        MeanIntensity,
        MeanMeasurement,
        SingleValueMinMeasurement,
        SingleValueMaxMeasurement,
    }
}
