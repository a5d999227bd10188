/*
 * Converts a dye data set into a chart source with two series per available spectrum: the
 * wavelengths in nanometres, and the values scaled so the peak is 1. A missing value, or one that
 * is not an ExemlDataSet, becomes an empty set, so the binding always receives a chart object.
 * Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Purl.Net.Exeml;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Controls
{
  [ValueConversion(typeof(SpectrumDataCollection), typeof(IChartable))]
  public class ExemlDataSetToChartableConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var data = value as ExemlDataSet;
      if (data == null)
      {
        data = new ExemlDataSet();
      }
      return new SpectrumChartable(data);
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    private class SpectrumChartable : ChartableObject
    {
      public SpectrumChartable(ExemlDataSet data)
        : base()
      {
        AddSeries("emission", data.EmissionSpectrum);
        AddSeries("excitation", data.ExcitationSpectrum);
        AddSeries("extinction", data.ExtinctionSpectrum);
      }

      private void AddSeries(string spectrum, SpectrumDataCollection data)
      {
        // A null spectrum adds no series at all.
        if (data != null)
        {
          // The first letter is capitalised for the key, so "emission" becomes
          // "wavelengthOfEmission".
          var pointsKey = "wavelengthOf" + char.ToUpper(spectrum[0]) + spectrum.Substring(1);

          var pointsSeries = new SingleColorDataSeries();
          pointsSeries.Key = pointsKey;
          pointsSeries.Name = "wavelength of " + spectrum + " (nm)";
          pointsSeries.Color = Brushes.Red;

          var valueSeries = new SingleColorDataSeries();
          valueSeries.Key = spectrum;
          valueSeries.Name = spectrum;
          valueSeries.Color = Brushes.LightSeaGreen;

          // Values are divided by the peak Y, so 2, 5 and 10 become 0.2, 0.5 and 1. A peak of zero
          // or below divides by 1, leaving the values unscaled.
          var max = data.Maximum.Y;
          if (max <= 0) max = 1;
          foreach (var point in data)
          {
            pointsSeries.Values.Add(point.X);
            valueSeries.Values.Add(point.Y / max);
          }

          base.AddDataSeries(pointsSeries);
          base.AddDataSeries(valueSeries);
        }
      }
    }
  }
}
