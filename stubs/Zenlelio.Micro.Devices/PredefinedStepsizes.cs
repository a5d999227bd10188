// Stand-in for the device host's preset step sizes of the software autofocus.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Step size presets of the software autofocus, as multiples of the depth of focus
    /// (see AutofocusConfigurator.GetStepSize).
    /// </summary>
    public enum PredefinedStepsizes
    {
        Fine,
        Draft,
        NearestCoarse
    }
}
