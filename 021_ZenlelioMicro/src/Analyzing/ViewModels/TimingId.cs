/*
 * Ids of the timed sections (TimingSection) of the measurements documents: building a new list or
 * table, or updating the one shown.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public enum TimingId
    {
        CreateNewMeasurementsList = 1,
        UpdateMeasurementsList = 2,
        CreateNewMeasurementsTable = 3,
        UpdateMeasurementsTable = 4
    }
}
