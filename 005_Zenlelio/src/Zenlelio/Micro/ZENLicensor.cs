/*
 * Works out once per process which product and which modules are licensed, then tracks which of
 * them the user has enabled. Initialize fills shared static state: the licensed product, its
 * expire days and one LicenseInformation entry per ZENLicenseID, each checked through Licensor
 * with product or module prefixes and version strings. The single instance's constructor then runs
 * UpdateIsEnabled, which picks the enabled product, sorts every module into product, optional or
 * hardware groups and merges stored on/off states from InitializationSettings. The many IsEnabled
 * properties read that state, SetIsEnabled and the EnabledProduct setter change and persist it,
 * and a ten-minute timer keeps re-checking availability until Uninitialize stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// ZEN licensor class. Provides the licensed product and the license state of its modules.
    /// </summary>
    public sealed class ZENLicensor : BindableBase, ICollection
    {
        /// <summary>
        /// Gets an object configuring whether the license for one or multiple modules is present and enabled.
        /// </summary>
        public static ZENLicensor Instance
        {
            // Created on first access through Lazy, so the constructor and with it Initialize and
            // UpdateIsEnabled run once, on the first thread that asks.
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Returns the lincensed <see cref="ZENProductID"/>.
        /// </summary>
        public static ZENProductID LicensedProduct
        {
            get
            {
                // Static members can be reached before the instance exists, so each one calls
                // Initialize first; after the first call this only tests the initialized flag.
                Initialize();
                return licensedProduct;
            }
        }

        /// <summary>
        /// These IsLicensed product checks compare against licensedProduct, which Initialize may
        /// have lowered to lite and which UpdateIsEnabled overwrites with the stored product when
        /// the All license is present.
        /// </summary>
        public static bool IsLicensedZENpro
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.pro;
            }
        }

        public static bool IsLicensedZENSlideScan
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.SlideScan;
            }
        }

        public static bool IsLicensedZENLiveScan
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.LiveScan;
            }
        }

        /// <summary>
        /// Only reachable in a 32-bit process, because Initialize checks the SEM product only when
        /// IntPtr.Size is 4.
        /// </summary>
        public static bool IsLicensedZENSEM
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.SEM;
            }
        }

        public static bool IsLicensedZENsystem
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.system;
            }
        }

        public static bool IsLicensedZENdesk
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.desk;
            }
        }

        /// <summary>
        /// Checks if there is a lite license available.
        /// </summary>
        public static bool IsLicensedZENlite
        {
            // True whenever Initialize found no higher product, or lowered one because
            // IsMoreThenLiteAllowed returned false.
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.lite;
            }
        }

        public static bool IsLicensedZENMat
        {
            get
            {
                Initialize();
                return licensedProduct == ZENProductID.Mat2013;
            }
        }

        /// <summary>
        /// Returns the name of the licensed product, similar to <see cref="ProductNameFromID"/>. 
        /// </summary>
        public string ProductName
        {
            // Uses enabledProduct, not licensedProduct, so with the All license it names the
            // product chosen in settings. SlideScan gives "slidescan", LiveScan gives "livescan",
            // and any other value gives its enum name.
            get { return ProductNameFromID(enabledProduct); }
        }
        
        /// <summary>
        /// Holds the static value from Initialize. With the All license it is that license's expire
        /// days, not the product's, and Uninitialize resets it to 0.
        /// </summary>
        public long ProductExpireDays
        {
            get { return productExpireDays; }
        }

        public ZENProductID EnabledProduct
        {
            get { return enabledProduct; }
            // Has an effect only with the All license; without it, the enabled product always
            // follows the licensed one. The value is not stored in the field directly: it is
            // written to settings and UpdateIsEnabled reads it back, so it can still end up as
            // lite.
            set
            {
                if (enabledProduct == value || !IsLicensedCore(ZENLicenseID.All))
                {
                    // Ignore if there is no change or the 'All' license is missing.
                    return;
                }
                var initSettings = InitializationSettings.Instance;
                // UpdateIsEnabled reads "ProductID" back from this section, so it must be written
                // before that call.
                initSettings.SetValue(SectionName, "ProductID", (int)value);
                // Saves the current on/off state of every classified module. Otherwise
                // UpdateIsEnabled would treat modules with no stored value as new and switch on
                // each licensed one that the new product lists.
                foreach (LicenseInformation license in this)
                {
                    if (license.LicenseOrigin != LicenseOrigin.Unknown)
                    {
                        initSettings.SetValue(SectionName, license.Name, license.IsEnabled);
                    }
                }
                // Reclassifies all modules for the new product, then SendAllChanged refreshes the
                // product-level bindings, which depend on enabledProduct.
                UpdateIsEnabled();
                SendAllChanged();
            }
        }

        /// <summary>
        /// Gets the number of licence IDs.
        /// </summary>
        /// <value> The number of items contained by the licence ID.</value>
        public int Count
        {
            // Counts one entry for each ZENLicenseID value, because Initialize adds every enum
            // value whether it is licensed or not.
            get
            {
                Initialize();
                return licenseInformations.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether access to the licence Id collection is synchronized.
        /// </summary>
        /// <value>true if access to the licence Id collection is synchronized.; otherwise, 
        /// false. </value>
        public bool IsSynchronized
        {
            get
            {
                Initialize();
                // Passes through to the Dictionary, which reports false, so callers must lock
                // SyncRoot themselves.
                return ((ICollection)licenseInformations).IsSynchronized;
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the licence Id collection.
        /// </summary>
        /// <value>An object that can be used to synchronize access to the licence Id collection.</value>
        public object SyncRoot
        {
            get
            {
                Initialize();
                return ((ICollection)licenseInformations).SyncRoot;
            }
        }

        #region Modules

        /// <summary>
        /// Each module property goes through GetIsEnabled and SetIsEnabled with its own ID. The
        /// getter is false unless the module is licensed, and the setter refuses to enable an
        /// unlicensed module.
        /// </summary>
        public bool IsEnabledAdvancedProcessing
        {
            get { return GetIsEnabled(ZENLicenseID.AdvancedProcessing); }
            set { SetIsEnabled(ZENLicenseID.AdvancedProcessing, value); }
        }

        public bool IsEnabledReportTemplateEditor
        {
            get { return GetIsEnabled(ZENLicenseID.ReportTemplateEditor); }
            set { SetIsEnabled(ZENLicenseID.ReportTemplateEditor, value); }
        }

        public bool IsEnabledAnalysis3D
        {
            get { return GetIsEnabled(ZENLicenseID.Analysis3D); }
            set { SetIsEnabled(ZENLicenseID.Analysis3D, value); }
        }

        public bool IsEnabledAndor
        {
            get { return GetIsEnabled(ZENLicenseID.Andor); }
            set { SetIsEnabled(ZENLicenseID.Andor, value); }
        }

        public bool IsEnabledAssayBuilder_base
        {
            get { return GetIsEnabled(ZENLicenseID.AB_base); }
            set { SetIsEnabled(ZENLicenseID.AB_base, value); }
        }

        public bool IsEnabledAssayBuilder_CellCycle
        {
            get { return GetIsEnabled(ZENLicenseID.AB_CellCycle); }
            set { SetIsEnabled(ZENLicenseID.AB_CellCycle, value); }
        }

        public bool IsEnabledAssayBuilder_Membrane
        {
            get { return GetIsEnabled(ZENLicenseID.AB_Membrane); }
            set { SetIsEnabled(ZENLicenseID.AB_Membrane, value); }
        }

        public bool IsEnabledAssayBuilder_Morphology
        {
            get { return GetIsEnabled(ZENLicenseID.AB_Morphology); }
            set { SetIsEnabled(ZENLicenseID.AB_Morphology, value); }
        }

        public bool IsEnabledAssayBuilder_Motility
        {
            get { return GetIsEnabled(ZENLicenseID.AB_Motility); }
            set { SetIsEnabled(ZENLicenseID.AB_Motility, value); }
        }

        public bool IsEnabledAssayBuilder_Physiology
        {
            get { return GetIsEnabled(ZENLicenseID.AB_Physiology); }
            set { SetIsEnabled(ZENLicenseID.AB_Physiology, value); }
        }

        public bool IsEnabledAssetArchive
        {
            get { return GetIsEnabled(ZENLicenseID.AssetArchive); }
            set { SetIsEnabled(ZENLicenseID.AssetArchive, value); }
        }

        public bool IsEnabledAutofocus
        {
            get { return GetIsEnabled(ZENLicenseID.Autofocus); }
            set { SetIsEnabled(ZENLicenseID.Autofocus, value); }
        }

        public bool IsEnabledCanon
        {
            get { return GetIsEnabled(ZENLicenseID.Canon); }
            set { SetIsEnabled(ZENLicenseID.Canon, value); }
        }

        public bool IsEnabledColocalization
        {
            get { return GetIsEnabled(ZENLicenseID.Colocalization); }
            set { SetIsEnabled(ZENLicenseID.Colocalization, value); }
        }

        public bool IsEnabledDCV
        {
            get { return GetIsEnabled(ZENLicenseID.DCV); }
            set { SetIsEnabled(ZENLicenseID.DCV, value); }
        }

        public bool IsEnabledDevelopmentInternals
        {
            get { return GetIsEnabled(ZENLicenseID.DevelopmentInternals); }
            set { SetIsEnabled(ZENLicenseID.DevelopmentInternals, value); }
        }

        public bool IsEnabledExperimentDesigner
        {
            get { return GetIsEnabled(ZENLicenseID.ExperimentDesigner); }
            set { SetIsEnabled(ZENLicenseID.ExperimentDesigner, value); }
        }

        public bool IsEnabledExtendedFocus
        {
            get { return GetIsEnabled(ZENLicenseID.ExtendedFocus); }
            set { SetIsEnabled(ZENLicenseID.ExtendedFocus, value); }
        }

        public bool IsEnabledFCS_Confocor
        {
            get { return GetIsEnabled(ZENLicenseID.FCS_Confocor); }
            set { SetIsEnabled(ZENLicenseID.FCS_Confocor, value); }
        }

        public bool IsEnabledFCS_GAaSP
        {
            get { return GetIsEnabled(ZENLicenseID.FCS_GAaSP); }
            set { SetIsEnabled(ZENLicenseID.FCS_GAaSP, value); }
        }

        public bool IsEnabledFCS_PCH
        {
            get { return GetIsEnabled(ZENLicenseID.FCS_PCH); }
            set { SetIsEnabled(ZENLicenseID.FCS_PCH, value); }
        }

        public bool IsEnabledFRAP
        {
            get { return GetIsEnabled(ZENLicenseID.FRAP); }
            set { SetIsEnabled(ZENLicenseID.FRAP, value); }
        }

        public bool IsEnabledFRET
        {
            get { return GetIsEnabled(ZENLicenseID.FRET); }
            set { SetIsEnabled(ZENLicenseID.FRET, value); }
        }

        public bool IsEnabledHamamatsu
        {
            get { return GetIsEnabled(ZENLicenseID.Hamamatsu); }
            set { SetIsEnabled(ZENLicenseID.Hamamatsu, value); }
        }

        public bool IsEnabledHitachi
        {
            get { return GetIsEnabled(ZENLicenseID.Hitachi); }
            set { SetIsEnabled(ZENLicenseID.Hitachi, value); }
        }

        public bool IsEnabledHDRcameras
        {
            get { return GetIsEnabled(ZENLicenseID.HDRcameras); }
            set { SetIsEnabled(ZENLicenseID.HDRcameras, value); }
        }

        public bool IsEnabledHDRconfocal
        {
            get { return GetIsEnabled(ZENLicenseID.HDRconfocal); }
            set { SetIsEnabled(ZENLicenseID.HDRconfocal, value); }
        }

        public bool IsEnabledImageAnalysis
        {
            get { return GetIsEnabled(ZENLicenseID.ImageAnalysis); }
            set { SetIsEnabled(ZENLicenseID.ImageAnalysis, value); }
        }

        public bool IsEnabledLinkam
        {
            get { return GetIsEnabled(ZENLicenseID.Linkam); }
            set { SetIsEnabled(ZENLicenseID.Linkam, value); }
        }

        public bool IsEnabledLightsheet_Processing
        {
            get { return GetIsEnabled(ZENLicenseID.Lightsheet_Processing); }
            set { SetIsEnabled(ZENLicenseID.Lightsheet_Processing, value); }
        }

        public bool IsEnabledLudlStage
        {
            get { return GetIsEnabled(ZENLicenseID.LudlStage); }
            set { SetIsEnabled(ZENLicenseID.LudlStage, value); }
        }

        public bool IsEnabledLudlWheel
        {
            get { return GetIsEnabled(ZENLicenseID.LudlWheel); }
            set { SetIsEnabled(ZENLicenseID.LudlWheel, value); }
        }

        public bool IsEnabledManualExtendedFocus
        {
            get { return GetIsEnabled(ZENLicenseID.ManualExtendedFocus); }
            set { SetIsEnabled(ZENLicenseID.ManualExtendedFocus, value); }
        }

        public bool IsEnabledMeasurement
        {
            get { return GetIsEnabled(ZENLicenseID.Measurement); }
            set { SetIsEnabled(ZENLicenseID.Measurement, value); }
        }

        public bool IsEnabledMultiChannel
        {
            get { return GetIsEnabled(ZENLicenseID.MultiChannel); }
            set { SetIsEnabled(ZENLicenseID.MultiChannel, value); }
        }

        public bool IsEnabledMultiSpotBleach1
        {
            get { return GetIsEnabled(ZENLicenseID.MultiSpotBleach1); }
            set { SetIsEnabled(ZENLicenseID.MultiSpotBleach1, value); }
        }

        public bool IsEnabledMultiSpotBleach2
        {
            get { return GetIsEnabled(ZENLicenseID.MultiSpotBleach2); }
            set { SetIsEnabled(ZENLicenseID.MultiSpotBleach2, value); }
        }

        public bool IsEnabledPALM_M
        {
            get { return GetIsEnabled(ZENLicenseID.PAL_M); }
            set { SetIsEnabled(ZENLicenseID.PAL_M, value); }
        }

        public bool IsEnabledPanorama
        {
            get { return GetIsEnabled(ZENLicenseID.Panorama); }
            set { SetIsEnabled(ZENLicenseID.Panorama, value); }
        }

        public bool IsEnabledPCO
        {
            get { return GetIsEnabled(ZENLicenseID.PCO); }
            set { SetIsEnabled(ZENLicenseID.PCO, value); }
        }

        public bool IsEnabledPhysiology
        {
            get { return GetIsEnabled(ZENLicenseID.Physiology); }
            set { SetIsEnabled(ZENLicenseID.Physiology, value); }
        }

        public bool IsEnabledPIFOC
        {
            get { return GetIsEnabled(ZENLicenseID.PIFOC); }
            set { SetIsEnabled(ZENLicenseID.PIFOC, value); }
        }

        public bool IsEnabledPolychrome
        {
            get { return GetIsEnabled(ZENLicenseID.Polychrome); }
            set { SetIsEnabled(ZENLicenseID.Polychrome, value); }
        }

        public bool IsEnabledPVCAM
        {
            get { return GetIsEnabled(ZENLicenseID.PVCAM); }
            set { SetIsEnabled(ZENLicenseID.PVCAM, value); }
        }

        public bool IsEnabledRICS
        {
            get { return GetIsEnabled(ZENLicenseID.RICS); }
            set { SetIsEnabled(ZENLicenseID.RICS, value); }
        }

        public bool IsEnabledShuttleFind
        {
            get { return GetIsEnabled(ZENLicenseID.ShuttleFind); }
            set { SetIsEnabled(ZENLicenseID.ShuttleFind, value); }
        }

        /// <summary>
        /// Always true and never looks up a license entry.
        /// </summary>
        public bool IsEnabledCat
        {
            get { return true; }
        }

        public bool IsEnabledSIM
        {
            get { return GetIsEnabled(ZENLicenseID.SIM); }
            set { SetIsEnabled(ZENLicenseID.SIM, value); }
        }

        public bool IsEnabledSutter
        {
            get { return GetIsEnabled(ZENLicenseID.Sutter); }
            set { SetIsEnabled(ZENLicenseID.Sutter, value); }
        }

        public bool IsEnabledTiles
        {
            get { return GetIsEnabled(ZENLicenseID.Tiles); }
            set { SetIsEnabled(ZENLicenseID.Tiles, value); }
        }

        public bool IsEnabledTimeLapse
        {
            get { return GetIsEnabled(ZENLicenseID.TimeLapse); }
            set { SetIsEnabled(ZENLicenseID.TimeLapse, value); }
        }

        public bool IsEnabledTopo
        {
            get { return GetIsEnabled(ZENLicenseID.Topo); }
            set { SetIsEnabled(ZENLicenseID.Topo, value); }
        }

        public bool IsEnabledTracking
        {
            get { return GetIsEnabled(ZENLicenseID.Tracking); }
            set { SetIsEnabled(ZENLicenseID.Tracking, value); }
        }

        public bool IsEnabledUniblitz
        {
            get { return GetIsEnabled(ZENLicenseID.Uniblitz); }
            set { SetIsEnabled(ZENLicenseID.Uniblitz, value); }
        }

        public bool IsEnabledUnmixing
        {
            get { return GetIsEnabled(ZENLicenseID.Unmixing); }
            set { SetIsEnabled(ZENLicenseID.Unmixing, value); }
        }

        public bool IsEnabledMacroEnvironment
        {
            get { return GetIsEnabled(ZENLicenseID.MacroEnvironment); }
            set { SetIsEnabled(ZENLicenseID.MacroEnvironment, value); }
        }

        public bool IsEnabledVisArt3d
        {
            get { return GetIsEnabled(ZENLicenseID.VisArt3d); }
            set { SetIsEnabled(ZENLicenseID.VisArt3d, value); }
        }

        public bool IsEnabledNonUSA
        {
            get { return GetIsEnabled(ZENLicenseID.NonUSA); }
            set { SetIsEnabled(ZENLicenseID.NonUSA, value); }
        }

        public bool IsEnabledZPiezoStage
        {
            get { return GetIsEnabled(ZENLicenseID.ZPiezoStage); }
            set { SetIsEnabled(ZENLicenseID.ZPiezoStage, value); }
        }

        public bool IsEnabledZStack
        {
            get { return GetIsEnabled(ZENLicenseID.ZStack); }
            set { SetIsEnabled(ZENLicenseID.ZStack, value); }
        }

        public bool IsEnabledZENdesk
        {
            // The IsEnabledZEN product properties compare against enabledProduct, which is set
            // only in UpdateIsEnabled, so they reflect the product chosen for this run.
            get { return enabledProduct == ZENProductID.desk; }
        }

        public bool IsEnabledZENpro
        {
            get { return enabledProduct == ZENProductID.pro; }
        }

        public bool IsEnabledZENLiveScan
        {
            get { return enabledProduct == ZENProductID.LiveScan; }
        }

        public bool IsEnabledZENSlideScan
        {
            get { return enabledProduct == ZENProductID.SlideScan; }
        }

        public bool IsEnabledZENSEM
        {
            get { return enabledProduct == ZENProductID.SEM; }
        }

        public bool IsEnabledZENsystem
        {
            get { return enabledProduct == ZENProductID.system; }
        }

        public bool IsEnabledZENlite
        {
            get { return enabledProduct == ZENProductID.lite; }
        }

        public bool IsEnabledZENMat2013
        {
            get { return enabledProduct == ZENProductID.Mat2013; }
        }

        public bool IsEnabledZEN
        {
            // True for any Bio or Mat product; lite is neither, so lite alone gives false here.
            get { return IsEnabledZENBio || IsEnabledZENMat; }
        }

        public bool IsEnabledZENBio
        {
            // Covers desk, pro, system, SlideScan, LiveScan and SEM, but not lite or Mat2013.
            get { return IsEnabledZENdesk || IsEnabledZENpro || IsEnabledZENsystem || IsEnabledZENSlideScan || IsEnabledZENLiveScan || IsEnabledZENSEM; }
        }

        public bool IsEnabledZENMat
        {
            get { return IsEnabledZENMat2013; }
        }

        public bool IsEnabledStitching
        {
            // Depends on Panorama, which is why SetIsEnabled raises IsEnabledStitching when
            // Panorama changes.
            get { return IsEnabledZEN || IsEnabledPanorama; }
        }

        public bool IsEnabledLogin
        {
            // Reads licensedProduct and the raw All license, not the enabled product. For example,
            // a pro license allows login even if the user enabled desk.
            get { return licensedProduct == ZENProductID.pro || licensedProduct == ZENProductID.system || licensedProduct == ZENProductID.SlideScan || licensedProduct == ZENProductID.Mat2013 || IsLicensed(ZENLicenseID.All); }
        }

        public bool IsEnabledCamerasOnly
        {
            // True only when no ZEN product is enabled and MultiChannel, TimeLapse and Panorama
            // are all off. SetIsEnabled compares this before and after each change.
            get { return !IsEnabledZEN && !IsEnabledMultiChannel && !IsEnabledTimeLapse && !IsEnabledPanorama; }
        }
        #endregion

        private ZENLicensor()
        {
            // Passes the environment switch to Licensor before UpdateIsEnabled triggers the first
            // license queries, so those queries already see it.
            if (ApplicationEnvironment.DisableLicensor)
            {
                Licensor.DisableLicensor = true;
            }
            UpdateIsEnabled();
        }

        private static ILog2 Log
        {
            // Created on first use and shared by all static and instance members.
            get { return log ?? (log = Log4NetWrapper.GetLogger(typeof(Licensor))); }
        }

        /// <summary>
        /// The lambda defers construction until Instance is first read.
        /// </summary>
        private static readonly Lazy<ZENLicensor> LazyInstance = new Lazy<ZENLicensor>(() => { return new ZENLicensor(); });
        private static ILog2 log;
        /// <summary>
        /// Static and shared, written by Initialize, UpdateIsEnabled and Uninitialize.
        /// </summary>
        private static ZENProductID licensedProduct;
        /// <summary>
        /// Set only after Initialize has finished, and cleared by Uninitialize so that the next
        /// access builds the state again.
        /// </summary>
        private static bool initialized;
        private static long productExpireDays;
        /// <summary>
        /// The only per-instance state. It is set solely by UpdateIsEnabled, either from settings
        /// with the All license or as a copy of licensedProduct.
        /// </summary>
        private ZENProductID enabledProduct;
        private const string SectionName = "Licensor";
        /// <summary>
        /// License names are built by appending the enum name, so the SEM product is queried as
        /// "MI_ZEN_P_SEM" and the Tiles module as "MI_ZEN_M_Tiles".
        /// </summary>
        private const string ProductPrefix = "MI_ZEN_P_";
        private const string ModulePrefix = "MI_ZEN_M_";

        /// <summary>
        /// Gives the full entry with licensed, enabled, origin and expire data, where GetIsEnabled
        /// reduces this to one flag.
        /// </summary>
        public LicenseInformation this[ZENLicenseID licenseID]
        {
            get
            {
                Initialize();
                return licenseInformations[licenseID];
            }
        }

        /// <summary>
        /// Reports only whether the module is licensed, including through the All license; the
        /// user's enabled choice is ignored.
        /// </summary>
        public static bool IsLicensed(ZENLicenseID license)
        {
            Initialize();
            LicenseInformation info = licenseInformations[license];
            return info != null && info.IsLicensed;
        }

        /// <summary>
        /// Checks one exact product version string, with no fallback to other versions, and ignores
        /// expire days.
        /// </summary>
        public static bool IsLicensed(ZENProductID license, string version)
        {
            Initialize();
            return IsLicensedCore(license, version);
        }

        /// <summary>
        /// Throws ZENLicenseException for any module that IsLicensed rejects; modules that are
        /// licensed but disabled pass.
        /// </summary>
        public static void VerifyLicense(ZENLicenseID module)
        {
            if (!IsLicensed(module))
            {
                throw new ZENLicenseException(module);
            }
        }

        public static bool IsLicensedUseDevices()
        {
            // Device use is denied only when desk is the licensed product.
            return !IsLicensedZENdesk;
        }

        /// <summary>
        /// Keyed by every ZENLicenseID value after Initialize; emptied by Initialize before
        /// refilling and by Uninitialize.
        /// </summary>
        private static Dictionary<ZENLicenseID, LicenseInformation> licenseInformations = new Dictionary<ZENLicenseID, LicenseInformation>();
        /// <summary>
        /// A DispatcherTimer, so its Tick handler runs on the dispatcher thread that owns it and
        /// can show message boxes.
        /// </summary>
        private static DispatcherTimer scheduler = new DispatcherTimer();

        /// <summary>
        /// Returns the name of a specific product.
        /// </summary>
        /// <param name="productID">The product ID.</param>
        /// <returns>The product name.</returns>
        public static string ProductNameFromID(ZENProductID productID)
        {
            // Only two IDs map to names that differ from their enum names; IDFromProductName
            // reverses exactly these two.
            switch (productID)
            {
                case ZENProductID.SlideScan:
                    return "slidescan";
                case ZENProductID.LiveScan:
                    return "livescan";
            }
            return productID.ToString();
        }

        public static ZENProductID IDFromProductName(string name)
        {
            switch (name)
            {
                case "slidescan":
                    return ZENProductID.SlideScan;
                case "livescan":
                    return ZENProductID.LiveScan;
            }
            ZENProductID result;
            // Falls back to lite for names that do not parse. Enum.TryParse here is case-sensitive
            // and also accepts numeric strings.
            return Enum.TryParse(name, out result) ? result : ZENProductID.lite;
        }

        public static bool IsMoreThenLiteAllowed()
        {
            // True in a 64-bit process, or in a 32-bit process only when DevelopmentInternals is
            // licensed.
            return IntPtr.Size > 4 || IsLicensedCore(ZENLicenseID.DevelopmentInternals);
        }
        #region ICollection
        /// <summary>
        /// Runs the license queries and builds the module table once; later calls return at once
        /// until Uninitialize. Only IsLicensedCore and IsMoreThenLiteAllowed are called inside, so
        /// it does not recurse into itself.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
            {
                return;
            }
            // Measures how long this initialization takes; it is stopped just before the flag is
            // set.
            TimingSection ModuloTiming = new TimingSection(typeof(Licensor), 1, "InitializeLicensor", "Application");
            // Clearing first lets Add below run again after Uninitialize without duplicate keys.
            licenseInformations.Clear();
            long minimumExpireDays = 0;
            // minimumExpireDays receives the All license's expire days and replaces the product's
            // expire days and the module values further down.
            bool isLicensedForAll = IsLicensedCore(ZENLicenseID.All, ref minimumExpireDays);
            // Products are tried in a fixed order and the first match wins, so one holding both
            // system and desk licenses gets system. The All license also selects system.
            if (isLicensedForAll || IsLicensedCore(ZENProductID.system, "1.0", ref productExpireDays) || IsLicensedCore(ZENProductID.system, "1.1", ref productExpireDays))
            {
                licensedProduct = ZENProductID.system;
            }
            else if (IsLicensedCore(ZENProductID.desk, "1.0", ref productExpireDays) || IsLicensedCore(ZENProductID.desk, "1.1", ref productExpireDays))
            {
                licensedProduct = ZENProductID.desk;
            }
            else if (IsLicensedCore(ZENProductID.pro, "1.0", ref productExpireDays) || IsLicensedCore(ZENProductID.pro, "1.1", ref productExpireDays))
            {
                licensedProduct = ZENProductID.pro;
            }
            else if (IsLicensedCore(ZENProductID.SlideScan, "1.1", ref productExpireDays))
            {
                licensedProduct = ZENProductID.SlideScan;
            }
            else if (IsLicensedCore(ZENProductID.LiveScan, "1.2", ref productExpireDays))
            {
                licensedProduct = ZENProductID.LiveScan;
            }
            else if (IsLicensedCore(ZENProductID.Mat2013, "2.0", ref productExpireDays))
            {
                licensedProduct = ZENProductID.Mat2013;
            }
            else if (IntPtr.Size == 4 && IsLicensedCore(ZENProductID.SEM, "1.1", ref productExpireDays))
            {
                // The SEM product is considered only in a 32-bit process.
                licensedProduct = ZENProductID.SEM;
            }
            else
            {
                // Fallback when no product license matched.
                licensedProduct = ZENProductID.lite;
            }
            if (isLicensedForAll)
            {
                // With the All license the reported product expiry is the All license's, whichever
                // product branch matched.
                productExpireDays = minimumExpireDays;
            }
            // In a 32-bit process without DevelopmentInternals, every product except SEM drops to
            // lite, even a matched system, pro or desk.
            if (licensedProduct != ZENProductID.SEM && !IsMoreThenLiteAllowed())
            {
                licensedProduct = ZENProductID.lite;
            }
            // Adds one entry per enum value, each with origin Unknown; UpdateIsEnabled assigns the
            // real origins afterwards.
            foreach (ZENLicenseID value in Enum.GetValues(typeof(ZENLicenseID)))
            {
                switch (value)
                {
                        // Not covered by the 'All' license.
                    case ZENLicenseID.NonUSA:
                    // These three modules count only if licensed themselves, so the All license
                    // neither grants them nor changes their expire days.
                    case ZENLicenseID.DevelopmentInternals:
                    case ZENLicenseID.ReportTemplateEditor:
                        {
                            long expireDays = 0;
                            bool isLicensed = IsLicensedCore(value, ref expireDays);
                            licenseInformations.Add(value, new LicenseInformation(value, isLicensed, LicenseOrigin.Unknown, expireDays));
                            break;
                        }
                    default:
                        {
                            long expireDays = 0;
                            bool isLicensed = IsLicensedCore(value, ref expireDays);
                            // Other modules count as licensed by the All license or their own.
                            // With All present they take its expire days, even when their own
                            // license exists.
                            licenseInformations.Add(value, new LicenseInformation(value, isLicensedForAll || isLicensed, LicenseOrigin.Unknown, (isLicensedForAll ? minimumExpireDays : expireDays)));
                            break;
                        }
                }
            }
            // Every ten minutes OnSchedulerTick asks Licensor whether a consumed feature has gone.
            scheduler.Interval = TimeSpan.FromMinutes(10);
            // Removing before adding keeps a single handler when Initialize runs again after
            // Uninitialize.
            scheduler.Tick -= OnSchedulerTick;
            scheduler.Tick += OnSchedulerTick;
            scheduler.Start();
            ModuloTiming.Stop();
            // Set last, so a call that throws before this point leaves the state uninitialized and
            // the next access retries.
            initialized = true;
            Log.InfoFormat("Initialize(): licensedProduct = {0}", licensedProduct);
        }

        public static void Uninitialize()
        {
            if (initialized)
            {
                // Stops the checks before Licensor is released, so no tick runs against an
                // uninitialized Licensor.
                scheduler.Stop();
                scheduler.Tick -= OnSchedulerTick;
                Licensor.Uninitialize();
                // Brings the static state back to its starting values. The instance's
                // enabledProduct keeps its value until UpdateIsEnabled runs again.
                licensedProduct = ZENProductID.lite;
                productExpireDays = 0;
                licenseInformations.Clear();
                initialized = false;
            }
        }

        // The scheduler checks periodically if a module consumed by ZEN is still available. If not, a message is displayed.
        private static void OnSchedulerTick(object sender, EventArgs e)
        {
            bool quit = false;
            // Repeats while the feature stays missing: OK closes the box and checks again, so the
            // user can restore the license and carry on.
            while (Licensor.IsAFeatureConsumedButNoLongerAvailable())
            {
                // Modal and owned by the main window, so it blocks the UI thread until the user
                // answers.
                if (ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, "No license found! Maybe Dongle disconnected. Press OK, to retry or Cancel to exit ZEN.",
                    ApplicationInfo.Instance.Title, MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.Cancel)
                {
                    quit = true;
                    break;
                }
            }
            // On Cancel the timer is stopped and unhooked before the main window closes, so no
            // further tick can show another box during shutdown.
            if (quit)
            {
                scheduler.Stop();
                scheduler.Tick -= OnSchedulerTick;
                System.Windows.Application.Current.MainWindow.Close();
            }
        }

        /// Checks whether a license is available. The 'None' module is always licensed.
        /// <param name="licenseID">The license ID to test.</param>
        /// <param name="version">The version of the license.</param>
        /// <returns>A value indicating whether the license is available.</returns>
        private static bool IsLicensedCore(string licenseID, string version, ref long expireDays)
        {
            // Matches only the module name built from "None", which never goes to Licensor and so
            // leaves expireDays as it was.
            if (licenseID == ModulePrefix + "None")
            {
                return true;
            }
            return Licensor.IsLicensed(licenseID, version, ref expireDays);
        }

        private static bool IsLicensedCore(ZENProductID productID, string version, ref long expireDays)
        {
            // Forms the product name, such as "MI_ZEN_P_pro", and passes the version through
            // unchanged.
            return IsLicensedCore(ProductPrefix + productID, version, ref expireDays);
        }

        private static bool IsLicensedCore(ZENProductID productID, string version)
        {
            // The local receives the expire days, which are then discarded.
            long expireDays = 0;    // Ignore expire days.
            return IsLicensedCore(productID, version, ref expireDays);
        }

        private static bool IsLicensedCore(ZENLicenseID licenseID, ref long expireDays)
        {
            // Tries version "1.0" first and asks for "1.1" only when that fails, so expireDays
            // comes from whichever query ran last.
            return IsLicensedCore(ModulePrefix + licenseID, "1.0", ref expireDays) || IsLicensedCore(ModulePrefix + licenseID, "1.1", ref expireDays);
        }

        private static bool IsLicensedCore(ZENLicenseID licenseID)
        {
            // Used wherever only a yes or no is needed, such as the All check in UpdateIsEnabled
            // and the EnabledProduct setter.
            long expireDays = 0;    // Ignore expire days.
            return IsLicensedCore(licenseID, ref expireDays);
        }

        /// <summary>
        /// Enumerates LicenseInformation values, not keys, in the Dictionary's order.
        /// UpdateIsEnabled, ToString and the EnabledProduct setter rely on this.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Initialize();
            return licenseInformations.Values.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Triggers initialization first, like every other ICollection member.
            Initialize();
            ((ICollection)licenseInformations).CopyTo(array, index);
        }
        #endregion

        /// <summary>
        /// Raises product-level properties that depend on enabledProduct; module properties are
        /// raised one by one in UpdateIsEnabled instead.
        /// </summary>
        private void SendAllChanged()
        {
            OnPropertyChanged("IsEnabledZEN");
            OnPropertyChanged("IsEnabledZENlite");
            OnPropertyChanged("IsEnabledZENpro");
            OnPropertyChanged("IsEnabledZENsystem");
            OnPropertyChanged("IsEnabledZENdesk");
            OnPropertyChanged("IsEnabledZENSlideScan");
            OnPropertyChanged("IsEnabledZENLiveScan");
            OnPropertyChanged("IsEnabledZENSEM");
            OnPropertyChanged("IsEnabledZENMat2013");
            OnPropertyChanged("IsEnabledZENMat");
            OnPropertyChanged("IsEnabledZENBio");
            OnPropertyChanged("IsEnabledLogin");
            OnPropertyChanged("IsEnabledCamerasOnly");
            OnPropertyChanged("EnabledProduct");
        }

        /// <summary>
        /// Builds the enabled state from license data and settings in three steps: pick the enabled
        /// product, pick its module lists, then classify every module and merge stored flags. The
        /// constructor, the EnabledProduct setter and UpdateFromInitializationSettings call it.
        /// </summary>
        private void UpdateIsEnabled()
        {
            Initialize();
            var initSettings = InitializationSettings.Instance;
            // Without the All license, settings cannot change the product.
            if (IsLicensedCore(ZENLicenseID.All)) // Enabled product may differ from licensed product.
            {
                // Reads the stored product as an int, defaulting to the licensed product. The cast
                // accepts any stored number, and an unlisted value falls into the final else
                // branch below.
                ZENProductID initializationProduct = (ZENProductID)initSettings.GetValue(SectionName, "ProductID", (int)licensedProduct);
                // Only pro, system, SlideScan and Mat2013 are lowered to lite when more than lite
                // is not allowed. A stored desk, LiveScan or SEM is kept.
                if ((initializationProduct == ZENProductID.pro || initializationProduct == ZENProductID.system || initializationProduct == ZENProductID.SlideScan || initializationProduct == ZENProductID.Mat2013) && !IsMoreThenLiteAllowed())
                {
                    initializationProduct = ZENProductID.lite;
                }
                // With the All license, licensedProduct is overwritten too, so the IsLicensed
                // product properties then report the chosen product.
                licensedProduct = enabledProduct = initializationProduct;
            }
            else
            {
                enabledProduct = licensedProduct;
            }
            Log.Info("UpdateIsEnabled(): enabledProduct = " + enabledProduct);
            List<ZENLicenseID> productEnabled;
            List<ZENLicenseID> productDisabled;
            List<ZENLicenseID> optionalHardware;
            // Sets up three lists for the product: modules it includes, optional modules and
            // optional hardware. Lite and any other product get the last branch, with only
            // optional modules.
            if (enabledProduct == ZENProductID.system)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.MultiChannel, ZENLicenseID.ImageAnalysis, ZENLicenseID.TimeLapse, ZENLicenseID.ZStack, ZENLicenseID.ExtendedFocus, ZENLicenseID.Autofocus, ZENLicenseID.Colocalization });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Tiles, ZENLicenseID.VisArt3d, ZENLicenseID.Panorama, ZENLicenseID.ExperimentDesigner, ZENLicenseID.DCV, ZENLicenseID.ManualExtendedFocus, ZENLicenseID.ShuttleFind, ZENLicenseID.MacroEnvironment, ZENLicenseID.Physiology, ZENLicenseID.AdvancedProcessing });
                optionalHardware = new List<ZENLicenseID>(new[] { ZENLicenseID.Uniblitz, ZENLicenseID.Hamamatsu, ZENLicenseID.PVCAM, ZENLicenseID.LudlStage, ZENLicenseID.LudlWheel, ZENLicenseID.Sutter, ZENLicenseID.ZPiezoStage, ZENLicenseID.PIFOC, ZENLicenseID.Andor, ZENLicenseID.PCO, ZENLicenseID.Hitachi });
            }
            else if (enabledProduct == ZENProductID.desk)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.ImageAnalysis, ZENLicenseID.ExtendedFocus });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Colocalization, ZENLicenseID.VisArt3d, ZENLicenseID.DCV, ZENLicenseID.MacroEnvironment, ZENLicenseID.AdvancedProcessing, ZENLicenseID.Physiology });
                optionalHardware = new List<ZENLicenseID>();
            }
            else if (enabledProduct == ZENProductID.pro)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.MultiChannel });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.ImageAnalysis, ZENLicenseID.TimeLapse, ZENLicenseID.ZStack, ZENLicenseID.ExtendedFocus, ZENLicenseID.Autofocus, ZENLicenseID.Colocalization, ZENLicenseID.Tiles, ZENLicenseID.VisArt3d, ZENLicenseID.Panorama, ZENLicenseID.ExperimentDesigner, ZENLicenseID.DCV, ZENLicenseID.ManualExtendedFocus, ZENLicenseID.ShuttleFind, ZENLicenseID.MacroEnvironment, ZENLicenseID.Physiology, ZENLicenseID.AdvancedProcessing });
                optionalHardware = new List<ZENLicenseID>(new[] { ZENLicenseID.Uniblitz, ZENLicenseID.Hamamatsu, ZENLicenseID.PVCAM, ZENLicenseID.LudlStage, ZENLicenseID.LudlWheel, ZENLicenseID.Sutter, ZENLicenseID.ZPiezoStage, ZENLicenseID.PIFOC, ZENLicenseID.Andor, ZENLicenseID.PCO, ZENLicenseID.Hitachi });
            }
            else if (enabledProduct == ZENProductID.SlideScan)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.Tiles, ZENLicenseID.MultiChannel, ZENLicenseID.ZStack, ZENLicenseID.ExtendedFocus, ZENLicenseID.Autofocus, ZENLicenseID.ExperimentDesigner });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.ImageAnalysis, ZENLicenseID.Colocalization, ZENLicenseID.DCV, ZENLicenseID.MacroEnvironment, ZENLicenseID.AdvancedProcessing });
                optionalHardware = new List<ZENLicenseID>(new[] { ZENLicenseID.Hamamatsu, ZENLicenseID.Hitachi });
            }
            else if (enabledProduct == ZENProductID.LiveScan)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Tiles, ZENLicenseID.Measurement, ZENLicenseID.MultiChannel, ZENLicenseID.ImageAnalysis, ZENLicenseID.TimeLapse, ZENLicenseID.ZStack, ZENLicenseID.ExtendedFocus, ZENLicenseID.Autofocus });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.VisArt3d, ZENLicenseID.ExperimentDesigner, ZENLicenseID.DCV, ZENLicenseID.MacroEnvironment, ZENLicenseID.Physiology, ZENLicenseID.AdvancedProcessing, ZENLicenseID.Colocalization });
                optionalHardware = new List<ZENLicenseID>(new[] { ZENLicenseID.Uniblitz, ZENLicenseID.Hamamatsu, ZENLicenseID.PVCAM });
            }
            else if (enabledProduct == ZENProductID.SEM)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.ShuttleFind });
                productDisabled = new List<ZENLicenseID>();
                optionalHardware = new List<ZENLicenseID>();
            }
            else if (enabledProduct == ZENProductID.Mat2013)
            {
                productEnabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.MultiChannel, ZENLicenseID.ImageAnalysis, ZENLicenseID.TimeLapse, ZENLicenseID.ZStack, ZENLicenseID.ExtendedFocus, ZENLicenseID.Autofocus });
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Tiles, ZENLicenseID.VisArt3d, ZENLicenseID.Panorama, ZENLicenseID.ExperimentDesigner, ZENLicenseID.ManualExtendedFocus, ZENLicenseID.ShuttleFind, ZENLicenseID.MacroEnvironment, ZENLicenseID.AdvancedProcessing });
                optionalHardware = new List<ZENLicenseID>(new[] { ZENLicenseID.Uniblitz, ZENLicenseID.Hamamatsu, ZENLicenseID.PVCAM, ZENLicenseID.LudlStage, ZENLicenseID.LudlWheel, ZENLicenseID.Sutter, ZENLicenseID.ZPiezoStage, ZENLicenseID.PIFOC, ZENLicenseID.Andor, ZENLicenseID.PCO, ZENLicenseID.Hitachi });
            }
            else
            {
                // Nothing is included and only a few optional modules are listed, so for lite
                // every other module ends up disabled.
                productEnabled = new List<ZENLicenseID>();
                productDisabled = new List<ZENLicenseID>(new[] { ZENLicenseID.Measurement, ZENLicenseID.MultiChannel, ZENLicenseID.ImageAnalysis, ZENLicenseID.TimeLapse, ZENLicenseID.Panorama, ZENLicenseID.ManualExtendedFocus });
                optionalHardware = new List<ZENLicenseID>();
            }
            // A licensed DevelopmentInternals becomes an optional, switchable module for any
            // product.
            if (IsLicensedCore(ZENLicenseID.DevelopmentInternals))
            {
                productDisabled.Add(ZENLicenseID.DevelopmentInternals);
            }
            // Goes through every module: loads its stored flag, classifies it, then turns it off
            // if unclassified or on if it is licensed, classified and has no stored value.
            foreach (LicenseInformation license in this)
            {
                // The current flag is the default, so a module with no stored setting keeps its
                // in-memory state here.
                license.IsEnabled = initSettings.GetValue(SectionName, license.Name, license.IsEnabled);
                LicenseOrigin licenseOrigin = LicenseOrigin.Unknown;
                // The optional list is checked first, so a module in both that list and another
                // one gets the Optional origin.
                if (productDisabled.Contains(license.LicenseID))
                {
                    licenseOrigin = LicenseOrigin.Optional;
                }
                else if (productEnabled.Contains(license.LicenseID))
                {
                    licenseOrigin = LicenseOrigin.Product;
                }
                else if (optionalHardware.Contains(license.LicenseID))
                {
                    licenseOrigin = LicenseOrigin.OptionalHardware;
                }
                else if (license.IsEnabled)
                {
                    // Modules outside all three lists are switched off in memory but not in
                    // settings.
                    license.IsEnabled = false;
                }
                // Licensed modules that the product lists start enabled until the user stores a
                // choice. For example, under desk a licensed Measurement with no stored value
                // becomes enabled with origin Product.
                if (licenseOrigin != LicenseOrigin.Unknown && license.IsLicensed && !initSettings.HasValue(SectionName, license.Name))
                {
                    license.IsEnabled = true;
                }
                // The property name is "IsEnabled" plus the enum name, matching the module
                // properties such as IsEnabledTiles.
                OnPropertyChanged("IsEnabled" + license.LicenseID);
                license.LicenseOrigin = licenseOrigin;
            }
            Log.InfoFormat("UpdateIsEnabled(): IsEnabledCamerasOnly = {0}", IsEnabledCamerasOnly);
            Log.InfoFormat("UpdateIsEnabled(): {0}", ToString());
        }

        public bool GetIsEnabled(ZENLicenseID license)
        {
            Initialize();
            LicenseInformation licenseInformation = licenseInformations[license];
            // A stored enabled flag never counts for an unlicensed module.
            if (licenseInformation == null || !licenseInformation.IsLicensed)
            {
                return false;
            }
            return licenseInformation.IsEnabled;
        }

        public bool GetIsEnabled(ZENProductID product)
        {
            // Compares the enabled product only; it neither checks licenses nor initializes.
            return enabledProduct == product;
        }

        /// <summary>
        /// Changes one module's flag in memory and in settings. Disabling is always allowed,
        /// enabling only when the module is licensed.
        /// </summary>
        public bool SetIsEnabled(ZENLicenseID license, bool isEnabled)
        {
            Initialize();
            LicenseInformation licenseInformation = licenseInformations[license];
            if (licenseInformation == null)
            {
                Log.WarnFormat("SetIsEnabled(): Refused to enable {0} license because there is no license information for this ID.", license);
                return false;
            }
            // Only enabling is refused for an unlicensed module; disabling it goes through.
            if (isEnabled && !licenseInformation.IsLicensed)
            {
                Log.WarnFormat("SetIsEnabled(): Refused to enable {0} license because it is not licensed.", license);
                return false;
            }
            // Read before the change so the comparison below can tell whether this change flipped
            // IsEnabledCamerasOnly.
            bool isEnabledCamerasOnly = IsEnabledCamerasOnly;
            bool wasEnabled = licenseInformation.IsEnabled;
            // The assignment happens inside the comparison, so the flag is already updated when
            // changed is computed.
            bool changed = (wasEnabled != (licenseInformation.IsEnabled = isEnabled));
            if (changed)
            {
                OnPropertyChanged("IsEnabled" + license);
                InitializationSettings.Instance.SetValue(SectionName, licenseInformation.Name, isEnabled);
                Log.InfoFormat("SetIsEnabled(): {0} license {1}", license, isEnabled ? "enabled" : "disabled");
                // Only MultiChannel, TimeLapse and Panorama among the modules can flip this value.
                if (isEnabledCamerasOnly != IsEnabledCamerasOnly)
                {
                    Log.InfoFormat("SetIsEnabled(): IsEnabledCamerasOnly = {0}", IsEnabledCamerasOnly);
                    OnPropertyChanged("IsEnabledCamerasOnly");
                }
                // Raises properties derived from this module; Panorama feeds IsEnabledStitching.
                switch (license)
                {
                    case ZENLicenseID.Panorama:
                        OnPropertyChanged("IsEnabledStitching");
                        break;
                }
            }
            // Returns the requested state when accepted and false when refused, so disabling
            // returns false either way.
            return isEnabled;
        }

        /// <summary>
        /// Lists each module entry through its own ToString, one per line, wrapped in "Licensor {"
        /// and "}"; UpdateIsEnabled logs it.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append("Licensor {\n");
            // Enumerating this initializes first and yields the LicenseInformation values.
            foreach (object obj in this)
            {
                s.Append(obj == null ? "null" : obj.ToString());
                s.AppendLine(",");
            }
            s.Append('}');
            return s.ToString();
        }


        /// <summary>
        /// Refreshes module states and product bindings after settings have been changed from
        /// outside.
        /// </summary>
        public void UpdateFromInitializationSettings()
        {
            // Without the All license, the stored product is reset to the current one, so only
            // stored module flags can change the result.
            if (!IsLicensedCore(ZENLicenseID.All))
            {
                InitializationSettings.Instance.SetValue(SectionName, "ProductID", (int)enabledProduct);
            }
            // Re-reads product and module flags from settings, then raises the product-level
            // property changes.
            UpdateIsEnabled();
            SendAllChanged();
        }
    }
}
