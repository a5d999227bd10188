/*
 * Holds time series import settings with change notification: interval and duration, each paired
 * with its own TimeUnit, a cycle count, and ResetToDefaults.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportTimeSeriesViewModel : INotifyPropertyChanged
  {
    #region Properties

    double Interval { get; set; }
    TimeUnit IntervalTimeUnit { get; set; }

    int Cycles { get; set; }

    double Duration { get; set; }
    TimeUnit DurationTimeUnit { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
