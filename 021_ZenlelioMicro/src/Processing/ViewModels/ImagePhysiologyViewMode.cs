/*
 * Enumerates six view layouts that combine one or many images with one or many charts, each with
 * or without a table.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum ImagePhysiologyViewMode
  {
    ImageChartViewMode,
    ImageChartTableViewMode,
    ImageMultiChartViewMode,
    ImageMultiChartTableViewMode,
    MultiImageMultiChartViewMode,
    MultiImageMultiChartTableViewMode,
  }

  #endregion Enumerations
}
