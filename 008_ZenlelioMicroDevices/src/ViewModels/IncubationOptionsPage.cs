/*
 * Holds the maximum temperature and CO2/O2 deviations for incubation and round-trips them through
 * Options. Initialize loads both values, with 0.1 as the fallback. The setters mark the page Dirty
 * and raise change notification only when the value differs. Uninitialize writes both values back
 * only when the dialog is applied and something changed. The page shows only when an Incubation
 * device is present.
 */
namespace Zenlelio.Micro.Devices.ViewModels {
  using Zenlelio.Micro;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.ViewModels;

  /// <summary>
  /// IncubationOptionsPageViewModel
  /// </summary>
  [DataContextEntry("IncubationOptionsPage")]
  public class IncubationOptionsPage : OptionsPageViewModel {
    /// <summary>
    /// These defaults match the fallback passed to GetValue in Initialize, so the page shows 0.1
    /// even before Initialize runs.
    /// </summary>
    double maxTemperatureDeviation = 0.1;
    double maxCO2AndO2Deviation = 0.1;

    #region Properties

    /// <summary> 
    /// Determines wheter this page will be avialable or not. If not it will not be added to the options UI.
    /// </summary>
    public bool IsAvailable {
      get {
        return ApplicationContext.Current.IsDeviceManagerAvailable &&
               Microscope.Instance != null && Microscope.Instance.HasDevice("Incubation");
      }
    }

    /// <summary>
    /// Gets or sets the maximum temperature deviation.
    /// </summary>
    /// <value>The maximum temperature deviation.</value>
    public double MaximumTemperatureDeviation {
      get {
        return this.maxTemperatureDeviation;
      }

      set {
        // The equality guard means assigning the current value (for example 0.1 again) neither
        // sets Dirty nor raises a notification.
        if (this.maxTemperatureDeviation != value) {
          this.maxTemperatureDeviation = value;
          this.Dirty = true;
          this.OnPropertyChanged("MaximumTemperatureDeviation");
        }
      }
    }

    /// <summary>
    /// Gets or sets the maximum CO2and O2 concentration deviation.
    /// </summary>
    /// <value>The maximum CO2and O2 concentration deviation.</value>
    public double MaximumCO2AndO2ConcentrationDeviation {
      get {
        return this.maxCO2AndO2Deviation;
      }

      set {
        if (this.maxCO2AndO2Deviation != value) {
          this.maxCO2AndO2Deviation = value;
          this.Dirty = true;
          this.OnPropertyChanged("MaximumCO2AndO2ConcentrationDeviation");
        }
      }
    }

    #endregion Properties

    #region OptionsPageViewModel implementation
    /// <see cref="OptionsPageViewModel.Uninitialize" />
    public override void Uninitialize(bool apply) {
      // Cancelling, or applying an unchanged page, leaves stored options untouched; when saving,
      // both values are written even if only one changed.
      if (apply == false || this.Dirty == false) {
        return;
      }

      Options.Instance.SetValue("MaximumTemperatureDeviation", this.maxTemperatureDeviation);
      Options.Instance.SetValue("MaximumCO2AndO2ConcentrationDeviation", this.maxCO2AndO2Deviation);
    }

    /// <see cref="OptionsPageViewModel.Initialize" />
    public override void Initialize(bool isDirectlyOpened) {
      // Fields are assigned directly, bypassing the setters, so loading neither sets Dirty nor
      // raises PropertyChanged.
      this.maxTemperatureDeviation = Options.Instance.GetValue("MaximumTemperatureDeviation", 0.1);
      this.maxCO2AndO2Deviation = Options.Instance.GetValue("MaximumCO2AndO2ConcentrationDeviation", 0.1);
    }
    #endregion OptionsPageViewModel
  }
}
