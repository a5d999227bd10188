/*
 * View model for the live scan view. It tracks whether the microscope has been initialized,
 * exposes the active experiment document, and lazily owns a HalfPupilViewModel. Initialization is
 * either known at construction or learned from a one-time device manager event. IsInitialized
 * change notifications let the half pupil model check its device again. A change of the current
 * experiment only raises a notification, because ActiveExperiment is read from the document
 * manager on every access.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// The ViewModel for the <see cref="Views.LiveScanView"/>
  /// </summary>
  [DataContextEntry("LiveScanViewModel")]
  public class LiveScanViewModel : ExtendedViewModelBase
  {
    /// <summary>
    /// Holds a value indication whether the ViewModel is at least partially initialized.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// The <see cref="HalfPupilViewModel"/> instance of this <see cref="LiveScanViewModel"/>.
    /// </summary>
    private HalfPupilViewModel halfPupilViewModel;

    /// <summary>
    /// Creates a new instance of <see cref="LiveScanViewModel"/>.
    /// </summary>
    public LiveScanViewModel()
    {
      // If the microscope is already initialized, no event subscription is needed and the handler
      // never runs.
      if (Devices.DeviceManager.Instance.IsMicroscopeInitialized)
      {
        this.IsInitialized = true;
      }
      else
      {
        Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
      }

      HardwareExperimentCollection experiments = (HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments];
      // This keeps ActiveExperiment bindings in step with the experiment category's current item.
      experiments.CurrentChanged += this.Experiments_CurrentChanged;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the viewmodel is at least partially initialized.
    /// </summary>
    public bool IsInitialized
    {
      get
      {
        return this.isInitialized;
      }
      private set
      {
        if (this.isInitialized != value)
        {
          this.isInitialized = value;
          this.OnPropertyChanged("IsInitialized");
        }
      }
    }

    /// <summary>
    /// Gets the <see cref="HalfPupilViewModel"/> instance of this <see cref="LiveScanViewModel"/>.
    /// </summary>
    public HalfPupilViewModel HalfPupilViewModel
    {
      get
      {
        if (this.halfPupilViewModel == null)
        {
          // The half pupil model is created on first access with this view model as its owner, so
          // it can follow IsInitialized.
          this.halfPupilViewModel = new HalfPupilViewModel(this);
        }

        return this.halfPupilViewModel;
      }
    }

    /// <summary>
    /// Gets the document which has been chosen by the user or that is automatically selected by the system.
    /// </summary>
    public DocumentBase ActiveExperiment
    {
      get
      {
        // The value is not cached; each read returns the category's current item at that moment.
        return ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem;
      }
    }

    /// <summary>
    /// Marks the view model as initialized once the microscope initialization state has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
    {
      // The handler detaches itself on its first call, so later state changes are ignored. A state
      // change in either direction marks the model as initialized.
      Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;

      this.IsInitialized = true;
    }

    private void Experiments_CurrentChanged(object sender, EventArgs e)
    {
      // Update the current ActiveExperiment
      OnPropertyChanged("ActiveExperiment");
    }
  }
}
