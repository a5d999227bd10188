/*
 * Holds the smoothing settings: a mode from None, Lowpass, Gauss and Median, two odd kernel sizes
 * and a Gauss sigma. The kernel-size setters round every change to an odd number in the direction
 * of the change. They call Touch and raise PropertyChanged only when the size moves. Mode sets
 * MustExecute so the step runs for any mode but None. Copy goes through the setters, while XML
 * load writes the fields directly, and unrecognised XML elements are kept aside and written back
 * on save.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  [AnalysisParameter("Smoothing", typeof(AnalysisParameterSmoothing))]
  public class AnalysisParameterSmoothing : AnalysisParameterBase
  {
    #region Fields

    private int lowpassKernelSize;
    private int medianKernelSize;
    private double gaussSigma;

    private string mode;
    private ObservableCollection<AnalysisParameterMode> modes;

    private IXStorage storage = new XStorage("tmp");

    #endregion

    #region Constructor

    /// <summary/>
    public AnalysisParameterSmoothing(string key)
      : base(key, "Smoothing")
    {
      // Construction defaults: both kernels 3, sigma 1.3.
      this.lowpassKernelSize = 3;
      this.medianKernelSize = 3;
      this.gaussSigma = 1.3;

      this.InitializeModes();
    }


    /// <summary/>
    public AnalysisParameterSmoothing()
      : this(string.Empty)
    {
      // Rebuilds Modes and resets Mode to None a second time; the defaults from the chained
      // constructor stay.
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
        // Touch runs only on a real change, but MustExecute follows the current mode and
        // PropertyChanged fires on every assignment.
        if (this.mode != value)
        {
          this.mode = value;

          Touch();
        }

        this.MustExecute = this.mode != "None";


        OnPropertyChanged("Mode");
      }
    }


    #region LowpassKernelSize

    /// <summary/>
    public int LowpassKernelSize
    {
      get { return this.lowpassKernelSize; }

      set
      {
        // Rounds to an odd size in the direction of the change: from 9, a request of 8 gives
        // 8-1 = 7, and from 3, a request of 4 gives 2*(4/2)+1 = 5. An odd request keeps its
        // value (from 3, a request of 5 gives 5), and an equal request changes
        // nothing and raises nothing.
        if (this.lowpassKernelSize > value)
        {
          this.lowpassKernelSize = (value % 2 == 0) ? value - 1 : value;
          Touch();
          OnPropertyChanged("LowpassKernelSize");
        }
        else if (this.lowpassKernelSize < value)
        {
          this.lowpassKernelSize = 2 * (value / 2) + 1;
          Touch();
          OnPropertyChanged("LowpassKernelSize");
        }
      }
    }


    /// <summary/>
    public int LowpassKernelSizeMinimum
    {
      // Lowpass range 3 to 255 for binding; the setter rounds the value but does not clamp it.
      get { return 3; }
    }


    /// <summary/>
    public int LowpassKernelSizeMaximum
    {
      get { return 255; }
    }


    #endregion


    #region MedianKernelSize

    /// <summary/>
    public int MedianKernelSize
    {
      get { return this.medianKernelSize; }

      set
      {
        // Same odd rounding as LowpassKernelSize: from 3, a request of 6 gives 7, and from 7, a
        // request of 6 gives 5.
        if (this.medianKernelSize > value)
        {
          this.medianKernelSize = (value % 2 == 0) ? value - 1 : value;
          Touch();
          OnPropertyChanged("MedianKernelSize");
        }
        else if (this.medianKernelSize < value)
        {
          this.medianKernelSize = 2 * (value / 2) + 1;
          Touch();
          OnPropertyChanged("MedianKernelSize");
        }
      }
    }


    /// <summary/>
    public int MedianKernelSizeMinimum
    {
      // Median range 3 to 49.
      get { return 3; }
    }


    /// <summary/>
    public int MedianKernelSizeMaximum
    {
      get { return 49; }
    }


    #endregion


    #region GaussSigma

    /// <summary/>
    public double GaussSigma
    {
      get { return this.gaussSigma; }
      set
      {
        // Notifies only on a real change, compared exactly as doubles.
        if (this.gaussSigma != value)
        {
          this.gaussSigma = value;

          Touch();

          OnPropertyChanged("GaussSigma");
        }
      }
    }


    /// <summary/>
    public double GaussSigmaMinimum
    {
      // Sigma range 0.4 to 100.
      get { return 0.4; }
    }


    /// <summary/>
    public double GaussSigmaMaximum
    {
      get { return 100; }
    }


    #endregion

    #endregion



    #region ToString

    /// <summary/>
    public override string ToString()
    {
      string result = string.Format("Smoothing: {0}", this.Mode);

      return result;
    }

    #endregion


    #region ICloneable members (Copy, Clone )

    /// <summary/>
    public void Copy(AnalysisParameterSmoothing src)
    {
      base.Copy(src);

      // Uses the setters, so each differing value calls Touch and notifies, Mode updates
      // MustExecute, and kernel sizes are rounded again: a stored even size of 4 copied into a
      // fresh target of 3 becomes 5.
      this.Mode = src.Mode;
      this.LowpassKernelSize = src.LowpassKernelSize;
      this.MedianKernelSize = src.MedianKernelSize;
      this.GaussSigma = src.GaussSigma;

      foreach (var customNode in src.storage.GetElements())
        this.storage.SetElement(customNode);
    }


    /// <summary/>
    public override object Clone()
    {
      var p = new AnalysisParameterSmoothing();
      p.Copy(this);

      return p;
    }

    #endregion


    #region IXPersistable member ( LoadFromXml, SaveToXml )

    /// <summary/>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // Fallbacks for missing elements, set on the fields without rounding, Touch or notification;
      // sigma falls back to 0.4 here but starts at 1.3 in the constructor.
      this.mode = "None";
      this.lowpassKernelSize = 3;
      this.medianKernelSize = 3;
      this.gaussSigma = 0.4;


      IXStorage[] n = st.GetElements();

      foreach (var node in n)
      {
        // The generic names are skipped so they are not copied into the kept storage; known values
        // are read by name from st.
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

          case "LowpassKernelSize":
            this.lowpassKernelSize = st.GetElementValue("LowpassKernelSize", 3);
            break;

          case "MedianKernelSize":
            this.medianKernelSize = st.GetElementValue("MedianKernelSize", 3);
            break;

          case "GaussSigma":
            this.gaussSigma = st.GetElementValue("GaussSigma", 0.4);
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
      base.SaveToXmlCore(st);

      st.SetElementValue("Mode", this.Mode);
      st.SetElementValue("LowpassKernelSize", this.LowpassKernelSize);
      st.SetElementValue("MedianKernelSize", this.MedianKernelSize);
      st.SetElementValue("GaussSigma", this.GaussSigma);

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
      // The mode names are what gets stored and compared with None; only the descriptions are
      // localized, with the English name as fallback.
      string description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSmoothingNone", "None");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Lowpass";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSmoothingLowpass", "Lowpass");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Gauss";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSmoothingGauss", "Gauss");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Median";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSmoothingMedian", "Median");
      this.modes.Add(new AnalysisParameterMode(name, description));

      this.mode = "None";
    }

    #endregion
  }
}
