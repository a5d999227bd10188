/*
 * Backs the movie export screen. It holds the user's choices: movie writer, video format and size,
 * frame rate, aspect ratio, resize mode, source frame timing, dimension order and prefix. Most of
 * these are written straight into the export function's MovieExportSettings. Choosing a writer
 * rebuilds the list of video formats from that writer's format info. Picking an entry copies its
 * size, rate and aspect ratio into the editable current-format properties, and each of those
 * setters pushes the values back into the settings. Changes that affect the result restart a 500
 * ms timer, which then recomputes image count and duration. Frame durations are counted in 90 kHz
 * ticks throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.GUI;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  /// View model for the movie export function. It also implements the batch interfaces, so the same
  /// settings can be saved to and reloaded from batch XML.
  /// </summary>
  [DataContextEntry("MovieExportViewModel")]
  public sealed class MovieExportViewModel : ExportBaseSettingsViewModel<MovieExport>,
                                             IBatchableFunctionViewModel, IGetFunction
  {
    #region helper classes

    /// <summary>
    /// Display item for the movie writer combo box, keyed by writer CLSID in the movieWriters
    /// dictionary.
    /// </summary>
    private class MovieWriterClassInfoWrapper
    {
      private string longDisplayName;
      private string friendlyName;

      public MovieWriterClassInfoWrapper(string friendlyName, string longDisplayName)
      {
        this.longDisplayName = longDisplayName;
        this.friendlyName = friendlyName;
      }

      /// <summary>
      /// Prefers the long display name and falls back to the friendly name when the long name is
      /// null or empty.
      /// </summary>
      public override string ToString()
      {
        if (string.IsNullOrEmpty(longDisplayName))
        {
          return friendlyName;
        }
        return longDisplayName;
      }
    }

    /// <summary>
    /// One entry of the video format list. It has three kinds, one per constructor: a fixed writer
    /// format, the editable user-defined entry, and the original-size entry. Only the user-defined
    /// entry stores freeFormatInfo, so IsFixedVideoFormat is false only for that entry. The
    /// original-size entry therefore counts as fixed and cannot be edited.
    /// </summary>
    private sealed class FixedMVVideoInfoWrap
    {
      private bool isOriginalSize;

      private MovieWriterVideoInfo movieVideoInfo;
      private MovieWriterFreeVideoInfo? freeFormatInfo;

      public FixedMVVideoInfoWrap(MovieWriterVideoInfo videoInfo)
      {
        movieVideoInfo = videoInfo;
      }

      public FixedMVVideoInfoWrap(MovieWriterFreeVideoInfo freeFormatInfo)
      {
        this.freeFormatInfo = freeFormatInfo;
      }

      /// <summary>
      /// Builds the original-size entry. Its size is computed from the image document, or is
      /// 360x288 when no document is loaded. It uses square pixels and a frame duration of 18000
      /// ticks, which is 90000 / 18000 = 5 fps. The freeFormatInfo argument is only passed to the
      /// size calculation and is not stored.
      /// </summary>
      public FixedMVVideoInfoWrap(MovieWriterFreeVideoInfo freeFormatInfo, ImageDocument imgDoc)
      {
        if (imgDoc != null)
        {
          int width, height;
          MovieExport.CalculateVideoInfoFromImageDocument(imgDoc, freeFormatInfo, out width, out height);

          movieVideoInfo.Width = width;
          movieVideoInfo.Height = height;
        }
        else
        {
          movieVideoInfo.Width = 360;
          movieVideoInfo.Height = 288;
        }
        movieVideoInfo.AspectRatio = MovieAspectRatio.SquarePixels;
        movieVideoInfo.FrameDuration = 18000;

        isOriginalSize = true;
      }

      public MovieWriterVideoInfo VideoInfo
      {
        get { return movieVideoInfo; }
      }

      public bool IsFixedVideoFormat
      {
        get { return !freeFormatInfo.HasValue; }
      }

      public bool IsOriginalSizeVideoFormat
      {
        get { return isOriginalSize; }
      }

      /// <summary>
      /// Seeds the user-defined entry with another entry's size, rate and aspect ratio. Calling it
      /// on a fixed or original-size entry throws, because those have no freeFormatInfo.
      /// </summary>
      public void SetFrom(FixedMVVideoInfoWrap other)
      {
        if (IsFixedVideoFormat)
        {
          throw new InvalidOperationException("must only be called for a free format instance");
        }
        movieVideoInfo = other.VideoInfo;
      }

      // just overridden that ComboBox renders the right thing
      public override string ToString()
      {
        // The original-size check must come first, because that entry also reports
        // IsFixedVideoFormat as true.
        if (IsOriginalSizeVideoFormat)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatOriginalSize", "Original Size");
        }

        if (IsFixedVideoFormat)
        {
          // first: check for ready made settings
          string readyMade = TryToGetReadyMadeText();
          if (!string.IsNullOrEmpty(readyMade))
          {
            return readyMade;
          }
          else
          {
            StringBuilder strBuilder = new StringBuilder();

            string fmtString = Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatFormatString", "{0}x{1} {2:F2} fps");

            // The rate is derived from 90 kHz ticks. For example, a 1024x768 format with duration
            // 9000 shows as "1024x768 10.00 fps".
            strBuilder.AppendFormat(fmtString, VideoInfo.Width, VideoInfo.Height,
                                    (90000d / VideoInfo.FrameDuration));             //pattern: 720x576 25 fps
            return strBuilder.ToString();
          }
        }
        else
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatUserDefined", "User Defined");  
        }
      }

      /// <summary>
      /// Maps exact width, height and duration combinations to named broadcast formats. For
      /// example, 720x576 with 3600 ticks is 90000 / 3600 = 25 fps, and 3003 ticks gives 29.97 fps.
      /// Any other combination returns null, so the caller falls back to the generic text.
      /// </summary>
      private string TryToGetReadyMadeText()
      {
        if (VideoInfo.Width == 720 && VideoInfo.Height == 576 && VideoInfo.FrameDuration == 3600)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatStdPAL", "720x576 / 25fps (PAL 576p/25)");
        }
        else if (VideoInfo.Width == 720 && VideoInfo.Height == 480 && VideoInfo.FrameDuration == 3003)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatStdNTSC", "720x480 / 29.97fps (NTSC)");
        }
        else if (VideoInfo.Width == 1280 && VideoInfo.Height == 720 && VideoInfo.FrameDuration == 1800)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatHD720.50p", "1280x720 / 50fps (HD 720p/50)");
        }
        else if (VideoInfo.Width == 1920 && VideoInfo.Height == 1080 && VideoInfo.FrameDuration == 3600)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatHD1080.PAL", "1920x1080 / 25fps (HD 1080p/25)");
        }
        else if (VideoInfo.Width == 1920 && VideoInfo.Height == 1080 && VideoInfo.FrameDuration == 3003)
        {
          return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_VideoFormatHD1080.NTSC", "1920x1080 / 29.97fps (HD 1080p/29.97)");
        }
        return null;
      }
    }

    /// <summary>
    /// Display item for the aspect ratio choices. Values other than the three listed are shown by
    /// their enum name.
    /// </summary>
    private class MovieAspectRatioInfoWrap
    {
      private MovieAspectRatio aspectRatio;

      public MovieAspectRatioInfoWrap(MovieAspectRatio ar)
      {
        aspectRatio = ar;
      }

      public override string ToString()
      {
        switch (aspectRatio)
        {
          case MovieAspectRatio.FourByThree: return "4 : 3";
          case MovieAspectRatio.SixteenByNine: return "16 : 9";
          case MovieAspectRatio.SquarePixels: return "square pixels";
          default: return aspectRatio.ToString();
        }
      }
    }

    /// <summary>
    /// Display item for resize modes, with a localized text, an icon object and an icon source
    /// string for each mode. Unknown modes fall back to the enum name, no icon and an empty source.
    /// </summary>
    private class MovieResizeModeWrap
    {
      private MovieResizeMode resizeMode;

      public MovieResizeModeWrap(MovieResizeMode resizeMode)
      {
        this.resizeMode = resizeMode;
      }

      public string Text
      {
        get
        {
          switch (resizeMode)
          {
            case MovieResizeMode.FitAll:
              return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_ResizeModeFitAll", "FitAll (Uniform)");
            case MovieResizeMode.FitAndCrop:
              return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_ResizeModeFitAndCrop", "Fit and Crop (UniformToFil)");
            case MovieResizeMode.FitAndStretch:
              return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_ResizeModeFitAndStretch", "Fit and Stretch (Fill)");
            case MovieResizeMode.Crop:
              return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_ResizeModeCrop", "Crop (None)");
          }
          return resizeMode.ToString();
        }
      }

      public object Icon
      {
        // A new icon instance is created on every read.
        get
        {
          switch (resizeMode)
          {
            case MovieResizeMode.FitAll:
              return new Zenlelio.Micro.Resources.Icons.ProcessingFitAll();
            case MovieResizeMode.FitAndCrop:
              return new Zenlelio.Micro.Resources.Icons.ProcessingFitAndCrop();
            case MovieResizeMode.FitAndStretch:
              return new Zenlelio.Micro.Resources.Icons.ProcessingFitAndStretch();
            case MovieResizeMode.Crop:
              return new Zenlelio.Micro.Resources.Icons.ProcessingCrop();
          }
          return null;
        }
      }

      public string IconSource
      {
        get
        {
          // Each icon source is the assembly name and the icon type name, separated by a
          // semicolon.
          switch (resizeMode)
          {
            case MovieResizeMode.FitAll:
              return "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.ProcessingFitAll";
            case MovieResizeMode.FitAndCrop:
              return "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.ProcessingFitAndCrop";
            case MovieResizeMode.FitAndStretch:
              return "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.ProcessingFitAndStretch";
            case MovieResizeMode.Crop:
              return "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.ProcessingCrop";
          }
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Display item for the source frame timing modes offered in TimePerFrameModes.
    /// </summary>
    private class SourceFrameDurationModeWrap
    {
      private SourceFrameDurationMode frameDurationMode;

      public SourceFrameDurationModeWrap(SourceFrameDurationMode mode)
      {
        frameDurationMode = mode;
      }
      
      public override string ToString()
      {
        switch (frameDurationMode)
        {
          case SourceFrameDurationMode.FixedDuration: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SrcFrameDurFixedDuration", "Fixed duration");
          case SourceFrameDurationMode.OneToOne: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SrcFrameDurOneToOne", "1 frame per image");
          case SourceFrameDurationMode.UseAcquisitionTime: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SrcFrameDurAcqTime", "Acquisition time");
          default: return frameDurationMode.ToString();
        }
      }
    }

    /// <summary>
    /// One row of the dimension order list shown to the user. It keeps the ImageDimension so the
    /// order can be written back as enum names.
    /// </summary>
    public class DimensionOrderElement
    {
      private ImageDimension imgDim;

      public DimensionOrderElement(ImageDimension dim)
      {
        imgDim = dim;
      }

      public ImageDimension ImageDimension { get { return imgDim; } }

      public override string ToString()
      {
        switch (imgDim)
        {
          case ImageDimension.C: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimC", "Channels");
          case ImageDimension.Z: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimZ", "Z-Stack");
          case ImageDimension.T: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimT", "Timelapse");
          case ImageDimension.S: return Zenlelio.Micro.Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimS", "Positions");
          default: return imgDim.ToString();
        }
      }
    }



    #endregion

    #region fields

    /// <summary>
    /// Working copy of the current video format. The Sync step copies these into
    /// MovieExportSettings. currentVFFrameDuration is in 90 kHz ticks.
    /// </summary>
    private int currentVFWidth;
    private int currentVFHeight;
    private int currentVFMaxHeight;
    private int currentVFMaxWidth;
    private double currentVFFrameDuration;
    private MovieAspectRatio currentVFAspectRatio;
    /// <summary>
    /// Writers by CLSID. Replaced as a whole by UpdateImageWriters.
    /// </summary>
    private IDictionary<Guid, MovieWriterClassInfoWrapper> movieWriters;
    /// <summary>
    /// CLSID of the last listed writer whose friendly name contains "JPEG". It stays Guid.Empty
    /// when no such writer exists, and then Reset leaves the writer unchanged.
    /// </summary>
    private Guid defaultMovieWriter;
    /// <summary>
    /// Key into fixedVideoInfos. Keys run from 0 upward with no gaps, in the order
    /// UpdateImageWriterOptions adds them.
    /// </summary>
    private int fixedVideoInfoIndex;
    private IDictionary<int, FixedMVVideoInfoWrap> fixedVideoInfos;
    private IDictionary<MovieAspectRatio, MovieAspectRatioInfoWrap> movieAspectRatio;
    private IDictionary<SourceFrameDurationMode, SourceFrameDurationModeWrap> timePerFrameModes;
    private IDictionary<MovieResizeMode, MovieResizeModeWrap> resizeModes;
    [NotNull]
    private readonly MovieExport movieExport;
    private ObservableCollection<DimensionOrderElement> dimensionOrder;
    private int dimensionOrderSelectedIndex;
    /// <summary>
    /// A value of -1 means the statistics are not known yet. They are set at startup and again
    /// whenever the image changes, until the timer callback fills them in.
    /// </summary>
    private long imageCount = -1;
    private long totalDuration = -1;

    #endregion

    /// <summary>
    /// required for correct sorting of elements; make sure to sort positions before other dims
    /// </summary>
    /// <param name="element">element to 'calculate' sort order for</param>
    /// <returns>bigger number means higher position in list</returns>
    private static int DimToSortOrder(DimensionOrderElement element)
    {
      ImageDimension dim = element.ImageDimension;
      if (dim == ImageDimension.S)
      {
        return 1;
      }

      return 0;
    }



    #region ctor

    /// <summary>
    /// The order of these steps matters. dimensionOrder must exist before OnNewImageDocument fills
    /// it. movieExport must be set before UpdateImageWriters queries the available writers.
    /// OnNewImageDocument builds the format list a second time, now against the current image.
    /// </summary>
    public MovieExportViewModel(FunctionViewModel functionViewModel) : base(functionViewModel)
    {
      #region fill movieWriters
      // Placeholder only; UpdateImageWriters replaces this dictionary a few lines below.
      movieWriters = new Dictionary<Guid, MovieWriterClassInfoWrapper>(5);
      #endregion

      #region fill fixedVideoInfos
      fixedVideoInfos = new Dictionary<int, FixedMVVideoInfoWrap>();
      #endregion

      #region fill movie aspect ratio
      movieAspectRatio = new Dictionary<MovieAspectRatio, MovieAspectRatioInfoWrap>();
      movieAspectRatio.Add(MovieAspectRatio.FourByThree, new MovieAspectRatioInfoWrap(MovieAspectRatio.FourByThree));
      movieAspectRatio.Add(MovieAspectRatio.SixteenByNine, new MovieAspectRatioInfoWrap(MovieAspectRatio.SixteenByNine));
      movieAspectRatio.Add(MovieAspectRatio.SquarePixels, new MovieAspectRatioInfoWrap(MovieAspectRatio.SquarePixels));
      #endregion

      dimensionOrder = new System.Collections.ObjectModel.ObservableCollection<DimensionOrderElement>();

      movieExport = Function;

      movieExport.SetHasViewModel();
      UpdateImageWriters();

      OnNewImageDocument();

      CommandSink.RegisterCommand(MoveDimensionDownCommand,
        (param) => CanMoveDimensionDown,
        (param) => MoveDimensionDown());
      CommandSink.RegisterCommand(MoveDimensionUpCommand,
        (param) => CanMoveDimensionUp,
        (param) => MoveDimensionUp());
      CommandSink.RegisterCommand(ResetToDefaultSettingsCommand,
        (param) => true,
        (param) => Reset());

      // Only user-defined duration and one frame per image are offered as source timing modes.
      timePerFrameModes = new Dictionary<SourceFrameDurationMode, SourceFrameDurationModeWrap>(3);
      timePerFrameModes.Add(SourceFrameDurationMode.FixedDuration, new SourceFrameDurationModeWrap(SourceFrameDurationMode.FixedDuration));
      timePerFrameModes.Add(SourceFrameDurationMode.OneToOne, new SourceFrameDurationModeWrap(SourceFrameDurationMode.OneToOne));

      resizeModes = new Dictionary<MovieResizeMode, MovieResizeModeWrap>(4);
      resizeModes.Add(MovieResizeMode.FitAll, new MovieResizeModeWrap(MovieResizeMode.FitAll));
      resizeModes.Add(MovieResizeMode.FitAndCrop, new MovieResizeModeWrap(MovieResizeMode.FitAndCrop));
      resizeModes.Add(MovieResizeMode.FitAndStretch, new MovieResizeModeWrap(MovieResizeMode.FitAndStretch));
      resizeModes.Add(MovieResizeMode.Crop, new MovieResizeModeWrap(MovieResizeMode.Crop));
   
    }

    /// <summary>
    /// Parameterless form used for batch processing. It wraps a newly created batch function view
    /// model.
    /// </summary>
    public MovieExportViewModel() : this(FunctionViewModel.CreateBatchFunctionViewModel())
    {
    }

    #endregion

    #region properties

      /// <summary>
      /// Exposed as non-generic IDictionary for binding. Reading a missing key through this
      /// interface returns null rather than throwing, which UpdateImageWriterOptions depends on.
      /// </summary>
      public IDictionary FixedVideoInfos
      {
        get
        {
          return fixedVideoInfos as IDictionary;
        }
      private set
      {
        fixedVideoInfos = value as IDictionary<int, FixedMVVideoInfoWrap>;
        OnPropertyChanged("FixedVideoInfos");
      }
    }

    #region multichannel

    /// <summary>
    /// The channel mode changes how many images are exported, so statistics are recomputed.
    /// </summary>
    public override MultichannelMode MultiChannelMode
    {
      set
      {
        base.MultiChannelMode = value;
        TriggerUpdateStatistics();
      }
    }

    #endregion

    #region fixedVideoFormat | userDefVideoFormat

    /// <summary>
    /// zero-based index
    /// </summary>
    public int FixedVideoInfoIndex
    {
      get
      {
        return fixedVideoInfoIndex;
      }
      // The previous entry is read before the index changes, so UpdateCurrentVideoFormat can copy
      // a fixed format into the user-defined entry. It is looked up in whatever dictionary is
      // current at that moment. When called from UpdateImageWriterOptions, that is already the
      // rebuilt list.
      set
      {
        FixedMVVideoInfoWrap prevInfo = GetFixedVideoInfoForIndex(fixedVideoInfoIndex);

        fixedVideoInfoIndex = value;
        UpdateCurrentVideoFormat(prevInfo);
        OnPropertyChanged("FixedVideoInfoIndex");
        OnPropertyChanged("CurrentVideoFormat_IsEditable");
      }
    }

    #endregion

    #region subset

    /// <summary>
    /// MovieExport seems to use every image, so we need to update
    /// image count and total duration
    /// </summary>
    public override SubSetSelectionMode SubSetSelectionMode
    {
      get
      {
        return base.SubSetSelectionMode;
      }
      // Changing the subset mode changes which images go into the movie, so the statistics are
      // rescheduled.
      set
      {
        base.SubSetSelectionMode = value;
        TriggerUpdateStatistics();
      }
    }

    #endregion

    #region source.FriendlyName

    public IDictionary TimePerFrameModes
    { 
      get
      {
        return timePerFrameModes as IDictionary; 
      }
    }

    /// <summary>
    /// Stored directly in the export settings. Also raises SourceFrameDuration_IsEnabled, because
    /// the frame rate editor is only enabled for the user-defined mode.
    /// </summary>
    public SourceFrameDurationMode TimePerFrameMode
    {
      get
      {
        return MovieExportSettings.SourceFrameDurationMode;
      }
      set
      {
        MovieExportSettings.SourceFrameDurationMode = value;
        OnPropertyChanged("TimePerFrameMode");
        OnPropertyChanged("SourceFrameDuration_IsEnabled");
        TriggerUpdateStatistics();
      }
    }

    public double SourceUserDefinedFrameRateMaxFramerate
    {
      get
      {
        return 100d;
      }
    }

    public double SourceUserDefinedFrameRateMinFramerate
    {
      get
      {
        return 0.1;
      }
    }

    #endregion

    #region resizeMode

    public IDictionary ResizeModes
    {
      get
      {
        return resizeModes as IDictionary;
      }
    }

    /// <summary>
    /// The resize mode is kept in the export settings, and statistics are rescheduled after a
    /// change.
    /// </summary>
    public MovieResizeMode ResizeMode
    {
      get
      {
        return MovieExportSettings.ResizeMode;
      }
      set
      {
        MovieExportSettings.ResizeMode = value;
        OnPropertyChanged("ResizeMode");
        TriggerUpdateStatistics();
      }
    }

    #endregion

    #region current video format

    /// <summary>
    /// Upper bound for the width editor. UpdateCurrentVideoFormat sets it to 2000 for every format.
    /// </summary>
    public int CurrentVideoFormat_MaxWidth 
    {
      get
      {
        return currentVFMaxWidth;
      }
      set
      {
        currentVFMaxWidth = value;
        OnPropertyChanged("CurrentVideoFormat_MaxWidth");
      }
    }

    public int CurrentVideoFormat_MinWidth
    {
      get
      {
        return 100;
      }
    }

    public int CurrentVideoFormat_MaxHeight
    {
      get
      {
        return currentVFMaxHeight;
      }
      set
      {
        currentVFMaxHeight = value;
        OnPropertyChanged("CurrentVideoFormat_MaxHeight");
      }
    }

    public int CurrentVideoFormat_MinHeight
    {
      get
      {
        return 100;
      }
    }

    public int CurrentVideoFormat_Height
    {
      get
      {
        return currentVFHeight;
      }
      // Each size, rate or aspect setter syncs all current-format values into the settings at
      // once. While a format is being applied, a partly updated set is written first and then
      // overwritten by the later setters.
      set
      {
        currentVFHeight = value;
        OnPropertyChanged("CurrentVideoFormat_Height");
        SyncMovieExportSettings();
    }
    }

    public int CurrentVideoFormat_Width
    { 
      get
      {
        return currentVFWidth;
      }
      set
      {
        currentVFWidth = value;
        OnPropertyChanged("CurrentVideoFormat_Width");
        SyncMovieExportSettings();
      }
    }

    /// <summary>
    /// Only the user-defined entry can be edited. The result is false when the index has no entry,
    /// for example before any writer format info has loaded.
    /// </summary>
    public bool CurrentVideoFormat_IsEditable
    {
      get
      {
        FixedMVVideoInfoWrap wrap = GetFixedVideoInfoForIndex(FixedVideoInfoIndex);
        if (wrap == null)
        {
          return false;
        }
        else
        {
          return !wrap.IsFixedVideoFormat;
        }
      }
    }

    public double CurrentVideoFormat_MaxFramerate
    { 
      get
      {
        return 100d;
      }
    }

    public double CurrentVideoFormat_MinFramerate
    {
      get
      {
        return 0.1;
      }
    }

    public double CurrentVideoFormat_Framerate
    {
      get
      {
        return CalcFramerateFPS(currentVFFrameDuration);
      }
      // The rate is converted to a tick duration before it is stored. For example, 25 fps becomes
      // 90000 / 25 = 3600 ticks.
      set
      {
        currentVFFrameDuration = CalcFrameDuration(value);
        OnPropertyChanged("CurrentVideoFormat_Framerate");
        SyncMovieExportSettings();
        TriggerUpdateStatistics();
      }
    }

    public MovieAspectRatio CurrentVideoFormat_AspectRatio
    {
      get
      {
        return currentVFAspectRatio;
      }
      set
      {
        currentVFAspectRatio = value;
        OnPropertyChanged("CurrentVideoFormat_AspectRatio");
        SyncMovieExportSettings();
      }
    }

    #endregion

    public bool SourceFrameDuration_IsEnabled
    {
      get
      {
        if (TimePerFrameMode == SourceFrameDurationMode.FixedDuration)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Reads and writes the user-defined source rate, which is stored as a duration in 90 kHz
    /// ticks.
    /// </summary>
    public double SourceUserDefinedFrameRate
    {
      get
      {
        return 90000d / MovieExportSettings.SourceFrameDuration90kHz;
      }
      set
      {
        // range checking
        double newValue;
        // Clamps to the range 0.1 to 100 fps. For example, 200 becomes 100 and is stored as 900
        // ticks; 0.05 becomes 0.1 and is stored as 900000 ticks.
        if (value < SourceUserDefinedFrameRateMinFramerate)
        {
          newValue = SourceUserDefinedFrameRateMinFramerate;
        }
        else if (value > SourceUserDefinedFrameRateMaxFramerate)
        {
          newValue = SourceUserDefinedFrameRateMaxFramerate;
        }
        else
        {
          newValue = value;
        }

        // update
        MovieExportSettings.SourceFrameDuration90kHz = 90000d / newValue;
        OnPropertyChanged("SourceUserDefinedFrameRate");
        TriggerUpdateStatistics();
      }
    }

    public IDictionary MovieWriters
    {
      get
      {
        return movieWriters as IDictionary;
      }
    }

    public Guid MovieWriterClsid
    {
      get
      {
        return MovieExportSettings.MovieWriterClsid;
      }
      // The format list is only rebuilt when the CLSID actually changes. That is why LoadFromXml
      // and Reset briefly set Guid.Empty to force a rebuild for the same writer.
      set
      {
        if (MovieExportSettings.MovieWriterClsid != value)
        {
          MovieExportSettings.MovieWriterClsid = value;
          UpdateImageWriterOptions();
          OnPropertyChanged("MovieWriterClsid");
          OnPropertyChanged("ImageWriterOptions");
        }
      }
    }

    public ExportImageWriterOptions ImageWriterOptions
    {
      get
      {
        return MovieExportSettings.ImageWriterOptions;
      }
      set
      {
        MovieExportSettings.ImageWriterOptions = value;

        OnPropertyChanged("ImageWriterOptions");
      }
    }

    public IDictionary MovieAspectRatios
    { 
      get
      {
        return movieAspectRatio as IDictionary; 
      }
    }

    public long ImageCount
    {
      get
      {
        return imageCount;
      }
      set
      {
        imageCount = value;
        OnPropertyChanged("ImageCount");
      }
    }

    public long TotalDuration
    {
      get
      {
        return totalDuration;
      }
      set
      {
        totalDuration = value;
        OnPropertyChanged("TotalDuration");
      }
    }

    public string DestinationFolder
    {
      get
      {
        return MovieExportSettings.DestinationFolder;
      }
      set
      {
        MovieExportSettings.DestinationFolder = value;
        OnPropertyChanged("DestinationFolder");
      }
    }

    #region dest folder

    /// <summary>
    /// The destination folder can only be chosen outside a batch run. The two Visibility properties
    /// below hide the related controls in a batch run in the same way.
    /// </summary>
    public bool DestinationFolderSelectionEnabled
    {
      get
      {
        return !movieExport.IsOperatingInBatchContext;
      }
    }

    #endregion

    #region hide on batch

    public Visibility PrefixUIElementsVisibility
    {
      get
      {
        if (!movieExport.IsOperatingInBatchContext)
        {
          return Visibility.Visible;
        }
        return Visibility.Collapsed;
      }
    }

    public Visibility DestinationFolderSelectionUIElementsVisibility
    {
      get
      {
        if (!movieExport.IsOperatingInBatchContext)
        {
          return Visibility.Visible;
        }
        return Visibility.Collapsed;
      }
    }

    #endregion

    public string Prefix
    {
      get
      {
        return MovieExportSettings.Prefix;
      }
      // The value is passed through NormalizePrefix before it is stored, so reading Prefix back
      // may not return exactly what was assigned.
      set
      {
        MovieExportSettings.Prefix = NormalizePrefix(value);
        OnPropertyChanged("Prefix");
      }
    }

    #endregion

    protected override void OnSubsetStringChanged()
    {
      TriggerUpdateStatistics();
    }

    /// <summary>
    /// Returns null when there is no function, so members that use it expect Function to be set.
    /// </summary>
    private MovieExportSettings MovieExportSettings
    {
      get
      {
        if (Function == null)
        {
          return null;
        }
        return Function.MovieExportSettings;
      }
    }

    protected override ExportBaseSettings ExportBaseSettings
    {
      get { return MovieExportSettings; }
    }

    /// <summary>
    /// Writes go through CurrentVideoFormat_Framerate, so one path does the tick conversion, the
    /// sync and the statistics update. Converting a duration to a rate and back returns the same
    /// duration, apart from floating-point rounding.
    /// </summary>
    private double CurrentVideoFormat_FrameDuration
    {
      get
      {
        return currentVFFrameDuration;
      }
      set
      {
        CurrentVideoFormat_Framerate = CalcFramerateFPS(value);
      }
    }

    #region FunctionViewModel

    /// <summary>
    /// called by batch load
    /// <remarks>use this here as base is doing other stuff
    /// needed by LoadFromXml</remarks>
    /// </summary>
    /// <param name="st"></param>
    public override void LoadFromXml(IXStorage st)
    {
      // The base restores the function settings first. The view-model-only values are applied
      // afterwards, on top of that result.
      base.LoadFromXml(st);

      // Sets the writer to Guid.Empty and back so the setter sees a change. This rebuilds the
      // format list for the loaded writer even when the CLSID did not change.
      Guid movieWriter = MovieWriterClsid;
      MovieWriterClsid = Guid.Empty;
      MovieWriterClsid = movieWriter;

      // The -1 defaults mean a missing element. The saved size is applied only when both
      // dimensions are positive and the index exists in the rebuilt list. Width and height are
      // restored only for the user-defined entry, because the other entries carry their own sizes.
      BatchXmlHelper.LoadViewModelParameters(st, delegate(IXStorage storage)
        {
          int sizeX = storage.GetElementValue("Width", -1);
          int sizeY = storage.GetElementValue("Height", -1);
          int index = storage.GetElementValue("FixedIndex", -1);

          if (sizeX > 0 && sizeY > 0 && index >= 0)
          {
            FixedMVVideoInfoWrap prevInfo = GetFixedVideoInfoForIndex(index);
            if (prevInfo != null)
            {
              FixedVideoInfoIndex = index;

              if (!prevInfo.IsFixedVideoFormat && !prevInfo.IsOriginalSizeVideoFormat)
              {
                CurrentVideoFormat_Width = sizeX;
                CurrentVideoFormat_Height = sizeY;
              }
            }
          }
        });

    }

    public override void SaveToXml(IXStorage st)
    {
      
      // Saves the current size and list index next to the function's own settings, so LoadFromXml
      // can select the same format entry again.
      BatchXmlHelper.SaveViewModelParameters(st, delegate(IXStorage storage)
        {
          storage.SetElementValue("Width", CurrentVideoFormat_Width);
          storage.SetElementValue("Height", CurrentVideoFormat_Height);
          storage.SetElementValue("FixedIndex", FixedVideoInfoIndex);
        });
        base.SaveToXml(st);
    }

    bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
    {
      // The view model is reloaded only if the merge reports success, so a failed merge leaves the
      // current UI state unchanged.
      bool retVal = BatchXmlHelper.MergeAndApplyParameters(parameters, Function, FunctionViewModel.OnFunctionPropertyValueChanged);

      if (retVal)
      {
        LoadFromXml(parameters);
      }

      return retVal;
    }

    public override void ResetFunctionParameters()
    {
      // Resets the view model's settings first, then lets the base reset the function parameters.
      Reset();
      base.ResetFunctionParameters();
    }

    #endregion

    private void UpdateStatisticsEventCore()
    {
      MovieExport export = movieExport;
      // The callback writes both values through their setters, which raise change notifications
      // for the bound count and duration.
      export.CalculateStatistics(delegate(MovieExport.MovieStatistics stat)
                                   {
                                     ImageCount = stat.ImageCount;
                                     TotalDuration = stat.Duration;
                                   });
    }

    /// <summary>
    /// A new image can have different dimensions, sizes and defaults. So it rebuilds the dimension
    /// order, format list and prefix, marks the statistics unknown, and schedules a recalculation.
    /// </summary>
    protected override void OnImageChanged()
    {
      base.OnImageChanged();
      OnNewImageDocument();

      ImageCount = -1;
      TotalDuration = -1;
      TriggerUpdateStatistics();
    }

    protected override void Update()
    {
      // The ROI state depends on the current image, so it is refreshed before the base update
      // runs.
      UpdateROISelectionEnabledState();
      
      base.Update();
    }

    /// <summary>
    /// Rebuilds the format list for the selected writer. Fixed formats come first at keys 0 to n-1.
    /// If free format limits are valid, the original-size entry follows at n and the user-defined
    /// entry at n+1. It returns early when there is no format info for the CLSID, for example
    /// Guid.Empty.
    /// </summary>
    private void UpdateImageWriterOptions()
    {
      MovieWriterFormatInfo fi = GetMovieWriterFormatInfoForCLSID(MovieWriterClsid);
      if (fi == null)
      {
        return;
      }

      FixedMVVideoInfoWrap prevInfo = null;
      if (FixedVideoInfos != null)
      {
        // Remembers the old selection so an original-size choice carries over to the new writer. A
        // missing key yields null here.
        prevInfo = FixedVideoInfos[FixedVideoInfoIndex] as FixedMVVideoInfoWrap;
      }

      Dictionary<int, FixedMVVideoInfoWrap> newFixedVideoInfos = new Dictionary<int, FixedMVVideoInfoWrap>();

      int index = 0;
      foreach (MovieWriterVideoInfo mvwVideoInfo in fi.FixedFormats)
      {
        newFixedVideoInfos.Add(index, new FixedMVVideoInfoWrap(mvwVideoInfo));
        ++index;
      }

      // free format information last because it's the most unusual 
      // configuration
      if (fi.FreeFormatLimits.IsValid())
      {
        newFixedVideoInfos.Add(index, new FixedMVVideoInfoWrap(fi.FreeFormatLimits, Image));
        ++index;
        newFixedVideoInfos.Add(index, new FixedMVVideoInfoWrap(fi.FreeFormatLimits));
      }

      FixedVideoInfos = newFixedVideoInfos;

      int bestMatching;
      bestMatching = SearchBestMatchingVideoInfo(newFixedVideoInfos, prevInfo);

      // Only an original-size match is carried over. Otherwise the original-size entry is picked
      // if the list has one, or else index 0. For example, with 3 fixed formats plus free limits,
      // the original-size entry is at index 3 and the user-defined entry at index 4.
      if (bestMatching > 0)
      {
        FixedVideoInfoIndex = bestMatching;
      }
      else
      {
        index = GetIndexOfOriginalSize();
        if (index < 0)
        {
          index = 0;
        }
        FixedVideoInfoIndex = index;
      }
    }

    /// <summary>
    /// Lists all movie writers, picks the JPEG default, and then rebuilds the format list for the
    /// writer currently in the settings.
    /// </summary>
    private void UpdateImageWriters()
    {
      MovieExport export = movieExport;
      List<MovieExport.MovieImageWriterInfo> writerInfos = export.GetMovieImageWritersInfo();

      movieWriters = new Dictionary<Guid, MovieWriterClassInfoWrapper>();
      foreach (MovieExport.MovieImageWriterInfo info in writerInfos)
      {
        movieWriters.Add(info.Clsid, new MovieWriterClassInfoWrapper(info.FriendlyName,
                                                                info.LongDisplayName));
        if (info.FriendlyName.IndexOf("JPEG", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          defaultMovieWriter = info.Clsid;
        }
      }
      
      OnPropertyChanged("MovieWriters");
      UpdateImageWriterOptions();
    }

    /// <summary>
    /// Returns -1 unless the previous entry was original size and the new list also has an
    /// original-size entry; in that case it returns that entry's key. Fixed and user-defined
    /// selections are never matched.
    /// </summary>
    private static int SearchBestMatchingVideoInfo(IDictionary<int, FixedMVVideoInfoWrap> videoInfos,
                            FixedMVVideoInfoWrap videoInfoToSearchFor)
    {
      if (videoInfoToSearchFor == null)
      {
        return -1;
      }
      
      if (videoInfoToSearchFor.IsOriginalSizeVideoFormat)
      {
        KeyValuePair<int, FixedMVVideoInfoWrap> retval = videoInfos.FirstOrDefault(v => v.Value.IsOriginalSizeVideoFormat);
        if (retval.Value != null)
        {
          return retval.Key;
        }
      }

      return -1;
    }

    /// <summary>
    /// Converts between 90 kHz tick durations and frames per second; each function is the inverse
    /// of the other. For example, 3003 ticks is about 29.97 fps. A zero input gives infinity.
    /// </summary>
    private static double CalcFramerateFPS(double frameDuration)
    {
      return 90000d / frameDuration;
    }

    private static double CalcFrameDuration(double frameRate)
    {
      return 90000d / frameRate;
    }

    /// <summary>
    /// Walks the keys from 0 upward and stops at the first missing key. This relies on the keys
    /// having no gaps. It returns -1 when there is no original-size entry.
    /// </summary>
    private int GetIndexOfOriginalSize()
    {
      int i = 0;
      do
      {
        FixedMVVideoInfoWrap fviw = GetFixedVideoInfoForIndex(i);
        if (fviw == null)
        {
          return -1;
        }
        else if (fviw.IsOriginalSizeVideoFormat)
        {
          return i;
        }
        ++i;
      }while(true);
    }

    /// <summary>
    /// The format list is rebuilt here because the original-size entry takes its dimensions from
    /// the current image.
    /// </summary>
    private void OnNewImageDocument()
    {
      UpdateDimensionsOrderFromDocument();
      UpdateROISelectionEnabledState();

      UpdateImageWriterOptions();
      Prefix = GetDefaultPrefixFromImageDoc(Image);
    }

    /// <summary>
    /// Copies the selected entry into the editable current-format properties. Each of those setters
    /// syncs the values into the export settings. It does nothing when the index has no entry.
    /// </summary>
    private void UpdateCurrentVideoFormat(FixedMVVideoInfoWrap previous)
    {
      FixedMVVideoInfoWrap fivi = GetFixedVideoInfoForIndex(FixedVideoInfoIndex);
      if (fivi == null)
      {
        return;
      }
      // When switching from a fixed format to the user-defined entry, the user-defined entry takes
      // the fixed format's values, so editing starts from the last format shown.
      if (!fivi.IsFixedVideoFormat && previous.IsFixedVideoFormat)
      {
        // previous was a fixed format and actual is a free format
        fivi.SetFrom(previous);
      }

      CurrentVideoFormat_Width = fivi.VideoInfo.Width;
      CurrentVideoFormat_Height = fivi.VideoInfo.Height;
      CurrentVideoFormat_FrameDuration = fivi.VideoInfo.FrameDuration;
      // The width and height editor limits are set to 2000 for every entry, whatever the writer's
      // format info says.
      CurrentVideoFormat_MaxWidth = 2000;
      CurrentVideoFormat_MaxHeight = 2000;
      CurrentVideoFormat_AspectRatio = fivi.VideoInfo.AspectRatio;

    }

    private MovieWriterFormatInfo GetMovieWriterFormatInfoForCLSID(Guid clsid)
    {
      return movieExport.GetMovieWriterFormatInfoForCLSID(clsid);
    }

    private FixedMVVideoInfoWrap GetFixedVideoInfoForIndex(int i)
    {
      FixedMVVideoInfoWrap retval;
      bool exitsts = fixedVideoInfos.TryGetValue(i, out retval);
      if (!exitsts)
      {
        return null;
      }
      return retval;
    }

    /// <summary>
    /// Writes the current size and frame duration into the export settings. The determination mode
    /// tells the export whether to use the image's own size or these values. It stays unchanged
    /// when the index has no entry.
    /// </summary>
    private void SyncMovieExportSettings()
    {
      MovieExportSettings.Width = CurrentVideoFormat_Width;
      MovieExportSettings.Height = CurrentVideoFormat_Height;
      MovieExportSettings.FrameDuration90kHz = CurrentVideoFormat_FrameDuration;

      FixedMVVideoInfoWrap cur = GetFixedVideoInfoForIndex(fixedVideoInfoIndex);
      if (cur != null)
      {
        if (cur.IsOriginalSizeVideoFormat)
        {
          MovieExportSettings.VideoFormatDeterminationMode = VideoFormatDeterminationMode.DetermineFromImageDocument;
        }
        else
        {
          MovieExportSettings.VideoFormatDeterminationMode = VideoFormatDeterminationMode.UseGivenParameters;
        }
      }
    }

    private void UpdateROISelectionEnabledState()
    {
      // ROI selection is turned off when the image has more than one scene. It is turned back on
      // for single-scene images and when there is no image.
      if (Image != null && Image.Bounds != null && Image.Bounds.ValidS && Image.Bounds.SizeS > 1)
      {
        // But in case ROI selection is not disabled it has to be disabled here.
        // This is due to the reason, that default ROI of any invalid size is not 
        // allowed by acquisition.
        SubsetViewModel.ROISelectionEnabled = false;
      }
      else
      {
        SubsetViewModel.ROISelectionEnabled = true;
      }
    }

    /// <summary>
    /// Restores the defaults. Values that come from settings are taken from a newly created
    /// MovieExportSettings. The destination folder is kept in a batch run, and the dimension order
    /// and subset are rebuilt from the current image.
    /// </summary>
    private void Reset()
    {
      // can't reset selection, write specifications do not provide the needed properties
      if (defaultMovieWriter != Guid.Empty)
      {
        // If the default writer is already selected, toggling through Guid.Empty still forces the
        // format list to rebuild and the format selection to reset.
        if (MovieWriterClsid != defaultMovieWriter)
        {
          MovieWriterClsid = defaultMovieWriter;
        }
        else
        {
          MovieWriterClsid = Guid.Empty;
          MovieWriterClsid = defaultMovieWriter;
        }
      }

      ProcessingModeWithDisplaySettingsEnabled = true;
      ProcessingModeRawEnabled = false;
      MultichannelMode_MergedChannelsImage = true;
      MultichannelMode_IndividualChannelsImages = false;
      ProcessingModeBurnInAnnotationsEnabled = true;
      SubSetSelectionMode = SubSetSelectionMode.All;
      Prefix = GetDefaultPrefixFromImageDoc(Image);
      MovieExportSettings msSettings = new MovieExportSettings();
      if (DestinationFolderSelectionEnabled)
      {
        DestinationFolder = msSettings.DestinationFolder;
      }
      ResizeMode = msSettings.ResizeMode;
      TimePerFrameMode = msSettings.SourceFrameDurationMode;
      UpdateDimensionsOrderFromDocument();
      ResetSubsetDefinition();
    }

    /// <summary>
    /// Debounces statistics updates. Each call restarts a 500 ms timer, so a burst of changes
    /// triggers only one calculation after the last change. The timer is created and subscribed
    /// only once.
    /// </summary>
    private void TriggerUpdateStatistics()
    {
      if (dispatcherTimer == null)
      {
        dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        dispatcherTimer.Tick += UpdateStatisticsEvent;
      }
      dispatcherTimer.Stop();
      dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
      dispatcherTimer.Start();
    }

    /// <summary>
    /// The timer is stopped after one calculation, so it fires only once for each trigger.
    /// </summary>
    private void UpdateStatisticsEvent(object sender, EventArgs e)
    {
      UpdateStatisticsEventCore();
      dispatcherTimer.Stop();
    }

    #region single seq

    public static RoutedCommand MoveDimensionUpCommand
    {
      get
      {
        return moveDimensionUpCommand;
      }
    }

    public static RoutedCommand MoveDimensionDownCommand
    {
      get
      {
        return moveDimensionDownCommand;
      }
    }

    public static RoutedCommand ResetToDefaultSettingsCommand
    {
      get
      {
        return resetToDefaultSettingsCommand;
      }
    }

    /// <summary>
    /// contains all image dimensions which have not have Size == 1 and are not Mosaik dimension
    /// <seealso cref="ImageDimension" />
    /// </summary>
    public ObservableCollection<DimensionOrderElement> DimensionOrder
    {
      get
      {
        return dimensionOrder;
      }
    }

    public int DimensionOrderSelectedIndex
    {
      get
      {
        return dimensionOrderSelectedIndex;
      }
      set
      {
        dimensionOrderSelectedIndex = value;
      }
    }

    /// <summary>
    /// Moving up needs a row above the selection, so index 0 cannot move up.
    /// </summary>
    private bool CanMoveDimensionUp
    {
      get
      {
        if (DimensionOrderSelectedIndex > 0)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Moving down needs a row below the selection. With an empty list and index 0, 0 + 1 &gt;= 0,
    /// so it returns false.
    /// </summary>
    private bool CanMoveDimensionDown
    {
      get
      {
        if (DimensionOrderSelectedIndex+1 >= DimensionOrder.Count)
        {
          return false;
        }
        return true;
      }
    }

    private void MoveDimensionUp()
    {
      if (!CanMoveDimensionUp)
      {
        return;
      }

      // The selected index itself is not changed after the move.
      int selIndex = DimensionOrderSelectedIndex;

      DimensionOrder.Move(selIndex, selIndex - 1);

      UpdateExportSeqOrder();
    }

    private void MoveDimensionDown()
    {
      if (!CanMoveDimensionDown)
      {
        return;
      }

      int selIndex = DimensionOrderSelectedIndex;

      DimensionOrder.Move(selIndex, selIndex + 1);

      UpdateExportSeqOrder();
    }

    /// <summary>
    /// Writes the order as semicolon-separated ImageDimension names, for example
    /// "S;T;C". An empty list gives an empty string.
    /// </summary>
    private void UpdateExportSeqOrder()
    {
      StringBuilder strDimOrder = new StringBuilder();

      foreach (DimensionOrderElement dimOrdElem in DimensionOrder)
      {
        if (strDimOrder.Length > 0)
        {
          strDimOrder.AppendFormat(";{0}", dimOrdElem.ImageDimension);
        }
        else
        {
          strDimOrder.Append(dimOrdElem.ImageDimension.ToString());
        }
      }

      MovieExportSettings.ExportSequenceOrder = strDimOrder.ToString();
    }

    private void UpdateDimensionsOrderFromDocument()
    {
      DimensionOrder.Clear();

      List<DimensionOrderElement> work = new List<DimensionOrderElement>();

      ImageDocument imgDoc = Image;

      if (imgDoc != null)
      {
        // Dimensions of size 1 are left out, since they add nothing to the ordering.
        work.AddRange(imgDoc.Bounds.GetContainedDimensions(false).
                      Where(dimension => imgDoc.Bounds.GetSize(dimension) > 1).
                      Select(dimension => new DimensionOrderElement(dimension)));
      }

      // Descending by rank, so Scene comes before the other dimensions. List.Sort is not stable,
      // so the relative order of the other dimensions may not be kept.
      work.Sort( (element,orderElement) => {
        int elSortOrder = DimToSortOrder(element);
        int oeSortOrder = DimToSortOrder(orderElement);

        if (oeSortOrder > elSortOrder)
          return 1;
        if (oeSortOrder == elSortOrder)
          return 0;

        return -1;
      });

      foreach (DimensionOrderElement elem in work)
      {
        DimensionOrder.Add(elem);
      }
      // Selection and the exported order string are reset to match the rebuilt list.
      DimensionOrderSelectedIndex = 0;

      UpdateExportSeqOrder();
    }

    #endregion

    #region commands

    /// <summary>
    /// Shared command instances. The constructor binds them to this instance's handlers through
    /// CommandSink.
    /// </summary>
    private static RoutedCommand moveDimensionDownCommand = new RoutedCommand();
    private static RoutedCommand moveDimensionUpCommand = new RoutedCommand();
    private static RoutedCommand resetToDefaultSettingsCommand = new RoutedCommand();

    #endregion
  }

}
