// How the sample holder calibration wizard measures the template: by the edges of its shapes, by their center points, by the edges of a single shape, or by a reference point.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum TemplateCalibrationMethod
    {
        SearchShapeEdges,
        SearchShapeCenterPoints,
        SearchSingleShapeEdges,
        SearchReferencePoint
    }
}
