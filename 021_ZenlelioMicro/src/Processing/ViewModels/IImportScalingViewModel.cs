/*
 * Holds import scaling: separate X and Y scale factors, each with its own measured unit, plus a
 * UseActiveScaling switch and ResetToDefaults.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportScalingViewModel
  {
    #region Properties

    double ScaleX { get; set; }

    double ScaleY { get; set; }

    ScalingMeasuredUnit SelectedScalingUnitItemX { get; set; }

    ScalingMeasuredUnit SelectedScalingUnitItemY { get; set; }

    bool UseActiveScaling { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
