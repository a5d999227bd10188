using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;

namespace Tests.Devices
{
    public class LightPathMappingTests
    {
        // A reflected light lamp changer with three lamps after it: the first two take the two
        // headings on offer, the third still gets a heading of its own.
        [Fact]
        public void LampChangerWithThreeLampsGivesEachLampItsOwnHeading()
        {
            var changer = new ReflectedLightLampChanger(new ComponentId("MTBRLLampChanger"));
            LightPathInformation path = changer.GetLightPath(LightPathType.Reflected);
            path.Successors.Add(new LightPathDevice(new ComponentId("MTBRLLamp1")));
            path.Successors.Add(new LightPathDevice(new ComponentId("MTBRLLamp2")));
            path.Successors.Add(new LightPathDevice(new ComponentId("MTBRLLamp3")));

            List<LightPathHeading> headings = LightPathMapping.RLLampChangerSuccessorMapping(
                changer, LightPathHeading.West, LightPathHeading.East, LightPathType.Reflected, false);

            Assert.Equal(3, headings.Count);
            Assert.Equal(3, headings.Distinct().Count());
        }
    }
}
