/*
 * The per-channel histograms of a shading reference image that ShadingCorrection2d takes through
 * its Statistics property (one histogram a channel, their means scale the correction).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public class ShadingCorrectionStatistics : HistogramCollection
    {
    }
}
