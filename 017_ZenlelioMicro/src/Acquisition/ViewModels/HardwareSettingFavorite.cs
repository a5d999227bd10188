/*
 * Holds the data behind one favorite button: its caption, its color, the text-color flag and the
 * paths of a hardware setting and a camera setting. Every property raises change notification only
 * when its value really changes, and the button's bindings rely on this. Setting the camera
 * setting path also reads the camera model and location from that file. Execute hands both paths
 * to the device manager, which applies them.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using Zenlelio.Micro.Devices;
    using System.Windows.Media;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Document;
    using System.IO;

    /// <summary>The <see cref="HardwareSettingFavorite"/> class represents one button in the <see cref="HardwareSettingFavoritesView"/>.</summary>
    public class HardwareSettingFavorite : BindableObject
    {
        /// <summary>Backing store of <see cref="Name"/></summary>
        string name;
        /// <summary>Backing store of <see cref="HardwareSettingReference"/></summary>
        string hardwareSettingReference;
        /// <summary>Backing store of <see cref="CameraSettingReference"/></summary>
        string cameraSettingReference;
        /// <summary>Backing store of <see cref="Color"/></summary>
        Color color = Colors.Transparent;
        /// <summary>True, if the <see cref="Color"/> shall be used as text color in the button of the associated <see cref="HardwareSettingFavorite"/></summary>
        bool isTextColorEnabled;
        /// <summary>Backing store of <see cref="CameraModel"/></summary>
        string cameraModel;
        /// <summary>Backing store of <see cref="CameraLocation"/></summary>
        string cameraLocation;

        /// <summary>Initializes a new instance of the <see cref="HardwareSettingFavorite"/> class that represents one configurable button setup.</summary>
        /// <param name="name"><see cref="Name"/></param>
        /// <param name="hardwareSettingReference"><see cref="HardwareSettingReference"/></param>
        /// <param name="cameraSettingReference"><see cref="CameraSettingReference"/></param>
        /// <param name="color"><see cref="Color"/></param>
        /// <param name="isTextColorEnabled"><see cref="IsTextColorEnabled"/></param>
        public HardwareSettingFavorite(string name, string hardwareSettingReference, string cameraSettingReference, Color color, bool isTextColorEnabled)
        {
            this.name = name;
            this.hardwareSettingReference = hardwareSettingReference;
            // Assigned through the property rather than the field so that SetCameraIdFromSetting
            // runs and fills CameraModel and CameraLocation. The setter only acts on a change from
            // the initial null, so passing null leaves both camera values null, while passing an
            // empty string sets them to empty strings.
            this.CameraSettingReference = cameraSettingReference;
            this.color = color;
            this.isTextColorEnabled = isTextColorEnabled;
        }

        /// <summary>Gets or sets the text to be shown as the button caption.</summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (value != this.name)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>Gets or sets the hardware setting document reference.</summary>
        public string HardwareSettingReference
        {
            get
            {
                return this.hardwareSettingReference;
            }

            set
            {
                if (value != this.hardwareSettingReference)
                {
                    this.hardwareSettingReference = value;
                    this.OnPropertyChanged("HardwareSettingReference");
                }
            }
        }

        /// <summary>Gets or sets the camera setting document reference.</summary>
        public string CameraSettingReference
        {
            get
            {
                return this.cameraSettingReference;
            }

            set
            {
                if (value != this.cameraSettingReference)
                {
                    this.cameraSettingReference = value;
                    this.OnPropertyChanged("CameraSettingReference");
                    // Runs after the notification for the path itself, so the model and location
                    // notifications follow it. Any set to a different path, an empty one included,
                    // refreshes them.
                    this.SetCameraIdFromSetting();
                }
            }
        }

        /// <summary>Gets or sets the camera model.</summary>
        public string CameraModel
        {
            get
            {
                return this.cameraModel;
            }

            // The setter is private because the camera values come only from the camera setting
            // file and cannot be set from outside.
            private set
            {
                if (value != this.cameraModel)
                {
                    this.cameraModel = value;
                    this.OnPropertyChanged("CameraModel");
                }
            }
        }

        /// <summary>Gets or sets the camera location.</summary>
        public string CameraLocation
        {
            get
            {
                return this.cameraLocation;
            }

            private set
            {
                if (value != this.cameraLocation)
                {
                    this.cameraLocation = value;
                    this.OnPropertyChanged("CameraLocation");
                }
            }
        }

        /// <summary>Gets or sets the color to be used in the button of the associated <see cref="HardwareSettingFavorite"/>.</summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                if (value != this.color)
                {
                    this.color = value;
                    this.OnPropertyChanged("Color");
                }
            }
        }

        /// <summary>Gets or sets a flag indicating whether to use the <see cref="Color"/> as text color.</summary>
        public bool IsTextColorEnabled
        {
            get
            {
                return this.isTextColorEnabled;
            }

            set
            {
                if (value != this.isTextColorEnabled)
                {
                    this.isTextColorEnabled = value;
                    this.OnPropertyChanged("IsTextColorEnabled");
                }
            }
        }

        /// <summary>Triggers the execution of the <see cref="HardwareSettingFavorite.HardwareSettingReference"/> and the <see cref="HardwareSettingFavorite.CameraSettingReference"/></summary>
        public void Execute()
        {
            // Both paths are passed as they are. After a load, any path that named no installed
            // document has already been reset to an empty string by the manager.
            Devices.DeviceManager.Instance.ApplySettings(this.HardwareSettingReference, this.CameraSettingReference);
        }

        /// <summary>Sets the camera id by using the <see cref="CameraSettingReference"/>.</summary>
        private void SetCameraIdFromSetting()
        {
            // Take care of special cases
            if (string.IsNullOrEmpty(this.cameraSettingReference))
            {
                // For a null or empty path, the camera values are cleared rather than left over
                // from a previous setting.
                this.CameraModel = string.Empty;
                this.CameraLocation = string.Empty;
                return;
            }

            // Load the camera settings if the file exists
            CameraSetting cameraSetting = null;
            // A path to a file that doesn't exist is treated like no setting: cameraSetting stays
            // null and both values become empty below.
            if (File.Exists(this.cameraSettingReference))
            {
                cameraSetting = new CameraSetting();
                // Set before Open so that it applies to the loading of this file.
                cameraSetting.AllowEnhancedOpen = false;
                // No exception is caught here, so a failure while opening propagates out of the
                // CameraSettingReference setter, and through it out of the constructor.
                cameraSetting.Open(this.CameraSettingReference);
            }

            // Take care of correctly loaded camera settings or assume default settings
            if (cameraSetting != null)
            {
                // Only the "Camera 1" section is read, with an empty string passed as the fallback
                // value for both Model and Location.
                this.CameraModel = cameraSetting.SettingsToSave.GetValue("Camera 1", "Model", string.Empty);
                this.CameraLocation = cameraSetting.SettingsToSave.GetValue("Camera 1", "Location", string.Empty);
            }
            else
            {
                this.CameraModel = string.Empty;
                this.CameraLocation = string.Empty;
            }
        }
    }
}
