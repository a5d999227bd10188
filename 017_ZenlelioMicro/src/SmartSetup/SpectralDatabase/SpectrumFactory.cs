/*
 * Turns a band spectrum (transmission 1 inside its bands, 0 elsewhere) into the sampled curve a
 * spectrum drawing plots: from Band.MinWavelength to Band.MaxWavelength at 0, with a rectangular
 * step up to 1 over each band, bands in order of their lower edge.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.LM
{
    public static class SpectrumFactory
    {
        public static IList<Point> CreateSampledSpectrum(BandSpectrum spectrum)
        {
            var points = new List<Point>();
            points.Add(new Point(BandSpectrum.Band.MinWavelength, 0));
            foreach (BandSpectrum.Band band in spectrum.Bands.OrderBy(b => b.Lower))
            {
                points.Add(new Point(band.Lower, 0));
                points.Add(new Point(band.Lower, 1));
                points.Add(new Point(band.Upper, 1));
                points.Add(new Point(band.Upper, 0));
            }
            points.Add(new Point(BandSpectrum.Band.MaxWavelength, 0));
            return points;
        }
    }
}
