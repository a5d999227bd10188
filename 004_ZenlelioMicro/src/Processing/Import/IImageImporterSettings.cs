/*
 * Gathers the settings of one image import, from the mode and the file list down to per-axis,
 * channel and naming options. It derives from IXPersistable so the settings can be saved and
 * restored.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Import
{
  public interface IImageImporterSettings : IXPersistable
  {
    ImageImportMode ImportMode { get; set; }

    IList<ImageFileInfo> Files { get; set; }

    ZStackSettings ZStackSettings { get; set; }

    TimeSeriesSettings TimeSeriesSettings { get; set; }

    ScalingSettings Scaling { get; set; }

    TilesSettings TilesSettings { get; set; }

    PositionSettings PositionSettings { get; set; }

    IList<ImportChannelSettings> Channels { get; set; }

    IList<AutomaticImageDimension> Dimensions { get; set; }

    string Prefix { get; set; }

    string Suffix { get; set; }

    bool IsMosaicImage { get; set; }

    /// <summary>
    /// MultiPageFile is the file property that goes with this flag.
    /// </summary>
    bool IsMultiPageImage { get; set; }

    ImageFileInfo MultiPageFile { get; set; }

    bool UseMultiChannelDefinition { get; set; }
  }
}
