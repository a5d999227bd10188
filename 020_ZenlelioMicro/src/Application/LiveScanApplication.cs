/*
 * Sets up the livescan edition, offered with a livescan licence checked against "1.2" or with a
 * lite licence that allows more than lite. Initialize starts devices with the LiMi experiment
 * controller and registers the shared dimension setups, and FinishInitialization then selects the
 * Ocular tab. Ocular and Acquisition show only when a device manager is available and login is
 * enabled.
 */
using System;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    public class LiveScanApplication : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.IsLicensed(ZENProductID.LiveScan, "1.2")
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN livescan";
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
                };
            }
        }

        /// <summary>
        /// Tabs other than Ocular and Acquisition are always visible; for example "Processing"
        /// returns true at once, while "Ocular" needs both IsDeviceManagerAvailable and
        /// IsEnabledLogin.
        /// </summary>
        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            return (tabName != "Ocular" && tabName != "Acquisition" )
                || (ApplicationContext.Current.IsDeviceManagerAvailable && ZENLicensor.Instance.IsEnabledLogin);
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.LiveScan;
            
            ApplicationContext.Current.UseDevices(true, new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            });

            // Replaces the global dimension setup list with the shared LM list.
            LMApplication.RegisterDimensionSetups();
        }

        public override void FinishInitialization()
        {
            // Contains is checked before the indexer so that no lookup is made for a tab the UI
            // configuration lacks, and the null test also guards the item that is returned.
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains("Ocular"))
            {
                UIToolAreaTabItem ocularTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items["Ocular"];
                if (ocularTab != null)
                {
                    ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem = ocularTab;
                }
            }
        }
    }
}
