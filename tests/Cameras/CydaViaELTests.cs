using System;
using Xunit;
using Zenlelio.Micro.Cameras.CydaViaEL;

namespace Tests.Cameras
{
    public class CydaViaELTests
    {
        // The driver reads the model identifier from the camera's memory chip and refuses a camera
        // whose chip does not hold it; a new camera's chip is blank, so opening camera 0 through
        // the manager fails and no camera is handed out.
        [Fact]
        public void ManagerRefusesACameraWithoutTheModelIdentifier()
        {
            var manager = new CydaViaELManager();
            Assert.True(manager.Initialize());

            var refused = Assert.Throws<TypeInitializationException>(() => manager.GetCamera(0));
            Assert.Equal("Unsupported camera model.", refused.InnerException.Message);
        }
    }
}
