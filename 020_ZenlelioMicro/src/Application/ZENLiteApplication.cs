/*
 * Sets up the lite edition and blocks motorized microscopes under it. Whether multichannel, time
 * lapse and panorama are all disabled decides between two modes. In camera mode the camera
 * sub-hardware manager is loaded and the Camera tab shows. In the other mode no sub-hardware
 * manager is loaded, each new microscope configuration is checked through
 * OnNewMicroscopeConfiguration, and Ocular and Acquisition show instead. Initialize records the
 * mode in cameraTabName, which FinishInitialization reads to pick the start tab.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "ZENLiteApplication")]
    public class ZENLiteApplication : ApplicationType
    {
        /// <summary>
        /// This is the tab that FinishInitialization selects. It stays Camera in camera mode and
        /// Initialize sets it to Ocular otherwise, so Initialize must run first.
        /// </summary>
        private string cameraTabName = "Camera";

        /// <summary>
        /// Unlike the other editions, a lite licence alone is enough here, and a licensed desk
        /// product also qualifies.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.lite
                    || ZENLicensor.LicensedProduct == ZENProductID.desk
                    || ZENLicensor.IsLicensed(ZENProductID.lite, "1.0");
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN lite";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ZENlite";
            }
        }

        public override string[] AvailableLeftToolAreaTabs
        {
            get
            {
                return new string[]
                {
                    "Camera",
                    "Ocular",
                    "Acquisition",
                    "Processing",
                    "Analysis",
                    "Reporting",
                };
            }
        }

        /// <summary>
        /// Always returns an empty string in this class; because it is virtual, a subclass can
        /// override it.
        /// </summary>
        public virtual string GetLeftToolAreaStartTab()
        {
            return "";
        }

        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            // Camera mode holds when none of multichannel, time lapse or panorama is enabled;
            // Initialize uses the same test to pick the device profile, so the two tests must
            // change together.
            bool isCameraTab = !ZENLicensor.Instance.IsEnabledMultiChannel && !ZENLicensor.Instance.IsEnabledTimeLapse && !ZENLicensor.Instance.IsEnabledPanorama;
            if (tabName == "Camera")
            {
                return isCameraTab;
            }
            // Ocular and Acquisition are the reverse of Camera. For example, with only time lapse
            // enabled, Camera is hidden and these two show once the context is initialized and a
            // device manager exists.
            if(tabName == "Ocular" || tabName == "Acquisition")
            {
                // visible only if we are on a scope but not a camera application. if we use a camera 
                // for standard acquisition we are using the camera tab!.
                return !isCameraTab && 
                    ApplicationContext.Current.IsInitialized &&
                    ApplicationContext.Current.IsDeviceManagerAvailable;
            }

            // The remaining tabs are visible, except that Analysis needs measurement or image
            // analysis enabled.
            return tabName != "Analysis"
                || ZENLicensor.Instance.IsEnabledMeasurement
                || ZENLicensor.Instance.IsEnabledImageAnalysis;
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.lite;

            DeviceManagerServiceProfile profile = new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            };

            LMApplication.RegisterDimensionSetups();

            if (!ZENLicensor.Instance.IsEnabledMultiChannel && !ZENLicensor.Instance.IsEnabledTimeLapse && !ZENLicensor.Instance.IsEnabledPanorama)
            {
                profile.SubHardwareManagers = "Zenlelio.Micro.Components.Cameras.CameraSubHardwareManager";
                ApplicationContext.Current.UseDevices(true, profile);
            }
            else
            {
                profile.SubHardwareManagers = string.Empty;
                // Only this branch passes the callback, so the motorization check runs only when
                // multichannel, time lapse or panorama is enabled.
                ApplicationContext.Current.UseDevices(true, profile, OnNewMicroscopeConfiguration);

                cameraTabName = "Ocular";
            }
        }

        public override void FinishInitialization()
        {                        
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains(cameraTabName))
            {
                UIToolAreaTabItem ocularTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items[cameraTabName];
                if (ocularTab != null)
                {
                    ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem = ocularTab;

                    // expand Ocular Light Path
                    foreach (UIToolGroup aGroup in ocularTab.Items)
                    {
                        if (aGroup.Items.Contains("OcularLightPath"))
                        {
                            aGroup.Items["OcularLightPath"].IsExpanded = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the callback given to UseDevices. It edits the Microscope element of the passed
        /// storage in place and does nothing when that element is absent.
        /// </summary>
        private void OnNewMicroscopeConfiguration(IXStorage data)
        {
            IXStorage microscope = data.FindElementById("Microscope");
            if (microscope != null)
            {
                // Motorized and Coded values both lead to the same block.
                if (microscope.GetAttributeValue("Motorization", "Motorized") == "Motorized"
                    || microscope.GetAttributeValue("Motorization", "Motorized") == "Coded")
                {
                    string message = Localizer.Instance.GetGroupedString("LightPathControl", "LicenseViolationNoMotorizedInLiteMessage", "ZEN lite does not support usage of any motorized or coded components!&#xA;&#xA;Please replace all motorized or coded components with a manual one in MTB Configuration!");
                    // The microscope is marked unavailable and broken, with the message as the
                    // reason, and then its nodes are removed.
                    microscope.SetAttributeValue("IsAvailable", false);
                    microscope.SetAttributeValue("IsBroken", true);
                    microscope.SetAttributeValue("IsBrokenReason", message);
                    microscope.RemoveNodes();

                    string title = Localizer.Instance.GetGroupedString("LightPathControl", "LicenseViolationNoMotorizedInLiteTitle", "Motorized or coded components in MTB configuration");
                    // The same message is also logged as an error entry, under its own localized
                    // title.
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, title, message));
                }
            }
        }
    }
}
