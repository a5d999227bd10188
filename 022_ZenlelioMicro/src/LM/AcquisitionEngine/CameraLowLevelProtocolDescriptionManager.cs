/*
 * Finds camera protocol description files through one shared manager, which reads a model-to-file
 * mapping from the machine-wide templates folder when it is constructed. GetCameraDescription
 * builds a key from the camera's model and, for Mtb adapters, its trigger setting. It returns a
 * cached description for that key, or calls LoadCameraDescription, which looks up the file name in
 * the mapping and initializes a new description from the templates folder. Every public operation
 * first clears LastError and sets it again on failure, so callers check for a null result and then
 * read LastError. A failed mapping load leaves the manager uninitialized, and its message is kept
 * so that later lookups report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Hardware;
using System.IO;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Components.Mtb;
using ConfigurationBase = Zenlelio.Micro.Devices.DeviceConfiguration;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Manager for loading and setup of CameraLowLevelProtocolDescription files
    /// </summary>
    public class CameraLowLevelProtocolDescriptionManager : LastErrorSupport
    {
        #region Singleton.
        /// <summary>
        /// Created on first access; the constructor has already tried to load the mapping, so the
        /// returned instance is uninitialized if the file was missing or could not be read.
        /// </summary>
        public static CameraLowLevelProtocolDescriptionManager Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new CameraLowLevelProtocolDescriptionManager();
                }
                return instance; 
            }
        }
        #endregion

        #region Fields
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraLowLevelProtocolDescriptionManager));
        private static CameraLowLevelProtocolDescriptionManager instance = null;
        /// <summary>
        /// Keyed by the model alone or by "model trigger", as built in GetCameraDescription; only
        /// successful loads are stored, so a camera that failed is tried again on each call.
        /// </summary>
        private Dictionary<string, CameraLowLevelProtocolDescription> loadedCameraDescriptions = new Dictionary<string, CameraLowLevelProtocolDescription>();
        /// <summary>
        /// Holds the message that lookups report while DescriptionMapping is null; it starts with a
        /// generic text, is replaced by the actual cause when a load fails, and is cleared once
        /// initialization succeeds.
        /// </summary>
        private string initializationError = "CameraLowLevelProtocolDescriptionManager is not initialized.";
        #endregion

        #region Constructor
        public CameraLowLevelProtocolDescriptionManager()
        {
            AutoInitialize();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the description mapping
        /// </summary>
        public CameraLowLevelProtocolDescriptionMapping DescriptionMapping { get; private set; }

        /// <summary>
        /// Returns true when initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return (DescriptionMapping != null); }
        }

        /// <summary>
        /// Gets the description mapping file path
        /// </summary>
        public string DescriptionMappingFilePath { get; private set; }

        /// <summary>
        /// Returns the templates folder
        /// </summary>
        public string TemplatesFolder
        {
            get
            {
                string folder = string.Empty;
                // Worked out again on every read, as the machine application-data folder followed
                // by Resources\ProtocolTemplates; the mapping file and all description files are
                // resolved relative to it.
                folder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), "Resources", "ProtocolTemplates");
                return folder;
            }
        }
#endregion
        #region Operations
        /// <summary>
        /// Tries to load the description mapping file located in the templates folder.
        /// </summary>
        public bool AutoInitialize()
        {
            ResetLastError();
            // Once a mapping is loaded, later calls skip reloading and just return true, so this
            // instance does not see a changed mapping file.
            if (!IsInitialized)
            {
                DescriptionMappingFilePath = Path.Combine(TemplatesFolder,"CameraDescriptionMapping.xml");
                if (File.Exists(DescriptionMappingFilePath) == true)
                {
                    try
                    {
                        DescriptionMapping = new CameraLowLevelProtocolDescriptionMapping().LoadFromXmlFile<CameraLowLevelProtocolDescriptionMapping>(DescriptionMappingFilePath);
                        log.DebugFormat("AutoInitialize(): Successfully loaded camera mapping file '{0}'", DescriptionMappingFilePath);
                    }
                    catch (Exception exception)
                    {
                        initializationError = "Caught exception while loading camera mapping file '" + DescriptionMappingFilePath + "': " + exception.Message;
                        log.Error("AutoInitialize(): " + initializationError);
                        LastError = initializationError;
                        // Keeps IsInitialized false, so LoadCameraDescription and
                        // GetCameraDescription report initializationError rather than use a partly
                        // loaded mapping.
                        DescriptionMapping = null;
                        return false;
                    }
                }
                else
                {
                    initializationError = "Can't find camera mapping file '" + DescriptionMappingFilePath + "'.";
                    LastError = initializationError;
                    log.Error("AutoInitialize(): " + initializationError);
                    return false;
                }
            }

            // Reached only when a mapping is present, whether it was loaded in this call or
            // earlier.
            initializationError = string.Empty;
            return true;
        }

        /// <summary>
        /// Returns the <see cref="CameraLowLevelProtocolDescription"/> associated to the specified cameraModel.
        /// </summary>    
        public CameraLowLevelProtocolDescription LoadCameraDescription(string cameraName, string triggerSetting)
        {
            CameraLowLevelProtocolDescription compoundName = null;
            ResetLastError();
            if (!IsInitialized)
            {
                LastError = initializationError;
                log.Error("LoadCameraDescription(" + cameraName + "):" + LastError);
                return null;
            }

            // The lookup uses the camera name alone, which must match a trimmed Model attribute
            // exactly; the trigger setting plays no part in choosing the file and is passed to
            // Initialize instead.
            string filename = DescriptionMapping.GetFilename(cameraName);
            if (string.IsNullOrEmpty(filename))
            {
                LastError = "Found no camera description for model '" + cameraName + "' in mapping file '" + DescriptionMappingFilePath + "'.";
                log.Error("LoadCameraDescription(" + cameraName + "):" + LastError);
                return null;
            }

            string path = Path.Combine(TemplatesFolder, filename);
            if (File.Exists(path))
            {
                try
                {
                    compoundName = new CameraLowLevelProtocolDescription();
                    // Initialize gets the templates folder as well as the file path; when it
                    // returns false, its own LastError is copied into this manager's message.
                    if (compoundName.Initialize(path, TemplatesFolder,triggerSetting))
                    {
                        log.DebugFormat("LoadCameraDescription(" + cameraName + "): Successfully loaded camera description file '" + path + "'");
                    }
                    else
                    {
                        LastError = "Failed to initialize description of camera '" + cameraName + "' from file '" + path + "' with error: '" + compoundName.LastError + "'.";
                        log.ErrorFormat("GetCameraDescription({0}): {1}.", cameraName, LastError);
                        compoundName = null;
                    }
                }
                catch (Exception exception)
                {
                    LastError = "Caught exception while loading description file '" + path + "' of camera '" + cameraName + "': " + exception.Message;
                    log.Error(LastError);
                    compoundName = null;
                }
            }
            else
            {
                LastError = "Can't find description file '" + path + "' of camera '" + cameraName + "'.";
                log.Error(LastError);
            }
            // Null on every failure path and a new object on success; this method neither reads
            // nor fills the cache.
            return compoundName;
        }

        /// <summary>
        /// Returns the <see cref="CameraLowLevelProtocolDescription"/> associated to the specified <paramref name="camera"/>.
        /// </summary>    
        public CameraLowLevelProtocolDescription GetCameraDescription(ICameraComponent camera)
        {
            CameraLowLevelProtocolDescription camDesc = null;
            ResetLastError();
            if (!IsInitialized)
            {
                log.Error("GetCameraDescription(): this is not initialized!");
                LastError = initializationError;
                return null;
            }

            // The cast is unguarded, so a configuration that is not a ConfigurationBase throws
            // InvalidCastException here.
            string cameraModel = ((ConfigurationBase)camera.Configuration).Model;
            string cameraAdapterInfo = string.Empty;
            // Only Mtb adapters with camera info supply a trigger setting; any other adapter
            // leaves it empty, and the model alone is used.
            if ((camera.CameraAdapter is MtbCameraAdapter) && ((camera.CameraAdapter as MtbCameraAdapter).CameraInfo != null))
            {
                cameraAdapterInfo = (camera.CameraAdapter as MtbCameraAdapter).CameraInfo.TriggerSetting;
            }

            // For example, model "A" with trigger "B" gives the key "A B", while an empty trigger
            // gives just "A", so the same model with different triggers is cached separately.
            string camDescID = cameraModel;
            if (string.IsNullOrEmpty(cameraAdapterInfo) == false)
            {
                camDescID = camDescID + " " + cameraAdapterInfo;
            }

            if (loadedCameraDescriptions.TryGetValue(camDescID, out camDesc) == false)
            {
                camDesc = LoadCameraDescription(cameraModel, cameraAdapterInfo);
                if (camDesc != null)
                {
                    loadedCameraDescriptions.Add(camDescID, camDesc);
                }
                else
                {
                    // Covers a null result that left no message, so after a failure LastError
                    // always holds a reason.
                    if (string.IsNullOrEmpty(LastError) == true)
                    {
                        LastError = "Failed to laod camera description file of camera '" + cameraModel + "'!";
                    }
                    log.ErrorFormat("GetCameraDescription({0}): {1}.", cameraModel, LastError);
                    camDesc = null;
                }
            }

            return camDesc;
        }

        #endregion
    }
}
