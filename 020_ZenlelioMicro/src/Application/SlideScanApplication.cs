/*
 * Sets up the slidescan edition, offered only for a licensed slidescan product or a lite licence
 * that allows more than lite. Initialize turns off saving state, starts devices with the LiMi
 * experiment controller and registers the shared dimension setups. FinishInitialization selects
 * the Scan tab, and Uninitialize turns saving state back on, so the option stays off only while
 * this edition is active. Tab visibility depends on the device manager and on licence flags.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "SlideScanApplication")]
    public class SlideScanApplication : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.SlideScan
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN slidescan";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ZENslidescan";
            }
        }

        public override string[] AvailableLeftToolAreaTabs
        {
            get
            {
                return new string[]
                {
                    "Ocular",
                    "Scan",
                    "Acquisition",
                    "Processing",
                    "Analysis",
                };
            }
        }

        /// <summary>
        /// Scan and Ocular need only a device manager, Acquisition also needs a lite licence, and
        /// Analysis needs measurement or image analysis enabled; any other name, such as
        /// Processing, is always visible.
        /// </summary>
        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            if (tabName == "Scan" || tabName == "Ocular")
            {
                return ApplicationContext.Current.IsDeviceManagerAvailable;
            }
            else if (tabName == "Acquisition")
            {
                // need this check because user might have no license for acquisition at all
                return ApplicationContext.Current.IsDeviceManagerAvailable && ZENLicensor.IsLicensed(ZENProductID.lite, "1.0");
            }
            else if (tabName == "Analysis")
            {
                return ZENLicensor.Instance.IsEnabledMeasurement || ZENLicensor.Instance.IsEnabledImageAnalysis;
            }
            return true;
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.SlideScan;
            // This is set before the devices start, and it stays false until Uninitialize sets it
            // back to true.
            Options.Instance.SetValue("IsSaveStateAllowed", false);

            ApplicationContext.Current.UseDevices(true, new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            });

            LMApplication.RegisterDimensionSetups();
        }

        public override void FinishInitialization()
        {
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains("Scan"))
            {
                UIToolAreaTabItem scanTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items["Scan"];
                if (scanTab != null)
                {
                    ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem = scanTab;
                }
            }
        }

        public override void Uninitialize()
        {
            // The base teardown runs first, and afterwards the option is set to true whatever
            // value it held before Initialize.
            base.Uninitialize();
            Options.Instance.SetValue("IsSaveStateAllowed", true);
        }
    }
}
