using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Core;

namespace CyriTix.View
{
  public class ExtendedImageDimensionViewCollection : ObservableKeyedCollection<string, ExtendedImageDimensionView>,
    IXPersistable
  {

    #region Implementation of IXPersistable

    public void LoadFromXml(IXStorage st)
    {
      var storages = st.GetElements("DimensionView");
      for (var i = 0; i < storages.Length; i++)
      {
        var dimension = storages[i].GetAttributeValue("Dimension", string.Empty);
        // Stored views whose dimension has no item in the collection are skipped; no views are
        // added.
        if (Contains(dimension))
        {
          var imageDimensionView = this[dimension];
          imageDimensionView.LoadFromXml(storages[i]);
        }
      }
    }

    public void SaveToXml(IXStorage st)
    {
      // remove old info
      st.RemoveNodes();

      foreach (var imageDimensionView in this)
      {
        // store current image dimension, by just writing the ImageDimensionViewItem type property
        st.SaveAddElementData("DimensionView", imageDimensionView);
      }
    }

    #endregion

    /// <summary>
    /// Items are keyed by Id, and LoadFromXml looks them up by the stored "Dimension" attribute.
    /// </summary>
    protected override string GetKeyForItem(ExtendedImageDimensionView item)
    {
      return item.Id;
    }
  }

  /// <summary>
  /// Extended version of dimension view.
  /// </summary>
  public sealed class ExtendedImageDimensionView : ImageDimensionView
  {
    private bool isIntervalEnabled;
    private int interval = 1;
    private string multipleRangeString = String.Empty;
    private string header;
    private MetadataListItemCollection modeListItems;
    private DimensionSelectionMode mode;

    /// <summary>
    /// Initial constructor
    /// </summary>
    /// <param name="dimension">CyriTix.ImageDimension code point.</param>
    /// <param name="start">Start dimension.</param>
    /// <param name="size">Size of dimension.</param>
    public ExtendedImageDimensionView(ImageDimension dimension, int start, int size)
      : base(dimension, start, size)
    {
      CreateHeaderString();
    }

    /// <summary>
    /// Gets/sets the interval value.
    /// </summary>
    public int Interval
    {
      get { return interval; }
      set
      {
        interval = value;
        OnPropertyChanged("Interval");
        OnPropertyChanged("InfoText");
      }
    }

    /// <summary>
    /// Enables/disables the interval input.
    /// </summary>
    public bool IsIntervalEnabled
    {
      get { return isIntervalEnabled; }
      set
      {
        isIntervalEnabled = value;
        OnPropertyChanged("IsIntervalEnabled");
        OnPropertyChanged("InfoText");
      }
    }

    /// <summary>
    /// Gets/sets the complete info text.
    /// </summary>
    public string InfoText
    {
      get
      {
        var infoText = "?";

        switch (Mode)
        {
          case DimensionSelectionMode.Single:
            infoText = string.Format("{0}", Current);
            break;
          case DimensionSelectionMode.Range:
            infoText = string.Format("{0}-{1}", SelectionStart, SelectionEnd);
            break;
          case DimensionSelectionMode.MultipleRanges:
            infoText = string.Format("{0}", multipleRangeString);
            break;
          case DimensionSelectionMode.All:
            infoText = Localizer.Instance.GetString("S_All", "All");
            break;
        }

        if (Mode == DimensionSelectionMode.Range && isIntervalEnabled)
        {
          // An interval of 1 is the same as no step, so nothing is appended.
          if (interval > 1)
          {
            infoText = string.Format("{0}:{1}", infoText, interval);
          }
        }

        return infoText;
      }
    }

    /// <summary>
    /// Gets the mode get/set items.
    /// </summary>
    public MetadataListItemCollection ModeListItems
    {
      get
      {
        if (modeListItems == null)
        {
          modeListItems = MetadataListItemCollection.ForEnum(typeof (DimensionSelectionMode));
        }
        return modeListItems;
      }
    }

    /// <summary>
    /// Gets/sets the header string.
    /// </summary>
    public string Header
    {
      get { return header; }
      set
      {
        header = value;
        OnPropertyChanged("Header");
      }
    }

    /// <summary>
    /// Gets/sets the current plane.
    /// </summary>
    public override int Current
    {
      get
      {
        return base.Current;
      }
      set
      {
        // InfoText is raised only on a real change; base.Current may raise its own notification.
        if (Current != value)
        {
          base.Current = value;
          OnPropertyChanged("InfoText");
        }
      }
    }

    /// <summary>
    /// Gets/sets the rnage selection as string e.g.: "1,3,5,5-10,2-20:5".
    /// </summary>
    public string MultipleRangeString
    {
      get
      {
        return multipleRangeString;
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        // Invalid text throws ArgumentException from Parse and leaves the old value unchanged.
        var subset = SubsetInfo.DimensionIndexSubset.Parse(value, IndexingMode.OneBased);

        // Make a sorted string.
        multipleRangeString = subset.ToString(IndexingMode.OneBased);

        OnPropertyChanged("MultipleRangeString");
        OnPropertyChanged("InfoText");
      }
    }

    /// <summary>
    /// Gets/sets the dimension selection mode.
    /// </summary>
    public DimensionSelectionMode Mode
    {
      get
      {
        return mode;
      }
      set
      {
        // Switching to MultipleRanges seeds the range text from the current display text while the
        // old mode still applies. Under All that text is a localized word, and parsing it can
        // throw before the mode changes.
        if (value == DimensionSelectionMode.MultipleRanges)
        {
          var info = InfoText;

          // Make a sorted string.
          MultipleRangeString = info;
        }

        mode = value;
        OnPropertyChanged("Mode");
        OnPropertyChanged("InfoText");
      }
    }

    /// <summary>
    /// Creates the header string.
    /// </summary>
    private void CreateHeaderString()
    {
      Header = ImageDimensionHelper.GetText(Dimension);
    }
  }
}
