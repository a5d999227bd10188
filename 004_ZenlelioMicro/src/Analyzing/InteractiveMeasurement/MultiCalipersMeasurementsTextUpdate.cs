/*
 * Declares an IMeasurementTextUpdate implementation whose only member is an empty constructor.
 */
namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class MultiCalipersMeasurementsTextUpdate : IMeasurementTextUpdate
    {
        public MultiCalipersMeasurementsTextUpdate()
        {
        }
    }
}
