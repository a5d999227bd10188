/*
 * Turns a ChartType into a new chart object, each constructed with Rect.Empty bounds, so nothing
 * here gives the chart a size. Both category types build a CategoryChart and differ only in the
 * PlotType set right after construction. A type with no matching case produces null.
 */
using System.Windows;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// factory class of the charts.
  /// <para>
  /// Support Pie-Chart, Donut-Chart, Stacked-Bar-Chart, XY-Chart, Category-Chart, Histogram-Chart and
  /// line profile charts.
  /// </para>
  /// </summary>
  public class ChartFactory
  {
    /// <summary>
    /// Create chart
    /// </summary>
    /// <param name="type">Chart type. <see cref="ChartType"/></param>
    /// <returns>Chart object</returns>
    public static Chart CreateChart(ChartType type)
    {
      // Stays null when the switch has no matching case, and callers then receive null.
      Chart chart = null;

      switch (type)
      {
        case ChartType.Pie:
          chart = new PieChart(Rect.Empty);
          break;
        case ChartType.Donut:
          chart = new DonutChart(Rect.Empty);
          break;
        case ChartType.StackedBar:
          chart = new StackedBarChart(Rect.Empty);
          break;
        // CategoryLine and CategoryBar share one class; the cast sets PlotType on the instance
        // just created.
        case ChartType.CategoryLine:
          chart = new CategoryChart(Rect.Empty);
          ((CategoryChart)chart).PlotType = CategoryPlotType.Line;
          break;
        case ChartType.CategoryBar:
          chart = new CategoryChart(Rect.Empty);
          ((CategoryChart)chart).PlotType = CategoryPlotType.Bar;
          break;
        case ChartType.XYPlot:
          chart = new XYChart(Rect.Empty);
          break;
        case ChartType.Histogram:
          chart = new ImageHistogramChart(Rect.Empty);
          break;
        case ChartType.ImageProfileLine:
          chart = new ImageProfileChart(Rect.Empty);
          break;
        case ChartType.PhysiologyLine:
          chart = new PhysiologyChart(Rect.Empty);
          break;
        case ChartType.UnmixingLine:
          chart = new UnmixingChart(Rect.Empty);
          break;
        case ChartType.LinkamLine:
          chart = new LinkamChart(Rect.Empty);
          break;
      }
      return chart;
    }
  }
}
