/*
 * Tracks whether VivaTome and ApoTome devices and a dual camera are present, for binding in the
 * left tool area. The constructor subscribes to microscope initialization changes and dual-camera
 * updates first, then reads the current state only if the microscope is already up, so no
 * transition is missed. Startup refreshes all three flags, shutdown clears them, and the setters
 * raise PropertyChanged only on real changes.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels {
  /// <summary>
  /// Datacontext for LeftToolArea.xaml.
  /// </summary>
  [DataContextEntry("LeftToolAreaViewModel")]
  public class LeftToolAreaViewModel : ViewModelBase {
    #region Fields

    private bool isVivaTomeAvailable;    
    private bool isApoTomeAvailable;
    private bool isDualCameraAvailable;

    private AcquisitionCommandHandlers acquisitionCommandHandlers;

    #endregion

    #region Constructors

    public LeftToolAreaViewModel () {
      MultiImagingDeviceHelper.Instance.PropertyChanged += MultiImagingDeviceHelper_PropertyChanged;

      DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;

      // If initialization finished before this view model existed, no event will come, so the
      // state is read now; otherwise the flags stay false until the event fires.
      if( DeviceManager.Instance.IsMicroscopeInitialized ) {
        Initialize();
      }

      // initialized acquistion command handlers when viewodel toolbox initialized
      acquisitionCommandHandlers = new AcquisitionCommandHandlers();
      acquisitionCommandHandlers.Initialize();
    }

    #endregion Constructors

    #region Properties

    public bool IsVivaTomeAvailable {
      get { return this.isVivaTomeAvailable; }
      set {
        if( this.isVivaTomeAvailable != value ) {
          this.isVivaTomeAvailable = value;
          OnPropertyChanged( "IsVivaTomeAvailable" );
        }
      }
    }    

      public bool IsApoTomeAvailable {
      get { return this.isApoTomeAvailable; }
      set {
        if( this.isApoTomeAvailable != value ) {
          this.isApoTomeAvailable = value;
          OnPropertyChanged( "IsApoTomeAvailable" );
        }
      }
    }

    public bool IsDualCameraAvailable {
      get { return this.isDualCameraAvailable; }
      set {
        if( this.isDualCameraAvailable != value ) {
          this.isDualCameraAvailable = value;
          OnPropertyChanged( "IsDualCameraAvailable" );
        }
      }
    }

    #endregion Properties

    #region Private Methods

    private void DeviceManager_MicroscopeInitializationStateChanged( object sender, EventArgs<bool> e ) {
      // True refreshes the flags from the devices; false clears all three.
      if( true == e.Data ) {
        Initialize();
      }
      else {
        Uninitialize();
      }
    }

    private void Initialize() {
      // A null Microscope.Instance short-circuits to false, so HasDevice is only called on an
      // existing instance.
      IsVivaTomeAvailable = null != Microscope.Instance && Microscope.Instance.HasDevice( "VivaTome" );
      IsApoTomeAvailable = null != Microscope.Instance && Microscope.Instance.HasDevice( "ApoTome" );
      IsDualCameraAvailable = MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;
    }

    private void Uninitialize() {
      IsVivaTomeAvailable = false;      
      IsApoTomeAvailable = false;
      IsDualCameraAvailable = false;
    }

    private void MultiImagingDeviceHelper_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
      // Only the dual-camera property is mirrored; other notifications from the helper are
      // ignored.
      if( e.PropertyName == "IsDualCameraAvailable" ) {
        IsDualCameraAvailable = MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;
      }
    }

    #endregion Private Methods
  }
}
