// Stand-in for the MTB API's interface of a drive with a continual (joystick) speed and acceleration.
namespace ZENLELIO.MTB.Api
{
    public interface IMTBContinualSpeed
    {
        double GetContinualSpeed(string unit);

        double GetContinualAcceleration(string unit);
    }
}
