/*
 * Backs the slide scanner screen and mostly forwards to the ScanManager singleton: it relays that
 * manager's property changes to the view and passes scan, door and wizard commands back to it. The
 * constructor runs a fixed sequence. It ensures a current scan profile and a set of naming rules,
 * seeds the storage location list, initializes against the microscope now or once it reports
 * ready, and adds the slide document once the scan manager is initialized. When the microscope is
 * absent, construction stops early, the scan manager stays null and the properties fall back to
 * fixed defaults. On application closing the chosen profile, storage location and naming rule go
 * back into InitializationSettings, where the next construction reads the profile and the storage
 * location.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Defines a model backing a group of controls in an MVVM pattern.
    /// </summary>
    [DataContextEntry("PolluxScanViewModel")]
    public class PolluxScanViewModel : ViewModelBase, IHardwareContextDelegate
    {
        #region Fields

        /// <summary>
        /// Assigned only after the microscope check in the constructor, so it stays null when no
        /// microscope exists; most getters test it for null before use.
        /// </summary>
        private ScanManager scanManager;
        /// <summary>
        /// Set once the slide document has been added to DocumentContainerArea, either in the
        /// constructor or on the first IsInitialized change, so the document is added at most once
        /// per instance.
        /// </summary>
        private bool documentAdded;

        /// <summary>
        /// Represents the hardware context to control the hardware with in this view model.
        /// </summary>
        private HardwareContext hardwareContext;

        /// <summary>
        /// Represents the storage locations entries for pollux 
        /// </summary>
        private ObservableCollection<string> polluxStorageLocationListItems;


        /// <summary>
        /// Hardware index (tray position number) of the scanned tray
        /// </summary>
        private string trayPosition;

        /// <summary>
        /// Object type of the scanned tray
        /// </summary>
        private string typeFrame;

        /// <summary>
        /// Status of the scanned tray, e.g. Measuring, Measured
        /// </summary>
        private string frameStatus;
		
        #endregion
        
        #region c'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="PolluxScanViewModel"/> class.
        /// </summary>
        public PolluxScanViewModel()
        {
            // Subscribed before the microscope check, so the closing handler runs and saves
            // settings even when construction returns early with no scan manager.
            ApplicationContext.Current.OnClosing += Application_OnClosing;

            // don't do anything, if there is no microscope
            if (Microscope.Instance == null)
            {
                return;
            }

            // Ensures hardware initialization progress is under way before the profile and naming
            // rule loaders run.
            HardwareInitializationProgress.Instance.EnsureProgress();

            // Runs before LoadNamingRule and before any hardware setup, so a current scan profile
            // exists, when one can be found or created, by the time bindings first read
            // DefaultProfile.
            this.LoadScanProfile();
            this.LoadNamingRule();

            // Intialize storage locations list
            if(this.polluxStorageLocationListItems == null)
                this.polluxStorageLocationListItems = new ObservableCollection<string>();

            //DEFAULT LOCATION!
            this.polluxStorageLocationListItems.Add( InitializationSettings.Instance.GetValue("DocumentManager", "StorageLocation", ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupLocal)));

            // When the microscope is already initialized, setup runs at once; otherwise the
            // handler runs it later and unsubscribes itself, so Initialize runs once per instance
            // either way.
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                this.Initialize();
            }
            else
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
            }


            // When the scan manager is not yet initialized, the slide document is added later by
            // ScanManager_PropertyChanged on its first IsInitialized change.
            scanManager = ScanManager.Instance;
            if (scanManager.IsInitialized)
            {
                PolluxSlidesDocument doc = new PolluxSlidesDocument();

                // Add Document only if ScanManager is already initialized
                DocumentContainerArea.Instance.Add(doc);

                documentAdded = true;
            }

            // Registers this instance as the hardware context's delegate, so ActiveStateChanged
            // and CanReleaseTo below are its callbacks; the active context is refreshed only after
            // the Id is set.
            this.hardwareContext = new HardwareContext(false, this);
            this.hardwareContext.Id = "PolluxScan";
            HardwareContextViewModel.Instance.UpdateActiveContext();

            // Removing the handler before adding it keeps this instance from being subscribed
            // twice to the same event.
            scanManager.PropertyChanged -= this.ScanManager_PropertyChanged;
            scanManager.PropertyChanged += this.ScanManager_PropertyChanged;

            // The "as" cast leaves profiles null when the category is not a ScanProfileCollection,
            // and then no CurrentChanged handler is attached.
            ScanProfileCollection profiles = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles] as ScanProfileCollection;
            if (profiles != null)
            {
                profiles.CurrentChanged -= this.ScanProfiles_CurrentChanged;
                profiles.CurrentChanged += this.ScanProfiles_CurrentChanged;
            }
        }

        #endregion

        #region Properties

        #region Profiles

        /// <summary>
        /// Gets a list with all available groups (identified by their IDs) that have no access right to the slide scan profile.
        /// </summary>
        public List<long> GroupsWithNoSlideScanProfileAccess
        {
            // Returns the NoAccess group IDs when the "SlideScanProfile" category is defined;
            // otherwise a fresh empty list on each call, so additions to that list are not kept.
            get
            {
                if (GUIAccessRights.Instance.DocumentCategories.Contains("SlideScanProfile"))
                    return GUIAccessRights.Instance.DocumentCategories["SlideScanProfile"].NoAccess;
                return new List<long>();
            }
        }

        /// <summary>
        /// Gets a list with all available groups (identified by their IDs) that have no access right to the axio scan profile.
        /// </summary>
        public List<long> GroupsWithNoAxioScanProfileAccess
        {
            // Same lookup for the "AxioScanProfile" category, falling back to a new empty list
            // when it is not defined.
            get
            {
                if (GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanProfile"))
                    return GUIAccessRights.Instance.DocumentCategories["AxioScanProfile"].NoAccess;
                return new List<long>();
            }
        }

        /// <summary>
        /// Gets a list with all available groups (identified by their IDs) that have no access right to the temporary axio scan profile.
        /// </summary>
        public List<long> GroupsWithNoAxioScanTemporaryProfileAccess
        {
            // Same lookup for the "AxioScanTemporaryProfile" category, falling back to a new empty
            // list when it is not defined.
            get
            {
                if (GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanTemporaryProfile"))
                    return GUIAccessRights.Instance.DocumentCategories["AxioScanTemporaryProfile"].NoAccess;
                return new List<long>();
            }
        }

        #endregion
   
        #endregion

        #region IHardwareContextDelegate

        /// <summary>
        /// Called whether the current input context was changed.
        /// </summary>
        /// <param name="newState">if set to <c>true</c> if the context is the new active context; otherwise <c>false</c>.</param>
        public void ActiveStateChanged(bool newState)
        {
        }

        /// <summary>
        /// Called whether the ownership should be changed.
        /// </summary>
        /// <param name="newContext">The new context.</param>
        /// <returns>
        /// 	<c>true</c> if the context can be changed otherwise <c>false</c>.
        /// </returns>
        public bool CanReleaseTo(HardwareContext newContext)
        {
            // Always agrees, so this context never blocks handing the hardware to another context.
            return true;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Runs on the first initialization state change only: Initialize runs first, and then the
        /// handler removes itself.
        /// </summary>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            this.Initialize();
            DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Raised first so views bound to the microscope configuration re-read it now that the
            // microscope is ready.
            this.OnPropertyChanged("MicroscopeConfiguration");

            // Removing before adding keeps the configuration relay subscribed only once.
            Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
            Microscope.Instance.PropertyChanged += this.Microscope_PropertyChanged;
            this.OnPropertyChanged("IsInitialized");
            this.OnPropertyChanged("TrayItems");

            // Logs a warning for every device whose configuration is marked broken, carrying that
            // device's own IsBrokenReason; initialization goes on regardless.
            foreach (ComponentId deviceId in Microscope.Instance.DeviceIds)
            {
                Device device = Microscope.Instance.GetDeviceByLocation(deviceId.Primary);
                if (device.Configuration.IsBroken)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetStringFormat("Zenlelio.Micro.Acquisition.ViewModels.PolluxScanViewModel_EnsureHardwareSetupTitle", "Ensure hardware setup."), device.Configuration.IsBrokenReason));
                }
            }

            // initialize the scaling to automatic in A42
            Zenlelio.Micro.ViewModels.ScalingsViewModel scalingViewModel = (Zenlelio.Micro.ViewModels.ScalingsViewModel)((System.Windows.Data.ObjectDataProvider)ObjectNamespaceDictionary.Instance["ScalingsViewModel"]).Data;
            // The null check only covers a provider whose Data is empty. When the view model
            // exists, scaling is forced to automatic, and AutomaticModeOnly keeps it there.
            if (scalingViewModel != null)
            {
                scalingViewModel.AutomaticScaling = true;
                scalingViewModel.AutomaticModeOnly = true;
            }
        }

        /// <summary>
        /// Checks the scan profile.
        /// </summary>
        private void LoadScanProfile()
        {
            // see if there's loaded a scan profile yet:
            DocumentBase loadedProfile = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].CurrentItem;
            // Profile loading is tried in order: the profile that is already current, then the
            // last saved path from settings, then the first readable profile among the all-users
            // data files, then a newly created default. A current profile skips the whole chain.
            if (loadedProfile == null)
            {
                // no scan profile loaded, yet, look for the last used scan profile,
                // fall back to a default scan profile
                string fileName = InitializationSettings.Instance.GetValue("DocumentManager", "DefaultScanProfile", string.Empty);
                
                // open the scan profile at the last saved location
                ScanProfile profile = null;
                // If no existing file is named by the "DefaultScanProfile" setting, the path is
                // skipped and the search below takes over.
                if (System.IO.File.Exists(fileName))
                {
                    ScanProfile scanProfile = new ScanProfile();
                    try
                    {
                        // Only XmlException is caught. Any other exception from Open propagates
                        // out of the constructor.
                        scanProfile.Open(fileName);
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        // A malformed saved profile is reported to the user, its path included,
                        // and then treated as absent so the search below still runs.
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "The scan profile " + fileName + " is invalid and contains structural errors.\nThe scan profile could not be reloaded.\n\nError Message:\n" + ex.Message));
                        scanProfile = null;
                    }

                    if (scanProfile != null)
                    {
                        profile = scanProfile;
                    }
                }

                if (profile == null)
                {
                    // if this didn't work, try to locate one
                    ScanProfileCollection profiles = new ScanProfileCollection();
                    // Searches the document folders (user, workgroup, program) for scan profile files; an XmlException
                    // skips the file, and the first file that opens wins, which ends the loop.
                    DocumentInfoCollection availableDocuments = profiles.FindDataFiles(FindFileModes.None);
                    foreach (DocumentInfo match in availableDocuments)
                    {
                        ScanProfile temp = new ScanProfile();
                        try
                        {
                            temp.Open(match.FileInfo.FullName);
                        }
                        catch (System.Xml.XmlException)
                        {
                            temp = null;
                        }

                        if (temp != null)
                        {
                            profile = temp;
                            break;
                        }
                    }
                }

                // if even that doesn't work, create a default scan profile
                if (profile == null)
                {
                    // Last resort. A fresh profile from the category is saved as
                    // "DefaultScanProfile" in the Settings folder's scan profile subfolder, and it
                    // is used only if CanSaveAs allows the path.
                    ScanProfile newProfile = ((ScanProfileCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles]).CreateNewItem();
                    if (newProfile != null)
                    {
                        string[] documentExtensions = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].GetSaveFileExtensions();
                        if (documentExtensions != null && documentExtensions.Length > 0)
                        {
                            string baseFolder = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings), ScanProfileCollection.SubFolder);
                            string defaultProfile = System.IO.Path.Combine(baseFolder, "DefaultScanProfile");
                            // Takes the first offered save extension. Path.ChangeExtension accepts
                            // it with or without a leading dot, so "DefaultScanProfile" plus "abc"
                            // becomes "DefaultScanProfile.abc".
                            defaultProfile = System.IO.Path.ChangeExtension(defaultProfile, documentExtensions[0]);

                            if (newProfile.CanSaveAs(defaultProfile))
                            {
                                newProfile.SaveAs(defaultProfile);
                                profile = newProfile;
                            }
                        }
                    }
                }

                // A profile found or created by any fallback is added to the category and made
                // current; when every step fails, no profile becomes current.
                if (profile != null)
                {
                    // add that profile to the document database
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].Add(profile);

                    // set that profile to current
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].CurrentItem = profile;
                }
            }

            // Raised on every path, including when a profile was already current or none could be
            // found.
            this.OnPropertyChanged("IsScanProfileAvailable");
        }

        /// <summary>
        /// Checks the naming format.
        /// </summary>
        private void LoadNamingRule()
        {

            // Any naming rule already present in the category suppresses the defaults entirely;
            // the five defaults are created only when the collection is empty.
            if (this.NamingFormats != null && this.NamingFormats.Count > 0)
                return;
            
            //add basic naming rules if nothing was loaded
            NamingRule nr1 = new NamingRule("date + time+ increment", "%Y_%M_%D__%h_%m__%I");
            NamingRule nr2 = new NamingRule("date + increment", "%Y_%M_%D__%I");
            NamingRule nr3 = new NamingRule("date + barcode or OCR", "%Y_%M_%D__%N");
            NamingRule nr4 = new NamingRule("date + time + barcode or OCR", "%Y_%M_%D__%h_%m__%N");
            NamingRule nr5 = new NamingRule("only barcode or OCR", "%N");

            // Every default rule is saved to the Settings folder's naming rule subfolder as its
            // FileName plus NamingRule.Extension before any is added, so the files exist on disk
            // before the collection holds the rules.
            string baseFolder = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings), NamingRuleCollection.SubFolder);

            string name;

            name = System.IO.Path.Combine(baseFolder, nr1.FileName + NamingRule.Extension);
            nr1.SaveAs(name);

            name = System.IO.Path.Combine(baseFolder, nr2.FileName + NamingRule.Extension);
            nr2.SaveAs(name);

            name = System.IO.Path.Combine(baseFolder, nr3.FileName + NamingRule.Extension);
            nr3.SaveAs(name);

            name = System.IO.Path.Combine(baseFolder, nr4.FileName + NamingRule.Extension);
            nr4.SaveAs(name);

            name = System.IO.Path.Combine(baseFolder, nr5.FileName + NamingRule.Extension);
            nr5.SaveAs(name);

            
            // Insertion order sets the order in which the rules appear in the collection.
            this.NamingFormats.Add( nr1 );
            this.NamingFormats.Add( nr2 );
            this.NamingFormats.Add( nr3 );
            this.NamingFormats.Add( nr4 );
            this.NamingFormats.Add( nr5 );
            
        }

        /// <summary>
        /// Persists the screen's choices as the application closes; the profile and storage
        /// location keys written here are the ones the constructor and LoadScanProfile read.
        /// </summary>
        private void Application_OnClosing(object sender, CancelEventArgs e)
        {
            // When closing has already been cancelled, nothing is saved, so settings are written
            // only when the application actually closes.
            if (e.Cancel)
            {
                return;
            }

            string profileName = null;

            // The current profile's FileName becomes the "DefaultScanProfile" setting that
            // LoadScanProfile opens on the next start.
            ScanProfile defaultProfile = this.DefaultProfile;
            if (defaultProfile != null)
            {
                profileName = defaultProfile.FileName;
                InitializationSettings.Instance.SetValue("DocumentManager", "DefaultScanProfile", profileName);
            }

            // An empty storage location is never written, so the stored value stays; the
            // constructor reads it back as the first list entry.
            if(scanManager != null && !scanManager.SelectedPolluxStorageLocation.Equals(string.Empty))
                InitializationSettings.Instance.SetValue("DocumentManager", "StorageLocation", scanManager.SelectedPolluxStorageLocation);

            // Stored under the PolluxScanViewModel section, by the rule's FileName.
            if (SelectedNamingFormat != null)
            {
                InitializationSettings.Instance.SetValue("PolluxScanViewModel", "SelectedNamingFormat", SelectedNamingFormat.FileName);
            }

            // save all modified naming formats
            foreach (NamingRule naming in NamingFormats)
            {
                // Only rules reporting CanSave are saved, which covers rules changed since loading
                // as well as the defaults.
                if (naming.CanSave)
                {
                    naming.Save();
                }
            }
        }

        /// <summary>
        /// Relays the microscope's "Configuration" change under the name MicroscopeConfiguration;
        /// other microscope properties are ignored.
        /// </summary>
        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
            {
                this.OnPropertyChanged("MicroscopeConfiguration");
            }
        }

        /// <summary>
        /// Relays scan manager changes to the view. Names are compared ordinally, so the match is
        /// exact and case-sensitive. Every name in the first group is also exposed by this class
        /// and is re-raised unchanged, together with IsSystemIdle and LoadedTrayInfo.
        /// </summary>
        private void ScanManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsInitialized", StringComparison.Ordinal) || 
                e.PropertyName.Equals("IsTrayInitializing", StringComparison.Ordinal) ||
                e.PropertyName.Equals("IsPreviewScanRunning", StringComparison.Ordinal) || 
                e.PropertyName.Equals("IsScanRunning", StringComparison.Ordinal)||
                e.PropertyName.Equals("DefaultProfile", StringComparison.Ordinal)||
                e.PropertyName.Equals("SlideScannerWorkingState", StringComparison.Ordinal)||
                e.PropertyName.Equals("SlideScannerPosition", StringComparison.Ordinal) ||
                e.PropertyName.Equals("FilteredTrayItems", StringComparison.Ordinal) ||
                e.PropertyName.Equals("SlideItems", StringComparison.Ordinal) ||
                e.PropertyName.Equals("LoadedTrayInfo", StringComparison.Ordinal))
            {
                this.OnPropertyChanged(e);
                this.OnPropertyChanged("IsSystemIdle");
                this.OnPropertyChanged("LoadedTrayInfo");
            }
            else if (e.PropertyName.Equals("IsDoorClosed", StringComparison.Ordinal))
            {
                // The door flag also drives the two derived texts, so all three are raised
                // together.
                this.OnPropertyChanged("IsDoorClosed");
                this.OnPropertyChanged("DoorStatus");
                this.OnPropertyChanged("DoorButtonAction");
            }
            else if (e.PropertyName.Equals("IsIdle", StringComparison.Ordinal))
            {
                // Idle state feeds IsSystemIdle directly and is raised together with the tray
                // texts that follow it.
                this.OnPropertyChanged("IsSystemIdle");
                this.OnPropertyChanged("IsTrayLoaded");
                this.OnPropertyChanged("LoadedTrayInfo");
            }
            // A separate if, not part of the chain above: once the manager first reports
            // initialized, the slide document is added, this time wrapped in a container whose
            // image type is Image16.
            if (!documentAdded && e.PropertyName.Equals("IsInitialized", StringComparison.Ordinal))
            {
                if (Acquisition.ScanManager.Instance.IsInitialized)
                {
                    DocumentContainer container = new DocumentContainer(new PolluxSlidesDocument());
                    container.ContainedImageType = ImageDocumentType.Image16;
                    DocumentContainerArea.Instance.Add(container);
                    documentAdded = true;
                    // Raised again so bindings read once the scan manager is ready pick up real
                    // values instead of the defaults.
                    this.OnPropertyChanged("SlideScannerPosition");
                    this.OnPropertyChanged("SlideScannerWorkingState");
                    this.OnPropertyChanged("IsPreviewScanRunning");
                    this.OnPropertyChanged("IsDoorClosed");
                    this.OnPropertyChanged("IsScanRunning");
                }
            }
        }

        /// <summary>
        /// Keeps DefaultProfile bindings in step when the current profile is changed through the
        /// collection rather than through this view model.
        /// </summary>
        private void ScanProfiles_CurrentChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("DefaultProfile");
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets the collection containing all known Scan Profiles.
        /// </summary>
        public static ScanProfileCollection Profiles
        {
            get
            {
                // A hard cast, unlike the "as" in the constructor, so a category of another type
                // throws here.
                return (ScanProfileCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles];
            }
        }

        /// <summary>
        /// Gets or sets the Scan Profile that is the default profile at the moment.
        /// </summary>
        public ScanProfile DefaultProfile
        {
            get
            {
                // Reads the category's current item, so it reflects changes made anywhere, not
                // only through this setter.
                return (ScanProfile)ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].CurrentItem;
            }

            set
            {
                // The category is updated first. The scan manager receives the new profile only
                // when it is not null, and the change notification is raised in both cases.
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].CurrentItem = value;
                if (value != null)
                {
                    ScanManager.Instance.SetNewDefaultProfile(value);
                }

                this.OnPropertyChanged("DefaultProfile");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Initialization of Digital Slide Scanner is finished and it can be used.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                // False when there is no scan manager, for example when no microscope was present.
                if (scanManager == null)
                {
                    return false;
                }

                return scanManager.IsInitialized;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Tray Initialization for Digital Slide Scanner is finished and tray items data are available.
        /// </summary>
        /// <value>
        /// true, if tray items are available; otherwise, false.
        /// </value>
        public bool IsTrayInitializing
        {
            get
            {
                // Defaults to true with no scan manager, so the view treats the tray as still
                // initializing.
                if (scanManager == null)
                {
                    return true;
                }

            
                return scanManager.IsTrayInitializing;
            }
        }
        
        /// <summary>
        /// Gets a value indicating weather the door is closed or not
        /// </summary>
        public bool IsDoorClosed
        {
            get
            {
                // Defaults to true with no scan manager, so DoorStatus reads "closed" and
                // DoorButtonAction offers "Open".
                if (scanManager == null)
                {
                    return true;
                }

                return scanManager.IsDoorClosed;
            }

        }

        /// <summary>
        /// Returns the door status as string
        /// </summary>
        public string DoorStatus
        {
            get
            {
                // Each localization key has an English fallback text used when the key is not
                // found.
                if (this.IsDoorClosed == false)
                {
                    return Localizer.Instance.GetString("PolluxScanViewModel_Opened", "opened");
                }
                else
                {
                    return Localizer.Instance.GetString("PolluxScanViewModel_Closed", "closed");                    
                }
            }

        }

        /// <summary>
        /// Returns the door button action to perform as string
        /// </summary>
        public string DoorButtonAction
        {
            get
            {
                // The button always offers the opposite of the current state: an open door gives
                // "Close", and a closed door gives "Open".
                if (this.IsDoorClosed == false)
                {
                    return Localizer.Instance.GetString("PolluxScanViewModel_Close", "Close");
                }
                else
                {
                    return Localizer.Instance.GetString("PolluxScanViewModel_Open", "Open");
                }
            }

        }
        /// <summary>
        /// Gets the text showing the tray number of the actual slide scanner
        /// </summary>
        /// <value>
        /// String
        /// </value>
        public string LoadedTrayInfo
        {
            get
            {
                string loadedTrayInfo = string.Empty;

                // A loaded tray shows when LoadedTray is above zero; for example 3 gives "Tray 3
                // loaded" with the fallback format, and zero or below gives "No tray loaded".
                if (scanManager != null && scanManager.SlideScanner != null && scanManager.LoadedTray > 0)
                {
                    loadedTrayInfo = string.Format(Localizer.Instance.GetString("PolluxScanViewModel_LoadedTray", "Tray {0} loaded"), scanManager.LoadedTray);
                }
                else
                {
                    loadedTrayInfo = Localizer.Instance.GetString("PolluxScanViewModel_NoLoadedTray", "No tray loaded");
                }

                return loadedTrayInfo;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the digital slide scanner is in preview scan mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if digital slide scanner is in preview scan mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreviewScanRunning
        {
            get
            {
                if (scanManager == null)
                {
                    return false;
                }

                return scanManager.IsPreviewScanRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the digital slide scanner is in scan mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if digital slide scanner is in scan mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsScanRunning
        {
            get
            {
                if (scanManager == null)
                {
                    return false;
                }

                return scanManager.IsScanRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the digital slide scanner is running or not 
        /// </summary>
        /// <value>
        ///   <c>true</c> if no digital slide scanner is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsSystemIdle
        {
            get
            {
                // Defaults to false with no scan manager, so the view never treats a missing
                // scanner as idle.
                if (scanManager == null)
                {
                    return false;
                }

                return scanManager.IsIdle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a tray is loaded in slide scanner or not 
        /// </summary>
        /// <value>
        ///   <c>true</c> if a tray is loaded in slide scanner; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrayLoaded
        {
            get
            {
                // Reads the scanner's slot number of the loaded tray, not the scan manager's
                // LoadedTray used by LoadedTrayInfo; a tray counts as loaded when that slot is
                // above zero.
                return scanManager != null && scanManager.SlideScanner != null && scanManager.SlideScanner.ActualSlotNumberOfLoadedTray > 0;
            }
        }


        /// <summary>
        /// Handles the StartStopPolluxPreviewScan event
        /// </summary>
        public void StartStopPolluxPreviewScan()
        {
            // Passes false to the scan manager's preview toggle; the same call starts or stops the
            // preview depending on the scanner state.
            scanManager.StartStopPolluxPreviewScan(false);
        }


        /// <summary>
        /// Handles the StartStopPolluxScan event.
        /// </summary>
        public void StartStopPolluxScan()
        {
            scanManager.StartStopPolluxScan();
        }

        /// <summary>
        /// Starts the smart scan profile selection wizard.
        /// </summary>
        public void StartSmartScanProfileSelectionWizard()
        {
            // Passes this view model as the wizard's data.
            ApplicationContext.Current.ShowWizard("SmartScanProfileSelection", this);
        }

        /// <summary>
        /// Starts the easy scan profile selection wizard.
        /// </summary>
        public void StartEasyWizard()
        {
            // The slide item stays null unless a tray is loaded and the scanner is at one of the
            // listed positions; it is then passed to the wizard as null.
            SlideItem slideItem = null;
            int trayNumber = ScanManager.Instance.SlideScanner != null ? ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray : 0;
            if (trayNumber > 0)
            {
                switch (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition)
                {
                    case SlideScannerPositions.Slide1:
                    case SlideScannerPositions.Slide2:
                    case SlideScannerPositions.Slide3:
                    case SlideScannerPositions.Slide4:
                        // The slide number is the position's offset from Slide1 plus one, so
                        // Slide1 gives slide 1 of the loaded tray.
                        slideItem = ScanManager.Instance.GetSlideItem(trayNumber, ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.Slide1) + 1);
                        break;
                    case SlideScannerPositions.LeftRow1:
                    case SlideScannerPositions.CenterRow1:
                    case SlideScannerPositions.RightRow1:
                    case SlideScannerPositions.Palette1:
                        // Row and palette positions are counted from LeftRow1 the same way, so
                        // LeftRow1 gives slide 1.
                        slideItem = ScanManager.Instance.GetSlideItem(trayNumber, ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.LeftRow1) + 1);
                        break;
                }
            }

            // Bundles the slide item, a busy flag that is true when the scan manager is not idle,
            // and the current default profile as the wizard's data.
            Tuple<SlideItem, bool, ScanProfile> slideItemWithInfo = new Tuple<SlideItem, bool, ScanProfile>(slideItem, !ScanManager.Instance.IsIdle, this.DefaultProfile);

            ApplicationContext.Current.ShowWizard("EasyScanProfileWizard", slideItemWithInfo);
        }

        /// <summary>
        /// Gets the available file naming patterns
        /// </summary>      
        public NamingRuleCollection NamingFormats
        {
            get
            {
                // The "as" cast gives null when the "NamingRule" category is not a
                // NamingRuleCollection.
                return ApplicationDocumentManager.Instance.Categories["NamingRule"] as NamingRuleCollection;
            }
        }

        /// <summary>
        /// Gets or sets the selected naming pattern
        /// </summary>
        public NamingRule SelectedNamingFormat
        {
            get
            {
                // The selection lives in the scan manager, so it reads null without one.
                if(this.scanManager == null)
                    return null;

                return this.scanManager.SelectedNamingFormat;
            }
            set
            {
                //if nothing changed don't do anything
                if (value != null && this.scanManager != null && this.scanManager.SelectedNamingFormat != value)
                {
                    this.scanManager.SelectedNamingFormat = value;
                    this.OnPropertyChanged("SelectedNamingFormat");
                    // Preview is raised too because it is derived from the selected rule.
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Gets the naming preview for the selected pattern
        /// </summary>
        public string Preview
        {
            get
            {
                // Empty when there is no scan manager or no selected rule.
                if(this.scanManager != null &&
                    this.scanManager.SelectedNamingFormat != null)
                    return this.scanManager.SelectedNamingFormat.Preview;
						
                return String.Empty;
            }
            set
            {
                // The assigned value is discarded. Setting the property only raises a change, so
                // bindings re-read the preview from the selected rule.
                this.OnPropertyChanged("Preview");
            }
        }
		

        /// <summary>
        /// Gets the actual Position of the Slide Scanner unit
        /// </summary>          
        public string SlideScannerPosition
        {
            get
            {
                // Each value is translated to localized text; the result is empty when there is no
                // scan manager or no scanner unit.
                if(this.scanManager != null &&
                    this.scanManager.SlideScanner != null)
                    return ScanManager.Instance.SlideScanner.ActualSlideScannerPosition.ToLocalizedString();
						
                return String.Empty;
            }	
         }

        /// <summary>
        /// Gets the Working State of the Slide Scanner unit
        /// </summary>          
         public string SlideScannerWorkingState
        {
            get
            {
                // Same guards as SlideScannerPosition, applied to the working state.
                if(this.scanManager != null &&
                    this.scanManager.SlideScanner != null)
                    return ScanManager.Instance.SlideScanner.ActualSlideScannerWorkingState.ToLocalizedString();
						
                return String.Empty;
            }	
        }
        
        /// <summary>
        /// Gets the TrayItem collection for TrayItem Control
        /// </summary>
        public TrayItemsCollection TrayItems
        {
            get 
            {
                // Null with no scan manager, so tray controls bind to nothing rather than to an
                // empty collection.
                if (this.scanManager == null)
                {
                    return null;
                }
             
                return this.scanManager.TrayItems;
            }
        }

        /// <summary>
        /// Gets the frame count of the tray for the tray item control
        /// </summary>
        public int FrameCount
        {
            get { return scanManager.TrayFrameCount; }
        }

        /// <summary>
        /// Gets or sets the tray position of the scanned frame
        /// </summary>
        public string TrayPosition
        {
            get 
            { 
                return trayPosition; 
            }
            set 
            {
                // Notifies only on a real change.
                if (trayPosition != value)
                {
                    trayPosition = value;
                    OnPropertyChanged("TrayPosition");
                }
            }
        }

        /// <summary>
        /// Gets the type of the frame
        /// </summary>
        public string TypeFrame
        {
            // Has no setter. SetCurrentFrameInfo writes the field directly and raises the change
            // itself.
            get 
            { 
                return typeFrame; 
            }
        }

        /// <summary>
        /// Gets or sets the status of the scanned object in the tray
        /// </summary>
        public string FrameStatus
        {
            get { return frameStatus; }
            set 
            {
                // Notifies only on a real change.
                if (frameStatus != value)
                {
                    frameStatus = value;
                    OnPropertyChanged("FrameStatus");
                }
            }
        }

        /// <summary>
        /// Sets the index of the tray, the type and the status of the scanned object
        /// </summary>
        /// <param name="TrayPos">Hardware index of the tray in the slide scanner unit of Pollux</param>
        public void SetCurrentFrameInfo(string TrayPos)
        {
            this.TrayPosition = TrayPos;
            // TrayPos is a tray position given as text: "3" finds the tray at 3. Text that is not
            // a number makes Convert.ToInt32 throw FormatException after TrayPosition has already
            // been set.
            int TrayPosIndex = System.Convert.ToInt32(TrayPos);
            TrayItem TempTrayItem = TrayItems.Find(TrayPosIndex);
            if (TempTrayItem != null)
            {
                // Type and status are updated only when the tray item is found; TypeFrame is
                // raised either way.
                this.typeFrame = TempTrayItem.TypeName;
                this.FrameStatus = TempTrayItem.TrayWorkingState.ToLocalizedString();
            }
            this.OnPropertyChanged("TypeFrame");
        }
        
        #region Storage Location

        /// <summary>
        /// Gets the obsefvable collection of storage location
        /// </summary>
        public ObservableCollection<string> PolluxStorageLocationListItems
        {
            get
            {                
                // Built once in the constructor with a single entry, the stored "StorageLocation"
                // setting or else the workgroup's local folder (as ScanManager); it stays null when construction
                // stopped early.
                return this.polluxStorageLocationListItems;
            }            
        }

        /// <summary>
        /// Gets or sets the selected storage location entry
        /// </summary>
        public string SelectedPolluxStorageLocationListItem
        {
            get 
            {
                // The selection is kept by the scan manager, which is also where the closing
                // handler reads it to save.
                return this.scanManager.SelectedPolluxStorageLocation;
            }

            set
            {
                // Notifies only when the scan manager's value actually changes.
                if (this.scanManager.SelectedPolluxStorageLocation != value)
                    {
                        this.scanManager.SelectedPolluxStorageLocation = value;
                        this.OnPropertyChanged("SelectedPolluxStorageLocationListItem");
                    }
            }
        }


        #endregion

        /// <summary>
        /// Handles the PolluxOpenDoor event
        /// </summary>
        public void PolluxOpenDoor()
        {
            // One call toggles the door. The resulting IsDoorClosed change comes back through
            // ScanManager_PropertyChanged, which refreshes the door status and button texts.
            scanManager.PolluxOpenCloseDoor();
        }

		#endregion  
    }
}
