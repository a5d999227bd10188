// Stand-in for the device host's half pupil changer: a Changer at its own place in the microscope (new ComponentId("MTBHalfPupilChanger")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class HalfPupilChanger : Changer
    {
        public HalfPupilChanger()
            : base(new ComponentId("MTBHalfPupilChanger"))
        {
        }

        public HalfPupilChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
