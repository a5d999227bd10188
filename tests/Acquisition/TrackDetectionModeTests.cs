using System;
using System.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    public class TrackDetectionModeTests
    {
        // In a process whose environment service is first created by the plug-in registry's own
        // folder lookup (the service sets its provider and then loads an experiment), the registry
        // reads each assembly once and lists the detection modes.
        [Fact]
        public void TheDetectionModesAreListedWhateverTouchesTheRegistryFirst()
        {
            AppDomain domain = AppDomain.CreateDomain("TrackDetectionModeTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var side = (Side)domain.CreateInstanceAndUnwrap(typeof(Side).Assembly.FullName, typeof(Side).FullName);
                Assert.True(side.DetectionModeCount() > 0);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class Side : MarshalByRefObject
        {
            public int DetectionModeCount()
            {
                // As ZenServiceApplication.Initialize begins.
                ApplicationServiceProvider.InjectApplicationServiceProvider(new ApplicationServiceContainer());
                ApplicationEnvironment.ProgramName = "ZEN";
                return TrackDetectionMode.AllDetectionModes.Count();
            }
        }
    }
}
