/*
 * Sets up the pro edition, offered for a licensed pro product or a lite licence that allows more
 * than lite. Initialize enables saving state, starts devices with the LiMi experiment controller
 * and registers the shared dimension setups. FinishInitialization then selects the Ocular tab and
 * expands the first OcularLightPath group it finds. Ocular and Acquisition show only with a device
 * manager, and Analysis only with measurement or image analysis enabled.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "ZENproApplication")]
    public class ZENproApplication : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.pro
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN pro";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ZENpro";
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

        /// <summary>
        /// Processing, Reporting and any name not tested here return true.
        /// </summary>
        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            if (tabName == "Ocular" || tabName == "Acquisition")
            {
                return ApplicationContext.Current.IsDeviceManagerAvailable;
            }
            else if (tabName == "Analysis")
            {
                return ZENLicensor.Instance.IsEnabledMeasurement || ZENLicensor.Instance.IsEnabledImageAnalysis;
            }
            return true;
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.pro;
            // This is set to true on every start, so the option is on while this edition runs,
            // whatever its earlier value.
            Options.Instance.SetValue("IsSaveStateAllowed", true);

            ApplicationContext.Current.UseDevices(true, new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            });

            LMApplication.RegisterDimensionSetups();
        }

        public override void FinishInitialization()
        {
            // Contains guards the indexer lookup, and nothing is selected when the configuration
            // has no Ocular tab.
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains("Ocular"))
            {
                UIToolAreaTabItem ocularTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items["Ocular"];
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
    }
}
