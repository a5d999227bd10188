/*
 * Holds Z-stack import settings with change notification: interval, slice count and range, all as
 * doubles, plus a HasExtendedParameters flag alongside numeric aperture, immersion medium and
 * amplification.
 */
using System.ComponentModel;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportZStackViewModel : INotifyPropertyChanged
  {
    #region Properties

    double Interval { get; set; }

    double Slices { get; set; }

    double Range { get; set; }

    bool HasExtendedParameters { get; set; }

    double NumericAperture { get; set; }

    ObjectiveImmersionTypes ImmersionMedium { get; set; }

    double Amplification { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
