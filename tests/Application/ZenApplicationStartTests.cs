using System;
using System.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.UI.Configuration;

namespace Tests.Application
{
    /// <summary>
    /// The ZEN program's start without its window (ApplicationStartup, as App runs it): the edition
    /// that the licence leaves, the application object with the device manager, the extensions. In an
    /// application domain of its own, as ExperimentRunTests: the start sets the process's singletons.
    /// </summary>
    public class ZenApplicationStartTests
    {
        [Fact]
        public void WithEveryLicenceRefusedTheStartEnablesZenLiteWithDevicesAndInitializesTheExtensions()
        {
            AppDomain domain = AppDomain.CreateDomain("ZenApplicationStartTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((StartRun)domain.CreateInstanceAndUnwrap(typeof(StartRun).Assembly.FullName, typeof(StartRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public sealed class StartRun : MarshalByRefObject
    {
        public void Run()
        {
            // Mono throws the first load error of the library's WPF-derived types on the first read
            // of its types only (later reads give all types), where .NET gives a ReflectionTypeLoadException.
            try
            {
                typeof(ApplicationStartup).Module.GetTypes();
            }
            catch (TypeLoadException)
            {
            }
            catch (System.IO.FileNotFoundException)
            {
            }

            var startup = new ApplicationStartup();
            startup.Start(null);
            try
            {
                Assert.IsType<ZENLiteApplication>(ApplicationTypeManager.Instance.EnabledApplication);
                Assert.Equal(ZENProductID.lite, ZENLicensor.LicensedProduct);
                Assert.Same(startup.Context, ApplicationContext.Current);
                Assert.True(ApplicationContext.Current.IsInitialized);
                Assert.True(ApplicationContext.Current.IsDeviceManagerAvailable);
                Assert.Equal("Zenlelio.Micro.Components.Cameras.CameraSubHardwareManager", ApplicationContext.Current.DeviceManagerProfile.SubHardwareManagers);

                // The ImageJ extensions can't be created under Mono (their constructor names a WPF
                // control) and are left out here.
                string[] extensions = startup.Extensions.Select(extension => extension.GetType().Name).ToArray();
                Assert.Contains("AnalysisModule", extensions);
                Assert.Contains("DataModule", extensions);
                UIToolArea leftToolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
                foreach (string tab in startup.Edition.AvailableLeftToolAreaTabs)
                {
                    Assert.True(leftToolArea.Items.Contains(tab), tab);
                }

                // DataModule's tab (user interface stage) and AnalysisModule's wizard in the edition's Analysis tab.
                Assert.True(leftToolArea.Items.Contains("Data"));
                Assert.True(leftToolArea.Items["Analysis"].Items["AnalysisToolGroup2"].Items.Contains("Analysis Wizard"));

                // ImageJ's function tree and options page need a ZEN licence: refused, so they stay closed.
                Assert.False(ZENLicensor.Instance.IsEnabledZEN);
            }
            finally
            {
                Assert.True(startup.Exit());
            }

            Assert.Null(ApplicationContext.Current);
            Assert.Null(ApplicationTypeManager.Instance.EnabledApplication);
        }
    }
}
