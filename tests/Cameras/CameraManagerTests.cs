using System;
using Xunit;
using Tests.Service;

namespace Tests.Cameras
{
    /// <summary>
    /// The service opens the cameras of every camera plug-in's manager, as the program picks them.
    /// </summary>
    public class CameraManagerTests
    {
        // The CydaVia EL (003) and CydaVia (016) managers are among them; without their SDK or a
        // camera here they find none (or fail), and the service goes on with the test cameras.
        [Fact]
        public void TheServiceJoinsTheCydaViaManagersBesideTheTestCameras()
        {
            AppDomain domain = AppDomain.CreateDomain("CameraManagerTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var service = (HardwareMoveTests.ServiceSide)domain.CreateInstanceAndUnwrap(typeof(HardwareMoveTests.ServiceSide).Assembly.FullName, typeof(HardwareMoveTests.ServiceSide).FullName);
                string[] found = service.CameraManagersAndComponents();

                Assert.Contains("CydaViaEL", found);
                Assert.Contains("CydaViaMR", found);
                Assert.Contains("TestCam", found);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
