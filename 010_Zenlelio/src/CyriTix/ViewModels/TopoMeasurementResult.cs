/*
 * Result types for topography measurements; the profile result carries a length and a height.
 */
namespace CyriTix.ViewModels
{
    public class TopoMeasurementResult
    {
    }

    public class ProfileMeasurementResult : TopoMeasurementResult
    {
        public double Length { get; set; }

        public double Height { get; set; }
    }
}
