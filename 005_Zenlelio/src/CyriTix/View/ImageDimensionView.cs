/*
 * Models one image dimension as a one-based slider for data binding: a range from 1 + start to
 * start + size, a current position, a selection span, play and visual-dimension flags, and a
 * tooltip describing the current position. Property setters raise change notifications for
 * themselves and for dependent values such as TickFrequency and IsSnapToTickEnabled, while
 * SynchronizeFrom writes fields directly from an ImageDimensionRange and raises the collected
 * notifications at the end. Tooltips for T, Z and S read the container's dimension metadata and
 * fall back to per-plane accessors when that metadata is absent. TotalTimeDefinition replaces the
 * label and tooltip with fixed text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Zenlelio.Micro.Common;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace CyriTix.View
{
  /// <summary>
  /// Contains the data assotiaded with an <see cref="ImageDimension"/> to visualize
  /// it as a slider.
  /// </summary>
  public class ImageDimensionView : BindableObject, IXPersistable
  {
    /// <summary>
    /// The base of the one-based slider positions.
    /// </summary>
    protected const int ArrayBase = 1;


    /// <summary>
    /// Lower slider bound; the constructor and SynchronizeFrom set it to 1 + start.
    /// </summary>
    private int minimum;
    private int maximum = ArrayBase;
    private int current = ArrayBase;
    private int selectionStart = ArrayBase;
    /// <summary>
    /// A negative value marks the selection end as unset; the Maximum setter and the SelectionEnd
    /// getter replace it with the current maximum.
    /// </summary>
    private int selectionEnd = -1;
    private bool isPlayEnabled = true;
    private bool isPlaying;
    private bool canSwitchIsVisualDimension;
    private bool isVisualDimensionCurrently;
    /// <summary>
    /// When false, changes to Current do not raise a ToolTipText notification.
    /// </summary>
    private bool isUpdateTooltipTextEnabled = true;
    private bool isActive = true;

    /// <summary>
    /// Zero-based offset of the first position; the one-based Minimum and Maximum are derived from
    /// it, but changing it alone does not recompute them.
    /// </summary>
    private int start;
    private ImageDimension dimension;

    private ImageAccessor imageAccessor;

    private RelayCommand getCurrentPositionCommand;

    public event EventHandler<ImageDimensionViewEventArgs> GetViewButtonClicked;
    public event EventHandler<ImageDimensionViewCanExecuteEventArgs> GetViewButtonCanExecute;

    /// <summary>
    /// Example: start 2 and size 5 give Minimum 3 and Maximum 7, five one-based positions, with
    /// Current and SelectionStart at 3.
    /// </summary>
    public ImageDimensionView(
      ImageDimension dimension,
      int start,
      int size)
    {
      this.dimension = dimension;
      this.start = start;
      this.minimum = 1 + start;
      this.selectionStart = this.minimum;
      // Goes through the property so an unset selection end takes the maximum; when the result
      // equals the initial maximum of 1 (start 0, size 1) the setter does nothing and the
      // SelectionEnd getter resolves the default later.
      this.Maximum = start + size - 1 + 1;
      this.current = this.minimum;
    }

    public string Id
    {
      get
      {
        // The dimension's enum name serves as the identifier passed to the view-button events.
        return this.dimension.ToString();
      }
    }

    public ImageDimension Dimension
    {
      get
      {
        return this.dimension;
      }
      set
      {
        if (this.dimension != value)
        {
          this.dimension = value;
          OnPropertyChanged("Dimension");
          // Text is derived from the dimension, so bound labels must refresh too.
          OnPropertyChanged("Text");
        }
      }
    }

    public int Minimum
    {
      get
      {
        return this.minimum;
      }
      set
      {
        if (this.minimum != value)
        {
          this.minimum = value;
          OnPropertyChanged("Minimum");
          // Tick spacing and snapping depend on Maximum - Minimum, so both are re-announced.
          OnPropertyChanged("TickFrequency");
          OnPropertyChanged("IsSnapToTickEnabled");
        }
      }
    }

    public int Maximum
    {
      get
      {
        return this.maximum;
      }
      set
      {
        if (this.maximum != value)
        {
          this.maximum = value;
          OnPropertyChanged("Maximum");
          OnPropertyChanged("TickFrequency");
          OnPropertyChanged("IsSnapToTickEnabled");
          // Keeps the selection inside the new range: an unset end or one above the new maximum is
          // moved to it, e.g. end 9 with a new maximum 7 becomes 7.
          if (this.selectionEnd < 0 ||    // set to default
              this.selectionEnd > value)  // no longer valid
          {
            this.selectionEnd = value;
            OnPropertyChanged("SelectionEnd");
          }
        }
      }
    }

    public virtual int Current
    {
      get
      {
        return this.current;
      }

      set
      {
        if (this.current != value)
        {
          this.current = value;
          OnPropertyChanged("Current");
          OnPropertyChanged("CurrentIndex");

          // Raised here but not from the CurrentIndex setter.
          if (this.isUpdateTooltipTextEnabled)
          {
            OnPropertyChanged("ToolTipText");
          }
        }
      }
    }

    public int CurrentIndex
    {
      // Zero-based counterpart of Current: Current 4 gives index 3, and setting index 3 sets
      // Current to 4.
      get
      {
        return this.current - 1;
      }

      set
      {
        int newCurrent = value + 1;
        if (this.current != newCurrent)
        {
          this.current = newCurrent;
          OnPropertyChanged("Current");
          OnPropertyChanged("CurrentIndex");
        }
      }
    }

    public ImageAccessor ImageAccessor
    {
      get
      {
        return this.imageAccessor;
      }
      set
      {
        if (this.imageAccessor != value)
        {
          this.imageAccessor = value;
          OnPropertyChanged("ImageAccessor");
        }
      }
    }

    public int SelectionStart
    {
      get
      {
        return this.selectionStart;
      }
      set
      {
        if (this.selectionStart != value)
        {
          this.selectionStart = value;
          OnPropertyChanged("SelectionStart");
          // Moving a selection edge also moves the current position to that edge, which raises the
          // Current notifications.
          this.Current = value;
        }
      }
    }

    public int SelectionEnd
    {
      get
      {
        // Resolves the unset marker lazily, so a view whose Maximum setter never fired still
        // reports a valid end.
        if (this.selectionEnd < 0) // set to default
        {
          this.selectionEnd = this.maximum;
        }

        return this.selectionEnd;
      }
      set
      {
        if (this.selectionEnd != value)
        {
          this.selectionEnd = value;
          OnPropertyChanged("SelectionEnd");
          // As with SelectionStart, the current position follows the edge being changed.
          this.Current = value;
        }
      }
    }

    public double TickFrequency
    {
      get
      {
        int tickFreq = 1;
        // Ranges below 10 tick at every position; larger ones tick ten times, using integer
        // division, e.g. range 25 gives 2 and range 99 gives 9; a zero or negative range gives 1.
        int range = this.Maximum - this.Minimum;
        if (range > 0)
        {
          if (range < 10)
          {
            tickFreq = 1;
          }
          else
          {
            tickFreq = range / 10;
          }
        }

        return tickFreq;
      }
    }

    public string ToolTipText
    {
      get
      {
        return this.GetToolTipTextCore(this.current);
      }
    }

    public bool IsSnapToTickEnabled
    {
      get
      {
        // True whenever ticks fall on every position, which holds for any range below 20, since
        // ranges 10 to 19 also divide down to 1.
        return this.TickFrequency == 1;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is play enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is play enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsPlayEnabled
    {
      get
      {
        return this.isPlayEnabled;
      }

      set
      {
        if (this.isPlayEnabled != value)
        {
          this.isPlayEnabled = value;
          OnPropertyChanged("IsPlayEnabled");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is playing.
    /// </summary>
    /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
    public bool IsPlaying
    {
      get
      {
        return this.isPlaying;
      }

      set
      {
        if (this.isPlaying != value)
        {
          this.isPlaying = value;
          OnPropertyChanged("IsPlaying");
        }
      }
    }

    public bool IsUpdateTooltipTextEnabled
    {
      get
      {
        return this.isUpdateTooltipTextEnabled;
      }

      set
      {
        if (this.isUpdateTooltipTextEnabled != value)
        {
          this.isUpdateTooltipTextEnabled = value;
          OnPropertyChanged("IsUpdateTooltipTextEnabled");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can switch is visual dimension.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can switch is visual dimension; otherwise, <c>false</c>.
    /// </value>
    public bool CanSwitchIsVisualDimension
    {
      get
      {
        return this.canSwitchIsVisualDimension;
      }

      set
      {
        if (this.canSwitchIsVisualDimension != value)
        {
          this.canSwitchIsVisualDimension = value;
          OnPropertyChanged("CanSwitchIsVisualDimension");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is visual dimension currently.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is visual dimension currently; otherwise, <c>false</c>.
    /// </value>
    public bool IsVisualDimensionCurrently
    {
      get
      {
        return this.isVisualDimensionCurrently;
      }

      set
      {
        if (this.isVisualDimensionCurrently != value)
        {
          this.isVisualDimensionCurrently = value;
          OnPropertyChanged("IsVisualDimensionCurrently");

          // Becoming the visual dimension stops playback; the reverse change leaves IsPlaying
          // untouched.
          if (this.isVisualDimensionCurrently)
          {
            this.IsPlaying = false;
          }
        }
      }
    }

    public bool IsActive
    {
      get
      {
        return this.isActive;
      }
      set
      {
        if (this.isActive != value)
        {
          this.isActive = value;
          OnPropertyChanged("IsActive");
        }
      }
    }

    public string Text
    {
      get
      {
        return this.GetTextCore();
      }
    }

    public RelayCommand GetCurrentPositionCommand
    {
      get
      {
        // Created on first access and reused afterwards, so bindings always see the same command
        // instance.
        if (this.getCurrentPositionCommand == null)
        {
          this.getCurrentPositionCommand = new RelayCommand(this.GetCurrentPosition, this.CanGetCurrentPosition);
        }
        return this.getCurrentPositionCommand;
      }
    }

    /// <summary>
    /// Gets or sets the start.
    /// </summary>
    /// <value>The start.</value>
    protected int Start
    {
      get
      {
        return this.start;
      }
      set
      {
        this.start = value;
      }
    }

    #region IXPersistable Members

    /// <summary>
    /// Values are read in order and applied through the setters, so each raises its notifications;
    /// Current defaults to 1 and is not clamped to the loaded range, and Start is stored without
    /// recomputing Minimum or Maximum.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
      this.Dimension = st.GetConvertedAttributeValue<ImageDimension>("Id",
        this.dimension);
      this.Current = st.GetElementValue("Current", 1);
      this.Start = st.GetElementValue("Start", this.start);
      this.Minimum = st.GetElementValue("Minimum", this.minimum);
      // A loaded maximum below the selection end also pulls the selection end down through the
      // Maximum setter.
      this.Maximum = st.GetElementValue("Maximum", this.maximum);
    }

    /// <summary>
    /// Only the dimension and the range values are written; selection, play and visibility flags
    /// are not persisted.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
      st.SetAttributeValue("Id",
        PropertyConverter.GetInvariantStringFromEnum<ImageDimension>(
          this.dimension));
      st.SetElementValue("Current", this.current);
      st.SetElementValue("Start", this.start);
      st.SetElementValue("Minimum", this.minimum);
      st.SetElementValue("Maximum", this.maximum);
    }

    /// <summary>
    /// Rebuilds the range from an ImageDimensionRange using the same rules as the constructor,
    /// writing fields directly and queuing notification names so handlers run only after every
    /// field is consistent.
    /// </summary>
    public void SynchronizeFrom(ImageDimensionRange range)
    {
      List<string> notifyProps = new List<string>();
      // Remembered so tick notifications are queued only when the span actually changes.
      int oldDiff = this.maximum - this.minimum;

      // Dimension is written to the field and its notifications are batched with the rest.
      if (this.dimension != range.Dimension)
      {
        this.dimension = range.Dimension;
        notifyProps.Add("Dimension");
        notifyProps.Add("Text");
      }
      // Set through the property, so its notification fires immediately, before the queued ones.
      this.CanSwitchIsVisualDimension = false;

      this.start = range.Start;
      int min = 1 + this.start;
      if (this.minimum != min)
      {
        this.minimum = min;
        notifyProps.Add("Minimum");
      }
      // Equals range.Start + range.Size, e.g. start 0 and size 10 give positions 1 to 10.
      int max = range.Size + this.start - 1 + 1;
      if (this.maximum != max)
      {
        this.maximum = max;
        notifyProps.Add("Maximum");
      }

      // Unlike the constructor and the Maximum setter, synchronizing always resets the selection
      // to the full new range.
      if (this.selectionStart != this.minimum)
      {
        this.selectionStart = this.minimum;
        notifyProps.Add("SelectionStart");
      }

      if (this.selectionEnd != this.maximum)
      {
        this.selectionEnd = this.maximum;
        notifyProps.Add("SelectionEnd");
      }

      // Clamps the current position into the new range, e.g. current 9 with a new range 3 to 7
      // becomes 7, and current 1 becomes 3; an in-range position is kept.
      if (this.current < this.minimum || this.current > this.maximum)
      {
        if (this.current < this.minimum)
        {
          this.current = this.minimum;
        }
        else
        {
          this.current = this.maximum;
        }
        notifyProps.Add("Current");
        notifyProps.Add("CurrentIndex");
      }

      // TickFrequency depends only on the span, so a shifted range of equal size needs no tick
      // notifications.
      if (this.maximum - this.minimum != oldDiff)
      {
        notifyProps.Add("TickFrequency");
        notifyProps.Add("IsSnapToTickEnabled");
      }

      foreach (string prop in notifyProps)
      {
        // Batched notifications are raised in the order they were queued.
        this.OnPropertyChanged(prop);
      }
    }

    #endregion

    /// <summary>
    /// Gets the text core.
    /// </summary>
    protected virtual string GetTextCore()
    {
      // Overridable hook; the base label comes from ImageDimensionHelper for the current
      // dimension.
      return ImageDimensionHelper.GetText(this.dimension);
    }

    /// <summary>
    /// Gets the tool tip text core.
    /// </summary>
    /// <param name="current">The current.</param>
    protected virtual string GetToolTipTextCore(int current)
    {
      // Overridable hook; TotalTimeDefinition replaces the metadata-based tooltip with the plain
      // position number.
      return this.CreateToolTipText(current);
    }

    private static string GetFormattedTime(
      DateTime dateTime0,
      DateTime dateTime1)
    {
      TimeSpan ts = dateTime1 - dateTime0;
      // Builds a composite format such as "{0:...}" around the format returned by
      // ImageAccessor.AdjustTimeSpanFormat for this span, then applies it with the current
      // culture.
      string format = "{0:" + ImageAccessor.AdjustTimeSpanFormat(ts, "{0}") +
        "}";
      return string.Format(CultureInfo.CurrentCulture, format, ts);
    }

    private static string GetFormattedZPosition(
      double distanceInMicrometers)
    {
      DistanceUnitItem distance = DistanceUnitItem.FromMicrometers(
        distanceInMicrometers);
      // A zero distance is shown in micrometres; any other distance uses the unit DistanceUnitItem
      // suggests for it, with at most two decimals.
      string unitFormat = DoubleUtility.IsZero(distanceInMicrometers) ?
        "µm" :
        distance.SuggestedUnitFormat;
      const string valueFormat = "0.##";
      FormattedValue formattedValue = distance.GetFormattedValue(
        unitFormat,
        valueFormat,
        CultureInfo.CurrentCulture);
      return formattedValue.Text;
    }

    /// <summary>
    /// Command action: raises GetViewButtonClicked with this view's Id, dimension and the command
    /// parameter as a string (null when no parameter); does nothing without subscribers.
    /// </summary>
    private void GetCurrentPosition(object param)
    {
      EventHandler<ImageDimensionViewEventArgs> eh = this.GetViewButtonClicked;
      if (eh != null)
      {
        string parameter = param == null ? null : param.ToString();
        ImageDimensionViewEventArgs args = new ImageDimensionViewEventArgs(
          this.Id,
          this.Dimension,
          parameter);
        eh(this, args);
      }
    }

    /// <summary>
    /// Command guard: without subscribers the command is always executable; otherwise the last
    /// handler's CanExecute value on the shared args decides.
    /// </summary>
    private bool CanGetCurrentPosition(object parameter)
    {
      EventHandler<ImageDimensionViewCanExecuteEventArgs> eh =
        this.GetViewButtonCanExecute;
      if (eh != null)
      {
        string param = parameter == null ? null : parameter.ToString();
        ImageDimensionViewCanExecuteEventArgs args =
          new ImageDimensionViewCanExecuteEventArgs(
            this.Id,
            this.Dimension,
            param);
        eh(this, args);
        return args.CanExecute;
      }
      return true;
    }

    /// <summary>
    /// The index is the one-based slider position; metadata lookups use index - 1, and any case
    /// yielding empty text falls back to the number itself.
    /// </summary>
    private string CreateToolTipText(int index)
    {
      // create tooltip text
      string text = string.Empty;

      if (this.imageAccessor != null &&
        this.imageAccessor.Container != null)
      {
        switch (this.dimension)
        {
          case ImageDimension.T:
            {
              DimensionsMetadata dimensions = this.imageAccessor.Container.
                Metadata.Information.Image.Dimensions;
              DateTime base0 = DateTime.MinValue;
              DateTime t = DateTime.MinValue;

              // With valid T metadata the tooltip compares the time at this position with the time
              // of the first position.
              if (dimensions.HasT && dimensions.T.HasValidData)
              {
                base0 = dimensions.T.GetDateTime(0);
                t = dimensions.T.GetDateTime(index - 1);
              }
              else
              {
                // Without T metadata, the plane time comes from an accessor for this position, and
                // the base time from an accessor at the container's first T and Z with the current
                // block index.
                ImageAccessor acc = this.GetImageAccessor(index);
                if (acc != null)
                {
                  t = acc.AcquisitionTime;
                  SubsetBounds boundsAct =
                    this.imageAccessor.Container.Bounds;
                  SubsetBounds boundsSub = new SubsetBounds
                  {
                    StartT = boundsAct.StartT,
                    StartZ = boundsAct.StartZ,
                    StartB = this.imageAccessor.Bounds.StartB,
                  };

                  ImageAccessor accB = this.imageAccessor.Container.
                    CreateAccessor(boundsSub);

                  if (accB != null)
                  {
                    base0 = accB.AcquisitionTime;
                  }
                }
              }

              // First line is the local time of the position, second line the elapsed time since
              // the base, e.g. "dt=" followed by the formatted span.
              text = string.Format(
                "{0}\r\ndt={1}",
                t.ToLocalTime(),
                GetFormattedTime(base0, t));
              break;
            }

          case ImageDimension.Z:
            {
              DimensionsMetadata dimensions = this.imageAccessor.Container.
                Metadata.Information.Image.Dimensions;
              double base0 = 0d;
              double z = 0d;

              // Absolute Z positions are used when the first one is a number; otherwise relative
              // positions are used and base0 stays NaN, so the offset line is skipped.
              if (dimensions.HasZ && dimensions.Z.HasValidData)
              {
                base0 = dimensions.Z.GetAbsolutePosition(0);
                if (!double.IsNaN(base0))
                {
                  z = dimensions.Z.GetAbsolutePosition(index - 1);
                }
                else
                {
                  z = dimensions.Z.GetRelativePosition(index - 1);
                }
              }
              else
              {
                // Without Z metadata, the focus comes from an accessor for this position and the
                // base from the container's first Z at the current T and block; if no base
                // accessor is created, base0 stays 0 and the offset equals z.
                ImageAccessor acc = this.GetImageAccessor(index);
                if (acc != null)
                {
                  z = acc.FocusPosition;
                  SubsetBounds boundsAct =
                    this.imageAccessor.Container.Bounds;
                  SubsetBounds boundsSub = new SubsetBounds
                  {
                    StartZ = boundsAct.StartZ,
                    StartT = this.imageAccessor.Bounds.StartT,
                    StartB = this.imageAccessor.Bounds.StartB,
                  };

                  ImageAccessor accB = this.imageAccessor.Container.
                    CreateAccessor(boundsSub);

                  if (accB != null)
                  {
                    base0 = accB.FocusPosition;
                  }
                }
              }

              text = GetFormattedZPosition(z);
              // Second line shows the distance from the base position, e.g. z 12 µm with base 10
              // µm shows 2 µm.
              if (!double.IsNaN(base0))
              {
                text += string.Format(
                  "\r\n{0}",
                  GetFormattedZPosition(z - base0));
              }
              break;
            }

          case ImageDimension.S:
            {
              DimensionsMetadata dimensions =
                this.imageAccessor.Container.Metadata.Information.Image.Dimensions;

              // Scene tooltips show the scene name, plus its shape name on a second line when that
              // name is non-empty and differs; positions beyond the scene list leave the text
              // empty.
              if (dimensions.HasS && dimensions.S.HasScenes)
              {
                int idxS = index - 1;
                if (idxS < dimensions.S.Scenes.Count)
                {
                  DimensionSceneMetadata scmd = dimensions.S.Scenes[idxS];
                  text = scmd.Name;
                  if (scmd.Shape != null)
                  {
                    string scn = scmd.Shape.Name;
                    if (!string.IsNullOrEmpty(scn) && scn != scmd.Name)
                    {
                      text += string.Format("\r\n{0}", scn);
                    }
                  }
                }
              }
              break;
            }

          default:
            {
              break;
            }
        }
      }

      if (string.IsNullOrEmpty(text))
      {
        // Fallback is the one-based position, e.g. index 4 gives "4".
        text = string.Format("{0}", index);
      }

      return text;
    }

    private ImageAccessor GetImageAccessor(int index)
    {
      // Returns the view's own accessor for the current position, for dimensions other than T and
      // Z, or when no accessor is set.
      ImageAccessor acc = this.imageAccessor;

      if (index != this.current &&
        this.imageAccessor != null)
      {
        SubsetBounds bounds = null;

        switch (this.dimension)
        {
          case ImageDimension.T:
            // For T and Z, creates an accessor at zero-based position index - 1 in this dimension
            // while keeping the current accessor's other coordinates.
            bounds = new SubsetBounds
            {
              StartT = index - 1,
              StartZ = this.imageAccessor.Bounds.StartZ,
              StartB = this.imageAccessor.Bounds.StartB
            };
            acc = this.imageAccessor.Container.CreateAccessor(bounds);

            break;

          case ImageDimension.Z:
            bounds = new SubsetBounds
            {
              StartZ = index - 1,
              StartT = this.imageAccessor.Bounds.StartT,
              StartB = this.imageAccessor.Bounds.StartB
            };
            acc = this.imageAccessor.Container.CreateAccessor(bounds);

            break;
        }
      }
      return acc;
    }
  }

  /// <summary>
  /// View for time definition.
  /// </summary>
  public class TotalTimeDefinition : 
    ImageDimensionView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TotalTimeDefinition"/> class.
    /// </summary>
    public TotalTimeDefinition(
      int start,
      int size)
      : base(
      ImageDimension.None, 
      start,
      size)
    {
    }

    /// <summary>
    /// Gets the text for the simple node interpretation.
    /// </summary>
    protected override string GetTextCore()
    {
      // The label comes from the Localizer by key rather than from the dimension, which is None
      // for this view.
      return Localizer.Instance.GetString(
        "TotalTimeDefinition_TotalTime",
        "Total Time");
    }

    /// <summary>
    /// Gets the text for the simple node interpretation.
    /// </summary>
    protected override string GetToolTipTextCore(int current)
    {
      // Tooltip is only the position number, with no metadata lookup.
      return string.Format(@"{0}", current);
    }
  }
}
