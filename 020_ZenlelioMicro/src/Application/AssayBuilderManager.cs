/*
 * Detects whether the external analysis application is installed, loads a client library from this
 * assembly's folder and drives its GUI client type entirely through reflection. The constructor
 * runs once, reached through the lazily created Instance, and checks the registry, the executable
 * and the library. Callers then set the call mode and the five license flags before calling
 * StartAssayBuilder. StartAssayBuilder builds the license list, closes the current image document,
 * lets Initialize create or reuse the client, and for plate modes hands the document's folder to
 * SendPlate. Both helpers retry up to ten times, 200 ms apart, and report failure only by leaving
 * objGUIClient null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using Microsoft.Win32;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// Class that loads Thermo.Clients.dll if ASSAYBuilder is installed and stores a referecne to it.
    /// </summary>
    public class AssayBuilderManager
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(AssayBuilderManager));

        /// <summary>
        /// Backing field for Instance; it is set on first access and never reset by this class, so
        /// the constructor's checks run only once.
        /// </summary>
        private static AssayBuilderManager instance;

        /// <summary>
        /// The five license flags are read only when StartAssayBuilder builds its license list, so
        /// they must be set before each start.
        /// </summary>
        private bool isLicensedCellCycleAnalyst;
        private bool isLicensedMembraneAnalyst;
        private bool isLicensedMorphologyAnalyst;
        private bool isLicensedMotilityAnalyst;
        private bool isLicensedPhysiologyAnalyst;

        /// <summary>
        /// Loaded once by the constructor; Initialize reads the GUI client type from it.
        /// </summary>
        private Assembly thermoClientsAssembly;
        private Type externalGUIClient; 
        /// <summary>
        /// The client instance that the three cached methods are invoked on; null means no usable
        /// connection, and every failure path in Initialize and SendPlate resets it so that a later
        /// start builds a new one.
        /// </summary>
        private object objGUIClient;
        /// <summary>
        /// Filled by Initialize whenever it creates a new client instance; Disconnect clears only
        /// the disconnect method.
        /// </summary>
        private MethodInfo guiClientInitialize;
        private MethodInfo guiClientDisconnect;
        private MethodInfo guiClientSendPlate;

        private bool isAssayBuilderInstalled = true;
        /// <summary>
        /// With None, StartAssayBuilder returns at once, so a mode must be set first.
        /// </summary>
        private ServiceCallMode assayBuilderCallMode = ServiceCallMode.None;

        /// <summary>
        /// Modes for the SendPlate service call.
        /// </summary>
        public enum ServiceCallMode
        {
            /// <summary>
            /// No service call mode is selected.
            /// </summary>
            None                = -1,
            /// <summary>
            /// ASSAYBuilder shall start in protocol development mode.
            /// </summary>
            ProtocolDevelopment = 0,
            /// <summary>
            /// ASSAYBuilder shall start and send related _C00_F00 directory to ASSAYMaster.
            /// </summary>
            SendImage           = 1,
            /// <summary>
            /// ASSAYBuilder shall start in view mode.
            /// </summary>
            View                = 2,
            /// <summary>
            /// Only start the application.
            /// </summary>
            StartOnly           = 3
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AssayBuilderManager()
        {
            // Starts as not installed and turns true only when the executable is found; any
            // exception below clears it again.
            isAssayBuilderInstalled = false;
            try
            {
                // The plain path under HKLM is tried first and the Wow6432Node path second, so an
                // installation registered under either is found.
                RegistryKey regKeyAssayBuilder = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Thermo\Cellomics\ASSAYbuilder");
                if (regKeyAssayBuilder == null)
                {
                    log.Info("RegistrySubKey SOFTWARE\\Thermo\\Cellomics\\ASSAYbuilder not found.");
                    regKeyAssayBuilder = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Thermo\Cellomics\ASSAYbuilder");
                }
                if (regKeyAssayBuilder != null)
                {
                    string assayBuilderPath = regKeyAssayBuilder.GetValue("InstallPath") as string;
                    regKeyAssayBuilder.Close();
                    if (assayBuilderPath != null)
                    {
                        // InstallPath must name a folder that contains the executable; a key whose
                        // folder lacks it counts as not installed.
                        isAssayBuilderInstalled = File.Exists(Path.Combine(assayBuilderPath, "ASSAYbuilder.exe"));
                        if (isAssayBuilderInstalled)
                        {
                            // The client library is loaded from this assembly's own folder, not
                            // from the install path.
                            string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            string thermoDllPath  = Path.Combine(executablePath, "Thermo.Clients.dll");
                            // Assembly.LoadFile throws if the file is missing, and the catch below
                            // then clears the installed flag.
                            thermoClientsAssembly = Assembly.LoadFile(thermoDllPath);

                            if (thermoClientsAssembly == null)
                            {
                                isAssayBuilderInstalled = false;
                                log.Error("Late binding of " + thermoDllPath + " failed.");
                            }
                            else
                            {
                                log.Info("Late binding of " + thermoDllPath + " successful.");
                            }
                        }
                        else
                        {
                            log.Error("ASSAYbuilder.exe not found in directory " + assayBuilderPath);
                        }
                    }
                    else
                    {
                        log.Error("RegistryValue InstallPath not found. Wrong ASSAYBuilder installation.");
                    }
                }
                else
                {
                    log.Info("RegistrySubKey SOFTWARE\\Wow6432Node\\Thermo\\Cellomics\\ASSAYbuilder not found. ASSAYBuilder is not installed.");
                }
            }
            catch (Exception e)
            {
                isAssayBuilderInstalled = false;
                log.Error("Initialisation failed: " + e.Message);
            }
        }

        /// <summary>
        /// Dtor
        /// </summary>
        ~AssayBuilderManager()
        {
            // Disconnect swallows invocation errors, so it is harmless when the client connection
            // is already closed.
            Disconnect();
            objGUIClient = null;
            thermoClientsAssembly = null;
        }

        /// <summary>
        /// Gets the singleton instance of this class. If it doesn't exist yet, it is created.
        /// </summary>
        public static AssayBuilderManager Instance
        {
            get
            {
                // First access runs the constructor with its registry and file checks.
                if (instance == null)
                {
                    instance = new AssayBuilderManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets whether ASSAYBuilder is installed on this system.
        /// </summary>
        public bool IsAssayBuilderInstalled
        {
            get
            {
                return isAssayBuilderInstalled;
            }
        }

        /// <summary>
        /// Gets whether ASSAYBuilder is running.
        /// </summary>
        public bool IsAssayBuilderRunning
        {
            get
            {
                // Without a client instance this reports not running even if a matching process
                // exists, which makes Initialize build a new client.
                if (objGUIClient == null)
                {
                    return false;
                }

                // The ASSAYBuilder could probably also be closed by the user
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    // The match is a case-insensitive prefix on the process name, so any process
                    // whose name begins with the prefix counts.
                    if (process.ProcessName.ToLower().StartsWith(@"assaybuilder"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the ASSAYBuilder call mode.
        /// </summary>
        public ServiceCallMode AssayBuilderCallMode
        {
            get
            {
                return assayBuilderCallMode;
            }
            set
            {
                assayBuilderCallMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether Cell Cycle Analyst module is licensed.
        /// </summary>
        public bool IsLicensedCellCycleAnalyst
        {
            get
            {
                return isLicensedCellCycleAnalyst;
            }
            set
            {
                isLicensedCellCycleAnalyst = value;
            }
        }

        /// <summary>
        /// Gets or sets whether Membrane Analyst module is licensed.
        /// </summary>
        public bool IsLicensedMembraneAnalyst
        {
            get
            {
                return isLicensedMembraneAnalyst;
            }
            set
            {
                isLicensedMembraneAnalyst = value;
            }
        }

        /// <summary>
        /// Gets or sets whether Morphology Analyst module is licensed.
        /// </summary>
        public bool IsLicensedMorphologyAnalyst
        {
            get
            {
                return isLicensedMorphologyAnalyst;
            }
            set
            {
                isLicensedMorphologyAnalyst = value;
            }
        }

        /// <summary>
        /// Gets or sets whether Motility Analyst module is licensed.
        /// </summary>
        public bool IsLicensedMotilityAnalyst
        {
            get
            {
                return isLicensedMotilityAnalyst;
            }
            set
            {
                isLicensedMotilityAnalyst = value;
            }
        }

        /// <summary>
        /// Gets or sets whether Physiology Analyst module is licensed.
        /// </summary>
        public bool IsLicensedPhysiologyAnalyst
        {
            get
            {
                return isLicensedPhysiologyAnalyst;
            }
            set
            {
                isLicensedPhysiologyAnalyst = value;
            }
        }

        /// <summary>
        /// Disconnect the communication with ASSAYBuilder.
        /// </summary>
        public void Disconnect()
        {
            // Both the method and the instance are required; since both are cleared below, a
            // second call invokes nothing.
            if (guiClientDisconnect != null && objGUIClient != null)
            {
                try
                {
                    guiClientDisconnect.Invoke(objGUIClient, null);
                }
                catch
                {
                    // Happens in normal operation if connection of objGUIClient is closed.
                }
            }
            // Clearing these makes IsAssayBuilderRunning return false, so the next Initialize
            // creates a new client instead of reusing this one.
            guiClientDisconnect = null;
            objGUIClient        = null;
        }

        /// <summary>
        /// Starts ASSAYBuilder
        /// </summary>
        public void StartAssayBuilder()
        {
            // Without a mode set nothing is started and no exception is raised.
            if (assayBuilderCallMode == ServiceCallMode.None)
            {
                return;
            }

            // ASSAYBuilder can't start without a valid license.
            // UIServer knows about HCS licenses, so it has to tell ASSAYBuilder about them.
            string licenses = "AssayBuilder";
            // The list always holds the base entry and appends each licensed module as a
            // comma-separated name; e.g. with only morphology and physiology licensed it ends in
            // ", MorphologyAnalyst, PhysiologyAnalyst".
            if (isLicensedCellCycleAnalyst)
            {
                licenses += ", CellCycleAnalyst";
            }
            if (isLicensedMembraneAnalyst)
            {
                licenses += ", MembraneAnalyst";
            }
            if (isLicensedMorphologyAnalyst)
            {
                licenses += ", MorphologyAnalyst";
            }
            if (isLicensedMotilityAnalyst)
            {
                licenses += ", MotilityAnalyst";
            }
            if (isLicensedPhysiologyAnalyst)
            {
                licenses += ", PhysiologyAnalyst";
            }

            // ASSAYBuilder can only work with properly saved _C00_F00 directories of _PXXXX_MXXXX plates.
            // Therefore the current image document has to be closed.
            bool reopenLater = false;
            // Only a current document of type Image is handled; other document types stay open and
            // no folder is sent for them.
            Zenlelio.Micro.Document.DocumentBase currentImageDocument = DocumentContainerArea.Instance.CurrentDocument;
            if (currentImageDocument != null && currentImageDocument.DocumentType == "Image")
            {
                // The extension test is case-insensitive and throws before anything is closed or
                // started; the view model replaces this message with a localized hint.
                if (!currentImageDocument.Name.ToLower().EndsWith(".zvi"))
                {
                    log.Info("ASSAYBuilder can only work with saved ZVI files.");
                    throw new FileFormatException("ASSAYBuilder can only work with saved ZVI files.");
                }
                // The document is closed before the client is initialized; reopenLater only marks
                // that its folder is to be sent, since nothing in this method reopens it.
                DocumentContainerArea.Instance.CloseItem(currentImageDocument);
                reopenLater = true;
            }

            // ASSAYBuilder only uses 1 Plate document,
            // and only 1 Plate document is allowed to be open in ZEN (admissibility, not technical issue).
            // Therefore multiple shall be avoided. 
            if (AssayBuilderCallMode == ServiceCallMode.StartOnly)
            {
                // In StartOnly mode any existing client is dropped so Initialize creates a fresh
                // one rather than reusing the current connection.
                Disconnect();
            }

            // Initialize never throws for a failed start; it leaves objGUIClient null, which the
            // check below turns into an exception.
            Initialize(licenses);
            if (objGUIClient == null)
            {
                log.Error("ASSAYBuilder can not start for an unknown reason.");
                throw new ApplicationException("ASSAYBuilder can not start for an unknown reason.");
            }

            // A folder is sent only when an image document was closed above and the mode is
            // ProtocolDevelopment, SendImage or View.
            if (reopenLater && AssayBuilderCallMode != ServiceCallMode.StartOnly)
            {
                // The document's file directory plus a trailing backslash is sent; e.g. a file in
                // C:\data\plate1 gives "C:\data\plate1\".
                SendPlate(AssayBuilderCallMode, currentImageDocument.FileInfo.DirectoryName + @"\");         // e.g. AssayMaster project or _P0100_M0001

                // The first trial to load the _C00_F00 folder might already fail,
                // because IOCONTROL has not closed the plate...(1st trial: access exception, 2nd trial: Gs18::taskplate:: Plate in use Step S23)
                if (objGUIClient == null)
                {
                    log.Error("ASSAYBuilder can not work with image for an unknown reason.");
                    throw new ApplicationException("ASSAYBuilder can not work with image for an unknown reason.");
                }
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="licenses"></param>
        private void Initialize(string licenses)
        {
            // Up to ten passes with 200 ms pauses, so about two seconds of sleeping at most. Each
            // pass creates a client only when none is seen running, then invokes Initialize with
            // the license list. Success or an already-initialized reply ends the loop; other
            // failures clear objGUIClient so the next pass re-creates it. After ten failures it
            // returns without an exception and with objGUIClient null.
            const int counter = 10;
            // The one-element array is reused: first it carries the config path to the client
            // constructor, then the license list to Initialize.
            object[] Param = new object[1];

            for (int i = 0; i < counter; i++)
            {
                try
                {
                    // When a client exists and a matching process runs, the cached instance and
                    // methods are reused and only Initialize is invoked again.
                    if (!IsAssayBuilderRunning)
                    {
                        FileInfo fileInfo = new FileInfo(GetType().Assembly.Location);
                        // The config file must lie beside this assembly; if it is missing, the
                        // general catch logs and retries, so all ten passes fail the same way.
                        string configPath = fileInfo.DirectoryName + @"\AssayBuilder.config";
                        if (!File.Exists(configPath))
                        {
                            log.Error("Can not find ASSAYBuilder config file:" + configPath);
                            throw new FileNotFoundException("Can not find ASSAYBuilder config file: " + configPath);
                        }

                        externalGUIClient = thermoClientsAssembly.GetType("Thermo.Clients.GUIClient");
                        if (externalGUIClient == null)
                        {
                            log.Error("Can not get Type from Thermo.Clients.GUIClient.");
                            throw new FileLoadException("Can not get Type from Thermo.Clients.GUIClient.");
                        }

                        Param[0]     = configPath;
                        // The client type is constructed with the config path as its only
                        // argument.
                        objGUIClient = Activator.CreateInstance(externalGUIClient, Param);
                        if (objGUIClient == null)
                        {
                            log.Error("Can not create instance of thermo.GUIClient.");
                            throw new FileLoadException("Can not create instance of thermo.GUIClient.");
                        }

                        guiClientInitialize = externalGUIClient.GetMethod("Initialize");
                        guiClientDisconnect = externalGUIClient.GetMethod("Disconnect");
                        guiClientSendPlate  = externalGUIClient.GetMethod("SendPlate");

                        // All three methods are required; if any is missing the instance is
                        // dropped and this pass fails.
                        if (guiClientInitialize == null || guiClientDisconnect == null || guiClientSendPlate == null)
                        {
                            objGUIClient = null;
                            throw new FileLoadException("ASSAYBuilder: At least one needed method missing in Thermo.Client.dll.");
                        }
                    }

                    Param[0] = licenses;
                    // Reflection wraps exceptions from the invoked method; the general catch
                    // searches ToString, which also holds the inner exception's message, to find
                    // the already-initialized case.
                    guiClientInitialize.Invoke(objGUIClient, Param);
                    break;
                }
                catch (CommunicationObjectFaultedException cofe)
                {
                    log.Error(cofe.Message);
                    objGUIClient = null;
                }
                catch (EndpointNotFoundException enfe)
                {
                    log.Error(enfe.Message);
                    objGUIClient = null;
                }
                catch (Exception e)
                {
                    // An already-initialized client counts as success: the loop ends and
                    // objGUIClient is kept.
                    if (e.ToString().Contains("GUI Client already initialized"))
                    {
                        log.Warn("GUI Client already initialized: " + e.Message);
                        break;
                    }
                    log.Warn("Try to restart AssayBuilder. Probably AssayBuilder was closed manually: " + e.Message);
                    objGUIClient = null;
                }
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// SendPlate
        /// </summary>
        /// <param name="modeType"></param>
        /// <param name="strDir"></param>
        private void SendPlate(ServiceCallMode modeType, string strDir)
        {
            // Without a client or the cached method nothing is sent and objGUIClient stays as it
            // is.
            if (objGUIClient == null || guiClientSendPlate == null)
            {
                return;
            }

            // Up to ten attempts 200 ms apart; each failure clears objGUIClient and a later success
            // restores it, which is how StartAssayBuilder learns that sending failed.
            const int counter = 10;
            object client = objGUIClient;
            for (int i = 0; i < counter; i++)
            {
                try
                {
                    // The mode is passed as the enum value together with the folder path.
                    object[] params_Renamed = { modeType, strDir };
                    guiClientSendPlate.Invoke(client, params_Renamed);
                    objGUIClient = client;
                    break;
                }
                catch (CommunicationObjectFaultedException cofe)
                {
                    log.Error(cofe.Message);
                    objGUIClient = null;
                }
                catch (EndpointNotFoundException enfe)
                {
                    log.Error(enfe.Message);
                    objGUIClient = null;
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    objGUIClient = null;
                }
                System.Threading.Thread.Sleep(200);
            }
        }
    }
}
