/*
 * Provides a device-free edition for processing, analysis and reporting. It is offered when the
 * licensed product is pro, system or slidescan, or when a lite licence also allows more than lite.
 * On start it may switch the enabled product to system, then starts the application context with
 * devices turned off.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Application
{
    [PlugIn(typeof(ApplicationType), "ImageProcessingApplication")]
    public class ImageProcessingApplication : ApplicationType
    {
        public override bool IsAvailable
        {
            get
            {
                return ZENLicensor.LicensedProduct == ZENProductID.pro
                    || ZENLicensor.LicensedProduct == ZENProductID.system
                    || ZENLicensor.LicensedProduct == ZENProductID.SlideScan
                    || (ZENLicensor.IsLicensed(ZENProductID.lite, "1.0") && ZENLicensor.IsMoreThenLiteAllowed());
            }
        }

        public override string Name
        {
            get
            {
                return "Image Processing";
            }
        }

        public override string LocalizerKey
        {
            get
            {
                return "ApplicationNames_ImageProcessing";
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

        public override void Initialize()
        {
            // If any one of the desk, pro or system flags is disabled, the enabled product becomes
            // system; only when all three are already enabled is it left unchanged.
            if (!ZENLicensor.Instance.IsEnabledZENdesk ||
                !ZENLicensor.Instance.IsEnabledZENpro ||
                !ZENLicensor.Instance.IsEnabledZENsystem)
            {
                ZENLicensor.Instance.EnabledProduct = ZENProductID.system;
            }

            ApplicationContext.Current.UseDevices(false, null);
        }
    }
}
