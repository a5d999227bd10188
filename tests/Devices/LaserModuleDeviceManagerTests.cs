using System.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;

namespace Tests.Devices
{
    public class LaserModuleDeviceManagerTests
    {
        // The laser module view is built from the AOTF laser lines of the stand: a line that only
        // the second AOTF carries still gets a laser of its wavelength and a beam combiner, and
        // both sit behind the module shutter on the reflected light path.
        [Fact]
        public void AnAotfLaserLineBecomesALaserAndCombinerBehindTheShutter()
        {
            var line = new LaserLine(ComponentIds.AOTF2LaserLine3);
            line.Configuration.Wavelength = 561.0;
            Microscope.Instance.Register(line);

            var manager = new LaserModuleDeviceManager();

            Laser laser = manager.Devices.OfType<Laser>().Single(d => d.ComponentId.Id == ComponentIds.Laser3.Id);
            Assert.Equal(561.0, laser.Configuration.Wavelength);
            Assert.Contains(manager.Devices, d => d is BeamCombiner && d.ComponentId.Id == ComponentIds.LaserBeamCombiner3.Id);

            BeamPathNode shutter = manager.MicroscopeConfiguration.BeamPaths[LightPathId.ReflectedLightPath];
            Assert.Equal(ComponentIds.LaserModuleShutter.Id, shutter.Name);
            BeamPathNode combiner = shutter.Successors.Single();
            Assert.Equal(ComponentIds.LaserBeamCombiner3.Id, combiner.Name);
            Assert.Equal(ComponentIds.Laser3.Id, combiner.Successors.Single().Name);
        }
    }
}
