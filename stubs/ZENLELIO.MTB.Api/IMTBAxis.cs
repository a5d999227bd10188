// Stand-in for the MTB API's axis (drive) as its components reach it: continual speed, its trigger part, and the position its measuring system reads.
namespace ZENLELIO.MTB.Api
{
    public interface IMTBAxis : IMTBContinualSpeed
    {
        IMTBTrigger Trigger { get; }

        double GetMeasurementPosition(string unit);

        double GetMeasurementOrigin(string unit);
    }
}
