/*
 * Options page for the coarse and fine step sizes used in TIRF calibration, shown only when an
 * MTBTIRFAngle device exists. Initialize reads both steps from Options, with fallbacks of 5.0 and
 * 0.5. The setters flag changes through Dirty, and Uninitialize saves both only on apply with
 * changes. SetDefaultsCommand restores 5.0 and 0.5 through the setters, so a reset counts as a
 * change to save.
 */
namespace Zenlelio.Micro.Devices.ViewModels {
  using System.Windows.Input;
  using Zenlelio.Micro;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.ViewModels;

  /// <summary>
  /// TIRFOptionsPageViewModel
  /// </summary>
  [DataContextEntry("TIRFOptionsPage")]
  public class TIRFOptionsPage : OptionsPageViewModel {

    /// <summary>
    /// The defaults 5.0 and 0.5 also appear in Initialize and SetDefaultIntervals; all three places
    /// must change together.
    /// </summary>
    private double coarseCalibrationStep = 5.0;
    private double fineCalibrationStep = 0.5;
  
    private RelayCommand setDefaultsCommand;

    /// <summary> 
    /// Determines wheter this page will be avialable or not. If not it will not be added to the options UI.
    /// </summary>
    public bool IsAvailable {
      get {
        return Zenlelio.Micro.Application.ApplicationContext.Current.IsDeviceManagerAvailable &&
               Microscope.Instance != null && Microscope.Instance.HasDevice("MTBTIRFAngle");
      }
    }


    /// <summary> Gets set defauts command. </summary>
    ///
    /// <value> The set defauts command. </value>
    public ICommand SetDefaultsCommand {
      // The command is created on first access and the same instance is returned afterwards; its
      // parameter is ignored.
      get { return this.setDefaultsCommand ?? (this.setDefaultsCommand = new RelayCommand(param => SetDefaultIntervals())); }
    }

    /// <summary>
    /// Calibration step size for coarse calibration
    /// </summary>
    public double CoarseCalibrationStep {
      get { return this.coarseCalibrationStep; }
      set {
        // A value equal to the current one is ignored, so no Dirty flag and no notification.
        if (value != this.coarseCalibrationStep) {
          this.coarseCalibrationStep = value;
          this.Dirty = true;
          OnPropertyChanged("CoarseCalibrationStep");
        }
      }
    }


    /// <summary>
    /// Calibration step size for fine calibration
    /// </summary>
    public double FineCalibrationStep {
      get { return this.fineCalibrationStep; }
      set {
        if (value != this.fineCalibrationStep) {
          this.fineCalibrationStep = value;
          this.Dirty = true;
          this.OnPropertyChanged("FineCalibrationStep");
        }
      }
    }


    #region OptionsPageViewModel
    /// <see cref="OptionsPageViewModel.Uninitialize" />
    public override void Uninitialize(bool apply) {
      // Both keys are written together whenever the page is applied with any change.
      if (apply == false || this.Dirty == false) {
        return;
      }

      Options.Instance.SetValue("TIRFCoarseCalibrationStep", this.coarseCalibrationStep);
      Options.Instance.SetValue("TIRFFineCalibrationStep", this.fineCalibrationStep);
    } 

    /// <see cref="OptionsPageViewModel.Initialize" />
    public override void Initialize(bool isDirectlyOpened) {
      // Loading bypasses the setters, so opening the page does not mark it Dirty.
      this.coarseCalibrationStep = Options.Instance.GetValue("TIRFCoarseCalibrationStep", 5.0);
      this.fineCalibrationStep = Options.Instance.GetValue("TIRFFineCalibrationStep", 0.5);
    }
    #endregion OptionsPageViewModel

    #region Commands

    /// <summary> Sets a default intervals. </summary>
    private void SetDefaultIntervals() {
      // Going through the setters matters: for example, coarse 3.0 becomes 5.0, Dirty turns true
      // and the binding refreshes, so applying saves 5.0. If both values already equal the
      // defaults, nothing changes.
      this.CoarseCalibrationStep = 5.0;
      this.FineCalibrationStep = 0.5;
    }
    #endregion
  }
}
