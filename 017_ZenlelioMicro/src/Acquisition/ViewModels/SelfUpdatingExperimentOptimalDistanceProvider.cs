/*
 * Raises the optimal-distance-changed notification whenever the watched experiment reports a
 * change that can affect the result. The property setter moves one weak listener from the old
 * experiment to the new one. The handler reduces each property name to a known label and lets only
 * relevant names through.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// This class provides a special instance of <see cref="ExperimentOptimalDistanceProvider"/> which
  /// listens to changes in the <see cref="HardwareExperiment"/> and updates the result accordingly.
  /// </summary>
  sealed class SelfUpdatingExperimentOptimalDistanceProvider : ExperimentOptimalDistanceProvider
  {
    #region Fields

    private readonly WeakEventListener<PropertyChangedEventArgs> hardwareExperimentPropertyChangedListener;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SelfUpdatingExperimentOptimalDistanceProvider"/> class.
    /// </summary>
    /// <param name="experiment">The experiment.</param>
    public SelfUpdatingExperimentOptimalDistanceProvider(HardwareExperiment experiment)
      : base(experiment)
    {
      // The listener must exist before the property is assigned, because the setter registers it
      // with the experiment.
      this.hardwareExperimentPropertyChangedListener = new WeakEventListener<PropertyChangedEventArgs>(OnHardwareExperimentPropertyChanged);
      this.HardwareExperiment = experiment;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets the hardware experiment.
    /// </summary>
    /// <value>
    /// The hardware experiment.
    /// </value>
    public override HardwareExperiment HardwareExperiment
    {
      get
      {
        return base.HardwareExperiment;
      }
      set
      {
        // Assigning the same experiment again does nothing, so the listener is never added twice.
        if (value != HardwareExperiment)
        {
          if (HardwareExperiment != null)
          {
            PropertyChangedEventManager.RemoveListener(HardwareExperiment, this.hardwareExperimentPropertyChangedListener, string.Empty);
          }

          if (value != null)
          {
            // String.Empty as the property name registers for changes to every property, which the
            // handler then filters.
            PropertyChangedEventManager.AddListener(value, this.hardwareExperimentPropertyChangedListener, string.Empty);
          }

          base.HardwareExperiment = value;
        }
      }
    }

    #endregion Properties

    #region Event handling

    /// <summary>
    /// Handles the PropertyChanged event of the hardwareExperiment.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    void OnHardwareExperimentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A null name means that all properties changed, so it is treated like an empty string and
      // triggers an update.
      string propertyName = e.PropertyName ?? string.Empty;

      // Simplify comparison for the relevant properties. Actually, we are only interested in these changes.
      if (propertyName.Contains("Tracks"))
      {
        propertyName = "Tracks";
      }
      else if (propertyName.Contains("Channels"))
      {
        propertyName = "Channels";
      }

      // Names not listed here are ignored and raise no notification.
      switch (propertyName)
      {
        case "":
        case "CurrentExperimentBlock":
        case "Tracks":
        case "Channels":
        case "Track_IsActivated":
        case "Track_Channel_IsActivated":
        case "Track_Channel_SelectedImagingDevice":
        case "ReferenceChannelId":
          this.OnOptimalDistanceChanged();
          break;
      }
    }

    #endregion Event handling
  }
}
