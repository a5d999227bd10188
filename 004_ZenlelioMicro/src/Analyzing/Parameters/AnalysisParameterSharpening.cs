/*
 * Holds the sharpening settings: a mode from None, Delineate and UnsharpMasking, a delineate
 * threshold and size, and an unsharp radius and strength. Each value setter calls Touch only on a
 * real change, and Mode also sets MustExecute so the step runs for any mode other than None. The
 * Minimum and Maximum pairs are constant ranges for binding and are not enforced by the setters.
 * Copy, Clone and the XML methods move all five values, and unrecognised XML elements are kept
 * aside and written back after the known ones.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  [AnalysisParameter("Sharpening", typeof(AnalysisParameterSharpening))]
  public class AnalysisParameterSharpening : AnalysisParameterBase
  {
    #region Fields

    private int delineateThreshold;
    private int delineateSize;

    private int unsharpRadius;

    private double unsharpStrength;

    private string mode;
    private ObservableCollection<AnalysisParameterMode> modes;

    /// <summary>
    /// Unrecognised child elements from load; they are appended after the five known values on
    /// save.
    /// </summary>
    private IXStorage storage = new XStorage("tmp");

    #endregion

    #region Constructor

    /// <summary/>
    public AnalysisParameterSharpening(string key)
      : base(key, "Sharpening")
    {
      // Construction defaults: threshold 0, size 1, radius 2, strength 1.0.
      this.delineateThreshold = 0;
      this.delineateSize = 1;
      this.unsharpRadius = 2;
      this.unsharpStrength = 1.0;

      this.InitializeModes();
    }


    /// <summary/>
    public AnalysisParameterSharpening()
      : this(string.Empty)
    {
      // Runs a second time after the chained constructor, giving a fresh Modes list and Mode None
      // again; the numeric defaults set there stay.
      this.InitializeModes();
    }

    #endregion
    #region Properties

    /// <summary/>
    public ObservableCollection<AnalysisParameterMode> Modes
    {
      get { return this.modes; }
    }

    /// <summary/>
    public string Mode
    {
      get { return this.mode; }
      set
      {
        // PropertyChanged and MustExecute are refreshed even when the value is unchanged; only
        // Touch depends on a real change.
        if (this.mode != value)
        {
          this.mode = value;

          Touch();
        }

        this.MustExecute = this.mode != "None";


        OnPropertyChanged("Mode");
      }
    }


    #region DelineateThreshold

    /// <summary/>
    public int DelineateThreshold
    {
      get { return this.delineateThreshold; }
      set
      {
        if (this.delineateThreshold != value)
        {
          this.delineateThreshold = value;

          Touch();
        }

        OnPropertyChanged("DelineateThreshold");
      }
    }


    /// <summary/>
    public int DelineateThresholdMinimum
    {
      // Threshold range 0 to 255.
      get { return 0; }
    }


    /// <summary/>
    public int DelineateThresholdMaximum
    {
      get { return 255; }
    }


    #endregion


    #region DelineateSize

    /// <summary/>
    public int DelineateSize
    {
      get { return this.delineateSize; }
      set
      {
        // Unlike the other setters, DelineateSize raises PropertyChanged only when the value
        // actually changes.
        if (this.delineateSize != value)
        {
          this.delineateSize = value;

          Touch();

          OnPropertyChanged("DelineateSize");
        }
      }
    }


    /// <summary/>
    public int DelineateSizeMinimum
    {
      // Size range 1 to 49.
      get { return 1; }
    }


    /// <summary/>
    public int DelineateSizeMaximum
    {
      get { return 49; }
    }


    #endregion


    #region UnsharpRadius

    /// <summary/>
    public int UnsharpRadius
    {
      get { return this.unsharpRadius; }
      set
      {
        if (this.unsharpRadius != value)
        {
          this.unsharpRadius = value;

          Touch();
        }

        OnPropertyChanged("UnsharpRadius");
      }
    }


    /// <summary/>
    public int UnsharpRadiusMinimum
    {
      // Radius range 0 to 100.
      get { return 0; }
    }


    /// <summary/>
    public int UnsharpRadiusMaximum
    {
      get { return 100; }
    }


    #endregion


    #region UnsharpStrength

    /// <summary/>
    public double UnsharpStrength
    {
      get { return this.unsharpStrength; }
      set
      {
        // Exact double comparison: any differing value, however small, counts as a change and
        // calls Touch.
        if (this.unsharpStrength != value)
        {
          this.unsharpStrength = value;

          Touch();
        }

        OnPropertyChanged("UnsharpStrength");
      }
    }


    /// <summary/>
    public double UnsharpStrengthMinimum
    {
      // Strength range 0.0 to 5.0.
      get { return 0.0; }
    }


    /// <summary/>
    public double UnsharpStrengthMaximum
    {
      get { return 5.0; }
    }


    #endregion


    #endregion




    #region ToString

    /// <summary/>
    public override string ToString()
    {
      // Only the mode is shown, e.g. Sharpening: Delineate.
      string result = string.Format("Sharpening: {0}", this.Mode);

      return result;
    }

    #endregion


    #region ICloneable members (Copy, Clone )

    /// <summary/>
    public void Copy(AnalysisParameterSharpening src)
    {
      base.Copy(src);

      // Fields are set directly, so no Touch or PropertyChanged runs for these five values.
      this.mode = src.Mode;

      this.delineateThreshold = src.DelineateThreshold;
      this.delineateSize = src.DelineateSize;
      this.unsharpRadius = src.UnsharpRadius;
      this.unsharpStrength = src.UnsharpStrength;

      this.storage = new XStorage("tmp");
      foreach (var customNode in src.storage.GetElements())
      {
        this.storage.SetElement(customNode);
      }
    }


    /// <summary/>
    public override object Clone()
    {
      var p = new AnalysisParameterSharpening();
      p.Copy(this);

      return p;
    }

    #endregion


    #region IXPersistable member ( LoadFromXml, SaveToXml )

    /// <summary/>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // Fallbacks for missing elements, written to the fields without Touch or notifications:
      // None, threshold 0, size 0, radius 2, strength 1.
      this.mode = "None";
      this.delineateThreshold = 0;
      this.delineateSize = 0;
      this.unsharpRadius = 2;
      this.unsharpStrength = 1;


      IXStorage[] n = st.GetElements();

      foreach (var node in n)
      {
        // The generic names are skipped here so they are not duplicated into the kept storage;
        // each known value is read by name from st.
        switch (node.Name)
        {
          case "Name":
          case "Source":
          case "MustExecute":
          case "IsInteractive":
            break;

          case "Mode":
            this.mode = st.GetElementValue("Mode", "None");
            break;

          case "DelineateThreshold":
            this.delineateThreshold = st.GetElementValue("DelineateThreshold", 0);
            break;

          case "DelineateSize":
            this.delineateSize = st.GetElementValue("DelineateSize", 0);
            break;

          case "UnsharpRadius":
            this.unsharpRadius = st.GetElementValue("UnsharpRadius", 2);
            break;

          case "UnsharpStrength":
            this.unsharpStrength = st.GetElementValue("UnsharpStrength", 1.0);
            break;

          default:
            storage.SetElement(node);
            break;
        }
      }
    }

    /// <summary/>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // set generic parameters (key, source)
      base.SaveToXmlCore(st);

      st.SetElementValue("Mode", this.Mode);
      st.SetElementValue("DelineateThreshold", this.DelineateThreshold);
      st.SetElementValue("DelineateSize", this.DelineateSize);
      st.SetElementValue("UnsharpRadius", this.UnsharpRadius);
      st.SetElementValue("UnsharpStrength", this.UnsharpStrength);

      // set custom storage context 
      foreach (var customNode in this.storage.GetElements())
      {
        st.SetElement(customNode);
      }
    }


    #endregion

    #region Helper methods

    private void InitializeModes()
    {
      this.modes = new ObservableCollection<AnalysisParameterMode>();

      string name = "None";
      // The mode names are the stored values compared against None; only the descriptions are
      // localized, with the English name as fallback.
      string description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSharpeningNone", "None");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Delineate";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSharpeningDelineate", "Delineate");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "UnsharpMasking";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSharpeningUnsharpMasking", "UnsharpMasking");
      this.modes.Add(new AnalysisParameterMode(name, description));

      // Set through the field, so neither MustExecute nor Touch is affected here.
      this.mode = "None";
    }

    #endregion
  }
}
