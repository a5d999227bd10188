/*
 * Maps a CategoryPlotType to a new settings object: Bar gets BarPlotSettings, Line and Scatter
 * both get LinePlotSettings, and Pie and Donut both get SlicePlotSettings.
 */
namespace Zenlelio.Micro.Data
{
    public class PlotSettingsFactory
    {

        public static PlotSettings CreatePlotSettings( CategoryPlotType plotType)
        {
            PlotSettings ps = null;
            switch (plotType)
            {
                case CategoryPlotType.Bar:
                    ps = new BarPlotSettings();
                    break;
                case CategoryPlotType.Line:
                    ps = new LinePlotSettings();
                    break;
                case CategoryPlotType.Scatter:
                    ps = new LinePlotSettings();
                    break;
                case CategoryPlotType.Pie:
                    ps = new SlicePlotSettings();
                    break;
                case CategoryPlotType.Donut:
                    ps = new SlicePlotSettings();
                    break;
                // Any other plot type leaves ps null, so the caller receives null and has to check
                // for it before use.
                default:
                    break;
            }
            return ps;
        }
    }
}
