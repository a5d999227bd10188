/*
 * Exposes the half pupil dimension settings of the current acquisition block, and whether a half
 * pupil changer device exists. Setup is fetched again when the hardware experiment, its current
 * block or its half pupil setup changes, and StartAngle reads and writes through that setup.
 * Device availability can only be checked once the microscope is initialized. It is therefore
 * evaluated at construction and again when the owner raises IsInitialized.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// ViewModel for the half pupil dimension.
  /// </summary>
  public class HalfPupilViewModel : SetupViewModelBase
  {
    /// <summary>
    /// Backing store of IsHalfPupilChangerAvailable property.
    /// </summary>
    private bool isHalfPupilChangerAvailable;

    /// <summary>
    /// Creates a new instance of the <see cref="HalfPupilViewModel"/> class.
    /// </summary>
    /// <param name="owner">Owner of the view model.</param>
    public HalfPupilViewModel(ExtendedViewModelBase owner)
    {
      if (owner == null)
      {
        throw new ArgumentNullException("owner");
      }

      // The owner is stored before the first availability check. Later checks happen in
      // OwnerViewModel_PropertyChanged when the owner reports IsInitialized.
      this.OwnerViewModel = owner;

      UpdateIsHalfPupilChangerAvailable();
    }

    /// <summary>
    /// Gets or sets the half pupil setup.
    /// </summary>
    public HalfPupilSetup Setup
    {
      get
      {
        // This class only ever assigns HalfPupilSetup instances through its setter, which this
        // cast relies on.
        return (HalfPupilSetup)base.Setup;
      }
      set
      {
        base.Setup = value;
      }
    }

    /// <summary>
    /// Gets or sets the start angle.
    /// </summary>
    public int StartAngle
    {
      get
      {
        return this.Setup.StartAngle;
      }
      set
      {
        this.Setup.StartAngle = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the half pupil slider is available.
    /// </summary>
    public bool IsHalfPupilChangerAvailable
    {
      get
      {
        return isHalfPupilChangerAvailable;
      }
      private set
      {
        // A notification is raised only on an actual change, so repeated checks with the same
        // result stay silent.
        if (isHalfPupilChangerAvailable != value)
        {
          isHalfPupilChangerAvailable = value;
          OnPropertyChanged("IsHalfPupilChangerAvailable");
        }
      }
    }

    /// <summary>
    /// Called when the HardwareExperiment property was changed.
    /// </summary>
    protected override void OnHardwareExperimentChanged()
    {
      base.OnHardwareExperimentChanged();

      // A new hardware experiment brings a new current block, so the half pupil setup is looked up
      // again.
      UpdateSetup();
    }

    /// <summary>
    /// Handles the PropertyChanged event of the hardware experiment.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.HardwareExperiment_PropertyChanged(sender, e);

      switch (e.PropertyName)
      {
        // A block change and a replaced half pupil setup both require fetching the setup again.
        // Other property names are ignored.
        case "CurrentExperimentBlock":
        case "HalfPupilSetup":
          this.UpdateSetup();
          break;
      }
    }

    /// <summary>
    /// Handles the PropertyChanged event of the owner view model.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OwnerViewModel_PropertyChanged(sender, e);

      switch (e.PropertyName)
      {
        case "IsInitialized":
          this.UpdateIsHalfPupilChangerAvailable();
          break;
      }
    }
    
    /// <summary>
    /// Updates the setup object.
    /// </summary>
    private void UpdateSetup()
    {
      if (this.HardwareExperiment != null)
      {
        AcquisitionBlock block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
        // If there is no experiment, or the current block is not an AcquisitionBlock, Setup keeps
        // its previous value.
        if (block != null)
        {
          this.Setup = block.GetDimensionSetup<HalfPupilSetup>();
        }
      }
    }

    /// <summary>
    /// Updates the <see cref="IsHalfPupilChangerAvailable"/> property.
    /// </summary>
    private void UpdateIsHalfPupilChangerAvailable()
    {
      // Before initialization the flag keeps its last value, which is false for a new instance,
      // because no device lookup is attempted.
      if (DeviceManager.Instance.IsMicroscopeInitialized)
      {
        // Availability simply means the microscope reports a device with the half pupil changer
        // id.
        this.IsHalfPupilChangerAvailable = Microscope.Instance.GetDeviceById(ComponentIds.HalfPupilChanger) != null;
      }
    }
  }
}
