/*
 * Names four sides for a chart legend, with implicit values zero to three.
 */
namespace Zenlelio.Micro.Data.Views
{
    public enum ChartLegendPositions
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
