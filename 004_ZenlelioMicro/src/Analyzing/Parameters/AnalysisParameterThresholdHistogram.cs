/*
 * Adds the settings of an interactive histogram threshold to the threshold parameter: threshold
 * mode, automatic method, shape mode, pick size and tolerance, histogram bit count and a viewer.
 * When a viewer is attached, PixelType is read from it and written to it, and PixelClicked,
 * ApplyAutoThreshold and SetMaxValue hand their work to it. XML load first runs the threshold
 * load, then resets its own settings to defaults and reads the elements it knows. It keeps the
 * remaining elements in storage, so saving writes them back after its own.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using RectangleF = System.Drawing.RectangleF;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary>
  /// A parameter to specify binary threshold.
  /// </summary>
  [AnalysisParameter("ThresholdHistogram", typeof(AnalysisParameterThresholdHistogram))]
  public class AnalysisParameterThresholdHistogram : AnalysisParameterThreshold
  {
    /// <summary>
    /// Not saved to XML; Copy gives the copy the same viewer, and the actions below forward to it.
    /// </summary>
    private IParameterViewer viewModel;
    private AnalysisThresholdMode analysisThresholdMode;
    private AnalysisThresholdShapeMode analysisThresholdShapeMode;

    /// <summary>
    /// The automatic threshold method.
    /// </summary>
    private AutomaticThresholdMethod automaticThresholdMethod;

    /// <summary>
    /// The defaults 1 and 3 match the values LoadFromXmlCore falls back to.
    /// </summary>
    private int pickSize = 1;

    private int pickTolerance = 3;

    /// <summary>
    /// This value is only set and copied; it is neither saved to nor loaded from XML.
    /// </summary>
    private int histogramBitCount;
    /// <summary>
    /// Holds XML elements this class does not recognise, so they are written back on save.
    /// </summary>
    private IXStorage storage = new XStorage("tmp");
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterThresholdHistogram"/> class with setting the key of parameter.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    public AnalysisParameterThresholdHistogram(string key)
      : base(key, "ThresholdHistogram")
    {
      // Both constructors set NeedImage to true, so every instance of this type has it set.
      this.NeedImage = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterThresholdHistogram"/> class.
    /// </summary>
    public AnalysisParameterThresholdHistogram()
    {
      this.NeedImage = true;
    }

    /// <summary>
    /// Event that is raised when one of the range variables are changed.
    /// </summary>
    public event EventHandler<EventArgs> ThresholdRangeChanged;

    /// <summary>
    /// Gets or sets the view model.
    /// </summary>
    /// <value>The view model.</value>
    public IParameterViewer ViewModel
    {
      get
      {
        return this.viewModel;
      }

      set
      {
        this.viewModel = value;
        this.OnPropertyChanged("ViewModel");
      }
    }

    /// <summary>
    /// Gets or sets the bit count of the histogram.
    /// </summary>
    /// <value>
    /// The histogram's bit count.
    /// </value>
    public int HistogramBitCount
    {
      get
      {
        return this.histogramBitCount;
      }

      set
      {
        this.histogramBitCount = value;
        this.OnPropertyChanged("HistogramBitCount");
      }
    }

    /// <summary>
    /// Gets or sets pixel type.
    /// </summary>
    /// <value>
    /// The pixel type.
    /// </value>
    public new PixelType PixelType
    {
      get
      {
        // With a viewer attached, the viewer's pixel type is returned instead of the stored one.
        if (this.ViewModel != null)
        {
          return this.ViewModel.PixelType;
        }

        return base.PixelType;
      }

      set
      {
        if (this.ViewModel != null)
        {
          this.ViewModel.PixelType = value;
        }

        // The base value is always written too, so it matches the viewer after a set through this
        // property. Because this property hides the base one, code typed as
        // AnalysisParameterThreshold, such as GetMaximium, reads only the base value.
        base.PixelType = value;
      }
    }

    /// <summary>
    /// Gets or sets the pick tolerance.
    /// </summary>
    /// <value>
    /// The pick tolerance.
    /// </value>
    public int PickTolerance
    {
      get
      {
        return this.pickTolerance;
      }

      set
      {
        // Touch and the notification run only when the value changes.
        if (this.pickTolerance != value)
        {
          this.pickTolerance = value;
          this.Touch();
          this.OnPropertyChanged("PickTolerance");
        }
      }
    }

    /// <summary>
    /// Gets or sets the pick size for click threshold.
    /// </summary>
    /// <value>
    /// The click threshold size.
    /// </value>
    public int PickSize
    {
      get
      {
        return this.pickSize;
      }

      set
      {
        // Touch and the notification run only when the value changes.
        if (this.pickSize != value)
        {
          this.pickSize = value;
          this.Touch();
          this.OnPropertyChanged("PickSize");
        }
      }
    }

    /// <summary>
    /// Gets or sets analysis threshold mode.
    /// </summary>
    /// <value>
    /// The analysis threshold mode.
    /// </value>
    public AnalysisThresholdMode AnalysisThresholdMode
    {
      get
      {
        return this.analysisThresholdMode;
      }

      set
      {
        // Touch runs only when the mode changes; the notifications below run on every assignment.
        if (this.analysisThresholdMode != value)
        {
          this.Touch();
          this.analysisThresholdMode = value;
        }

        // In Automatic mode the method notification is raised as well, so bindings on
        // AutomaticThresholdMethod refresh when the mode switches.
        if (this.analysisThresholdMode == AnalysisThresholdMode.Automatic)
        {
          this.OnPropertyChanged("AutomaticThresholdMethod");
        }

        this.OnPropertyChanged("AnalysisThresholdMode");
      }
    }

    /// <summary>
    /// Gets or sets the automatic threshold method.
    /// </summary>
    /// <value>
    /// The automatic threshold method.
    /// </value>
    public AutomaticThresholdMethod AutomaticThresholdMethod
    {
      get
      {
        return this.automaticThresholdMethod;
      }

      set
      {
        if (this.automaticThresholdMethod != value)
        {
          this.automaticThresholdMethod = value;
          this.Touch();
        }

        this.OnPropertyChanged("AutomaticThresholdMethod");
      }
    }

    /// <summary>
    /// Gets or sets analysis threshold shape mode.
    /// </summary>
    /// <value>
    /// The analysis threshold shape mode.
    /// </value>
    public AnalysisThresholdShapeMode AnalysisThresholdShapeMode
    {
      get
      {
        return this.analysisThresholdShapeMode;
      }

      set
      {
        if (this.analysisThresholdShapeMode != value)
        {
          this.Touch();
          this.analysisThresholdShapeMode = value;
        }

        this.OnPropertyChanged("AnalysisThresholdShapeMode");
      }
    }

    /// <summary>
    /// Call to notify that the threshold range has changed.
    /// </summary>
    public void RaiseThresholdRangeChanged()
    {
      // The handler is copied to a local first, so a subscriber removed between the null check and
      // the call cannot lead to calling null.
      var evt = this.ThresholdRangeChanged;
      if (evt != null)
      {
        evt(this, new EventArgs());
      }
    }

    /// <summary>
    /// The user has clicked a pixel's location in the image
    /// </summary>
    public void PixelClicked()
    {
      // Without a viewer the click is ignored.
      if (this.ViewModel != null)
      {
        this.ViewModel.PixelClicked();
      }
    }

    /// <summary>
    /// Reserved for applying the automatic threshold; does nothing.
    /// </summary>
    public void ApplyAutomatic()
    {
    }

    /// <summary>
    /// Applies the automatic threshold.
    /// </summary>
    public void ApplyAutoThreshold()
    {
      // Requires ViewModel; with none set, this throws NullReferenceException.
      this.ViewModel.ApplyAutoThreshold();
    }

    /// <summary>
    /// Set Histogram max Value
    /// </summary>
    /// <param name="value">Max value</param>
    public void SetMaxValue(double value)
    {
      // Requires ViewModel; with none set, this throws NullReferenceException.
      this.ViewModel.SetMaxValueExt(value);
    }

    /// <summary>
    /// To copy from source to this instance
    /// </summary>
    /// <param name="src">
    /// Parameter whose contents are to be copied.
    /// </param>
    public void Copy(AnalysisParameterThresholdHistogram src)
    {
      base.Copy(src);
      // Unlike the threshold Copy, these go through the setters, so Touch and notifications can
      // run on this instance.
      this.AnalysisThresholdMode = src.AnalysisThresholdMode;
      this.AutomaticThresholdMethod = src.AutomaticThresholdMethod;
      this.AnalysisThresholdShapeMode = src.AnalysisThresholdShapeMode;
      // ViewModel is set before PixelType, so the pixel type below is also written into the shared
      // viewer.
      this.ViewModel = src.ViewModel;
      this.HistogramBitCount = src.HistogramBitCount;
      this.PixelType = src.PixelType;
      this.PickSize = src.PickSize;
      this.PickTolerance = src.PickTolerance;
      this.storage = new XStorage("tmp");
      foreach (IXStorage t in src.storage.GetElements(null))
      {
        this.storage.SetElement(t);
      }
    }

    /// <summary>
    /// Copy this instance into an newly allocated object.
    /// </summary>
    /// <returns>Cloned object</returns>
    public override object Clone()
    {
      // Uses the keyed constructor, which passes the source ThresholdHistogram and sets NeedImage.
      AnalysisParameterThresholdHistogram p = new AnalysisParameterThresholdHistogram(this.Key);
      p.Copy(this);
      return p;
    }

    /// <summary>
    /// Load parameters content from xml file.
    /// </summary>
    /// <param name="st">
    /// The storage to load from.
    /// </param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // These are the defaults for elements missing from the XML; fields are set directly, so no
      // Touch or notification runs.
      this.analysisThresholdMode = AnalysisThresholdMode.Click;
      this.automaticThresholdMethod = AutomaticThresholdMethod.Otsu;
      this.analysisThresholdShapeMode = AnalysisThresholdShapeMode.Polygon;
      this.pickSize = 1;
      this.pickTolerance = 3;
      this.storage = new XStorage("tmp");
      foreach (IXStorage t in st.GetElements(null))
      {
        switch (t.Name)
        {
          // Names read by the threshold load, and the base names, are skipped so they are not
          // copied into storage and written twice on save.
          case "Name":
          case "Source":
          case "MustExecute":
          case "IsInteractive":
          case "Minimum1":
          case "ValueLower1":
          case "ValueUpper1":
          case "Maximum1":
          case "Minimum2":
          case "ValueLower2":
          case "ValueUpper2":
          case "Maximum2":
          case "Minimum3":
          case "ValueLower3":
          case "ValueUpper3":
          case "Maximum3":
          case "IsHLS":
          case "IsValid1":
          case "IsValid2":
          case "IsValid3":
            break;
          case "AnalysisThresholdMode":
            // Enum values are converted from the element read by name from st, falling back to the
            // same defaults as above.
            this.analysisThresholdMode = st.GetConvertedElementValue("AnalysisThresholdMode", AnalysisThresholdMode.Click);
            break;
          case "AutomaticThresholdMethod":
            this.automaticThresholdMethod = st.GetConvertedElementValue("AutomaticThresholdMethod", AutomaticThresholdMethod.Otsu);
            break;
          case "AnalysisThresholdShapeMode":
            this.analysisThresholdShapeMode = st.GetConvertedElementValue("AnalysisThresholdShapeMode", AnalysisThresholdShapeMode.Polygon);
            break;
          case "PickSize":
            this.pickSize = st.GetElementValue("PickSize", 1);
            break;
          case "PickTolerance":
            this.pickTolerance = st.GetElementValue("PickTolerance", 3);
            break;
          default:
            this.storage.SetElement(t);
            break;
        }
      }
    }

    /// <summary>
    /// Save parameter content to xml element.
    /// </summary>
    /// <param name="st">
    /// The storage to save to.
    /// </param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      st.SetConvertedElementValue("AnalysisThresholdMode", this.AnalysisThresholdMode);
      st.SetConvertedElementValue("AutomaticThresholdMethod", this.AutomaticThresholdMethod);
      st.SetConvertedElementValue("AnalysisThresholdShapeMode", this.AnalysisThresholdShapeMode);
      st.SetElementValue("PickSize", this.PickSize);
      st.SetElementValue("PickTolerance", this.PickTolerance);
      // Kept elements are written after the known ones, so unrecognised content survives a load
      // and save round trip.
      foreach (IXStorage t in this.storage.GetElements(null))
      {
        st.SetElement(t);
      }
    }
  }
}
