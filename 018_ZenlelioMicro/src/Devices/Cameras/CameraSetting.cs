/*
 * Keeps named camera settings files (.czcs) under the Camera Settings application folder and moves
 * parameter values between those files and a main camera plus an optional slave camera. The
 * collection hands its current camera to every new and existing setting. A setting reads its file
 * into an InitializationSettingsService in OpenCore, picks the Camera 1 or Camera 2 section by
 * camera model, and fills Parameters and ParametersSlave. Apply then writes these to the devices
 * and IsEqual compares them with the devices. SaveCore writes either the devices' current values
 * or, for the default settings file, their extra default values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// Represents a collection of <see cref="CameraSetting"/>objects. 
    /// </summary>
    [Zenlelio.Micro.Reflection.PlugIn(typeof(Zenlelio.Micro.Document.IDocumentCollection))]
    public class CameraSettingCollection : DocumentCollection<CameraSetting>
    {
        public const string SubFolder = "Camera Settings";

        #region Initialization and disposal
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraSettingCollection"/> class.
        /// </summary>
        public CameraSettingCollection() : base("CameraSetting", SubFolder) { }
        #endregion

        protected override CameraSetting CreateNewItemCore()
        {
            // The new setting is bound to the camera currently set on the collection, which may
            // still be null.
            return new CameraSetting() { CameraDevice = this.camera};
        }

        //  Settings of camera
        #region camera
        public Camera cam;
        /// <summary>
        /// Setting the camera also rebinds every existing item, so the items in the collection
        /// point at the same device.
        /// </summary>
        public Camera camera
        {
            set
            {
                this.cam = value;
                for (int i = 0; i < Items.Count; i++)
                {
                    this.Items[i].CameraDevice = value;
                }
            }
            get
            {
                return this.cam;
            }
        }
        #endregion

        // Returned the supporting file extensions for the document.
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { CameraSetting.Extension };
        }

        // Returned the supporting file extensions for the document.
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { CameraSetting.Extension };
        }
    }

    /// <summary>
    /// Represents a CameraSetting.
    /// </summary>
    public class CameraSetting : DocumentBase
    {
        public static readonly string Extension = ".czcs";
        private const string InitialFilename = "Initial settings.czcs";
        private const string DefaultSettingsFilename = "Default.czcs";

        private Zenlelio.Micro.InitializationSettingsService settingsToSave;

        /// <summary>
        /// Gets the file path of the Initial settings file.
        /// </summary>
        public static string InitialFullFilename
        {
            get
            {
                // Resolves to the application settings folder, then the Camera Settings subfolder,
                // then Initial settings.czcs.
                return Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings), CameraSettingCollection.SubFolder, InitialFilename);
            }
        }

        /// <summary>
        /// Gets the file path of the default settings file.
        /// </summary>
        public static string DefaultSettingsFullFilename
        {
            get
            {
                // SaveCore compares fileName with this path by exact string equality to decide
                // whether default values are written.
                return Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings), CameraSettingCollection.SubFolder, DefaultSettingsFilename);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraSetting"/> class.
        /// </summary>
        public CameraSetting() : base("CameraSetting") { }

        /// <summary>
        /// Gets or sets the Camera device which is bound to the camera setting.
        /// </summary>
        public Camera CameraDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enhanced data is loaded if the settings file is opened.
        /// </summary>
        private bool allowEnhancedOpen = true;
        public bool AllowEnhancedOpen
        {
            get { return this.allowEnhancedOpen; }
            set { this.allowEnhancedOpen = value; }
        }

        /// <summary>
        /// Gets the service to save data to a settings file.
        /// </summary>
        public Zenlelio.Micro.InitializationSettingsService SettingsToSave
        {
            get { return this.settingsToSave; }
        }

        /// <summary>
        /// Gets or sets the parameters of the open settings file
        /// </summary>
        protected ParameterCollection Parameters { get; set; }

        /// <summary>
        /// Gets or sets the parameters for slave camera of the open settings file
        /// </summary>
        protected ParameterCollection ParametersSlave { get; set; }

        /// <summary>
        /// Apply the settings to the camera device.
        /// </summary>
        public void Apply()
        {
            // Synchronization is turned off while both cameras are written and turned back on only
            // if it was on before, so an unsynchronized pair stays unsynchronized.
            bool isSynchronized = this.CameraDevice.IsSynchronized;
            this.CameraDevice.IsSynchronized = false;
            // Parameters must have been filled by OpenCore or SetParameters. ParametersSlave is
            // needed only when a slave camera exists, because ApplyInternal returns at once for a
            // null camera.
            ApplyInternal(this.Parameters, this.CameraDevice);
            ApplyInternal(this.ParametersSlave, this.CameraDevice.slaveCamera);
            if (isSynchronized)
            {
                this.CameraDevice.IsSynchronized = true;
            }
        }

        /// <summary>
        /// Sets the current parameters.
        /// </summary>
        /// <param name="p"></param>
        public void SetParameters(ParameterCollection p)
        {
            this.Parameters = p.Clone();
        }

        /// <summary>
        /// Sets the current parameters for the slave camera.
        /// </summary>
        /// <param name="p"></param>
        public void SetParametersSlave(ParameterCollection p)
        {
            this.ParametersSlave = p.Clone();
        }

        /// <summary>
        /// Empty the current parameters.
        /// </summary>
        public void ClearParameters()
        {
            // Both collections must exist. ParametersSlave is filled only by SetParametersSlave,
            // or by OpenCore when a slave camera is present.
            this.Parameters.Clear();
            this.ParametersSlave.Clear();
        }

        /// <summary>
        /// Checks if the current camera settings are equal to the settings in the document.
        /// </summary>
        /// <returns>True if the current parameters are equal to the parameters in the document.</returns>
        public bool IsEqual()
        {
            bool equalMain = IsEqualInternal(this.CameraDevice, this.Parameters);
            bool equalSecondary = true;
            // Without a slave camera, only the main camera decides the result.
            if (this.CameraDevice.slaveCamera != null)
            {
                equalSecondary = IsEqualInternal(this.CameraDevice.slaveCamera, this.ParametersSlave);
            }
            return (equalMain && equalSecondary);
        }

        /// <summary>
        /// Saves the document to the specified file.
        /// </summary>
        /// <param name="fileName">The file path of the document.</param>
        /// <param name="saveCopy">Optionally, a value whether the document should be saved to the specified file not as associated a file.</param>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // A fresh service is filled from the target file, the camera sections are written into
            // it, and the whole is saved back.
            this.settingsToSave = new Zenlelio.Micro.InitializationSettingsService();
            this.settingsToSave.Load(fileName, false);
            // Only an exact path match with DefaultSettingsFullFilename switches SaveInternal to
            // default values; a differently written path to the same file saves actual values.
            SaveInternal(this.CameraDevice, "Camera 1", (fileName == CameraSetting.DefaultSettingsFullFilename));
            if (this.CameraDevice.slaveCamera != null)
            {
                // On save the slave always goes to the Camera 2 section and the main camera to
                // Camera 1, whereas OpenCore picks sections by model.
                SaveInternal(this.CameraDevice.slaveCamera, "Camera 2", (fileName == CameraSetting.DefaultSettingsFullFilename));
            }
            this.settingsToSave.Save(fileName);
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            // The comparison ignores case, so "Scan.CZCS" is accepted and "Scan.xml" is not.
            return (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Opens the specified document file.
        /// </summary>
        /// <param name="fileName">The file path of the document to open.</param>
        /// <param name="readOnly">A value indicating whether the document is read-only.</param>
        /// <param name="loadOnDemand">A value indicating whether the document data should be loaded on demand.</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // The file is always read, even when enhanced open is off; in that case Parameters and
            // ParametersSlave keep their previous values.
            this.settingsToSave = new Zenlelio.Micro.InitializationSettingsService();
            this.settingsToSave.Load(fileName, false);

            if (!this.AllowEnhancedOpen)
                return;

            if (this.CameraDevice != null)
            {
                string value;
                ParameterCollection p = new ParameterCollection();
                // Passing null as the other camera's section makes GetCameraID choose Camera 1
                // when no model matches.
                string camera = GetCameraID(this.CameraDevice, null);
                ParameterCollection devParameters = this.CameraDevice.TargetParameterGroup.Find(this.CameraDevice.ComponentId);
                // Only parameter names the device knows are looked up, and only those the file
                // contains end up in the collection; other entries in the file are ignored.
                foreach (Parameter n in devParameters)
                {
                    value = this.settingsToSave.GetValue(camera, n.Name, null);
                    if (value != null)
                    {
                        p.Add(new Parameter(n.Name, value));
                    }
                }
                this.Parameters = p.Clone();

                if (this.CameraDevice.slaveCamera != null)
                {
                    p = new ParameterCollection();
                    // The main camera's section is passed in, so a slave whose model matches
                    // neither section takes the other one.
                    string slave = GetCameraID(this.CameraDevice.slaveCamera, camera);
                    // The slave section is read using the main device's parameter names.
                    foreach (Parameter n in devParameters)
                    {
                        value = this.settingsToSave.GetValue(slave, n.Name, null);
                        if (value != null)
                        {
                            p.Add(new Parameter(n.Name, value));
                        }
                    }
                    this.ParametersSlave = p.Clone();
                }
            }
        }

        /// <summary>
        /// Applies the specified parameters to a specified camera device.
        /// </summary>
        /// <param name="theParameters">The parameters.</param>
        /// <param name="cameraDevice">A <see cref="Camera"/> object.</param>
        private void ApplyInternal(ParameterCollection theParameters, Camera cameraDevice)
        {
            if (cameraDevice != null)
            {
                Parameter newParameter;
                ParameterCollection parameters = cameraDevice.TargetParameterGroup.Find(cameraDevice.ComponentId);
                foreach (Parameter parameter in parameters)
                {
                    newParameter = theParameters.Find(parameter.Name);
                    // Names containing a dot and read-only parameters are never written;
                    // parameters missing from theParameters keep their current values.
                    if (newParameter != null && !parameter.Name.Contains(".") && !parameter.IsReadOnly)
                    {
                        parameter.SetValue(newParameter.Value);
                    }
                }
                // Called once after all values are set, whether or not any value changed.
                cameraDevice.Apply();
            }
        }

        /// <summary>
        /// Saves the settings of a specified camera device.
        /// </summary>
        /// <param name="cameraDevice"></param>
        /// <param name="id"></param>
        /// <param name="defaultParameter"></param>
        private void SaveInternal(Camera cameraDevice, string id, bool defaultParameter)
        {
            if (cameraDevice != null)
            {
                // Model is the value GetCameraID later matches on to find this section when the
                // file is opened.
                this.settingsToSave.SetValue(id, "Model", cameraDevice.Configuration.Model);
                this.settingsToSave.SetValue(id, "Location", cameraDevice.ComponentId.Primary);
            }

            // cameraDevice is dereferenced in both branches below, so callers pass a non-null
            // device; the null check above guards only Model and Location.
            if (!defaultParameter)
            {
                foreach (Parameter parameter in cameraDevice.actualParameters)
                {
                    // Actual values come from actualParameters, filtered by the same dot and
                    // read-only rules that Apply uses.
                    if (!parameter.IsReadOnly && !parameter.Name.Contains("."))
                    {
                        this.settingsToSave.SetValue(id, parameter.Name, parameter.Value);
                    }
                }
            }
            else
            {
                ParameterCollection parameters = cameraDevice.TargetParameterGroup.Find(cameraDevice.ComponentId);
                foreach (Parameter parameter in parameters)
                {
                    // Only parameters that have an extra default value and are not marked
                    // SearchInvisible are written, so a default file can hold fewer entries than a
                    // normal one.
                    if (!parameter.Name.Contains(".") && !parameter.IsReadOnly && cameraDevice.HasExtraParameterDefaultValue(parameter.Name) && cameraDevice.GetExtraParameterGuiHint(parameter.Name) != GuiHintType.SearchInvisible)
                    {
                        this.settingsToSave.SetValue(id, parameter.Name, cameraDevice.GetExtraParameterDefaultValue(parameter.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the camera ID in the settings file for the specified camera device.
        /// </summary>
        /// <param name="cameraDevice">The camera device.</param>
        /// <param name="camera1String">The camera ID already used by the other camera device, or null.</param>
        /// <returns>The camera ID.</returns>
        private string GetCameraID(Camera cameraDevice, string camera1String)
        {
            string camera = null;
            string cameraModel1 = this.settingsToSave.GetValue("Camera 1", "Model", null);
            string cameraModel2 = this.settingsToSave.GetValue("Camera 2", "Model", null);
            // The Camera 2 check runs second, so when both sections have this model, Camera 2
            // wins.
            if (cameraModel1 == cameraDevice.Configuration.Model)
            {
                camera = "Camera 1";
            }
            if (cameraModel2 == cameraDevice.Configuration.Model)
            {
                camera = "Camera 2";
            }
            // With no model match and no Camera 2 model in the file, Camera 1 is used; otherwise
            // the section not taken by the other camera is chosen. Example: with file models X and
            // Y, a main camera of model Z gets Camera 1, and a slave of model W, given "Camera 1",
            // gets Camera 2.
            if (camera == null)
            {
                if (cameraModel2 == null)
                {
                    camera = "Camera 1";
                }
                else
                {
                    if (camera1String == "Camera 1")
                    {
                        camera = "Camera 2";
                    }
                    else
                    {
                        camera = "Camera 1";
                    }
                }
            }
            return camera;
        }

        /// <summary>
        /// Returns false at the first writable device parameter without a dot whose value differs
        /// from the stored one. The lookup result is dereferenced directly, so every such device
        /// parameter needs an entry in parameters.
        /// </summary>
        private bool IsEqualInternal(Camera cameraDevice, ParameterCollection parameters)
        {
            Parameter actualParameter;
            ParameterCollection deviceParameters = cameraDevice.TargetParameterGroup.Find(cameraDevice.ComponentId);
            foreach (Parameter deviceParameter in deviceParameters)
            {
                actualParameter = parameters.Find(deviceParameter.Name);
                if (!deviceParameter.Name.Contains(".") && !deviceParameter.IsReadOnly && deviceParameter.Value != actualParameter.Value)
                    return false;
            }
            return true;
        }
    }    
}
