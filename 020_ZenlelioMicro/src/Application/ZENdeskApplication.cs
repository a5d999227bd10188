/*
 * Sets up the desk edition for work without acquisition. It is offered for a licensed desk product
 * or a lite licence that allows more than lite, and it lists Processing, Analysis and Reporting.
 * Analysis is hidden unless measurement or image analysis is enabled. Initialize passes the LiMi
 * experiment controller profile with devices turned off, then registers the shared dimension
 * setups.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "ZENdeskApplication")]
    public class ZENdeskApplication : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.desk
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "ZEN desk";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ZENdesk";
            }
        }

        public override string[] AvailableLeftToolAreaTabs
        {
            get
            {
                return new string[]
                {
                    "Processing",
                    "Analysis",
                    "Reporting",
                };
            }
        }

        /// <summary>
        /// Any name other than Analysis returns true; Analysis needs at least one of the two
        /// analysis licence flags.
        /// </summary>
        public override bool IsLeftToolAreaTabVisible(string tabName)
        {
            return tabName != "Analysis"
                || ZENLicensor.Instance.IsEnabledMeasurement
                || ZENLicensor.Instance.IsEnabledImageAnalysis;
        }

        public override void Initialize()
        {
            ZENLicensor.Instance.EnabledProduct = ZENProductID.desk;

            // initialize for analysis purposes       
            ApplicationContext.Current.UseDevices(false, new DeviceManagerServiceProfile()
            {
                ExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController",
            });

            LMApplication.RegisterDimensionSetups();
        }
    }
}
