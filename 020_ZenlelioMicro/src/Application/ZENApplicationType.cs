/*
 * Sets up the system edition, registered as the ZENsystemApplication plug-in. It is offered for a
 * licensed system product or a lite licence that allows more than lite. Its setup matches the pro
 * edition except that the enabled product is system: saving state is on, devices start with the
 * LiMi experiment controller, the shared dimension setups are registered, and the Ocular tab is
 * selected with its OcularLightPath group expanded.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "ZENsystemApplication")]
    public class ZENApplicationType : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.system
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN system";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ZENsystem";
            }
        }

        public override string[] AvailableLeftToolAreaTabs
        {
            get
            {
                return new string[]
                {
                    "Ocular",
                    "Acquisition",
                    "Processing",
                    "Analysis",
                    "Reporting",
                };
            }
        }

        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            // Ocular and Acquisition depend only on a device manager, not on any licence flag.
            if (tabName == "Ocular" || tabName == "Acquisition")
            {
                return ApplicationContext.Current.IsDeviceManagerAvailable;
            }
            else if (tabName == "Analysis")
            {
                // Analysis needs one of two licence flags, and every other tab name returns true.
                return ZENLicensor.Instance.IsEnabledMeasurement || ZENLicensor.Instance.IsEnabledImageAnalysis;
            }
            return true;
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.system;
            // The option is on for the whole time this edition is active.
            Options.Instance.SetValue("IsSaveStateAllowed", true);

            ApplicationContext.Current.UseDevices(true, new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            });

            // Replaces the global dimension setup list with the shared LM list.
            LMApplication.RegisterDimensionSetups();
        }

        public override void FinishInitialization()
        {
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains("Ocular"))
            {
                UIToolAreaTabItem ocularTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items["Ocular"];
                if (ocularTab != null)
                {
                    // The tab is selected before its groups are searched, and the selection stands
                    // even if no group holds OcularLightPath.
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
    }
}
