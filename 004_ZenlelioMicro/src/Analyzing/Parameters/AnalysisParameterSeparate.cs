/*
 * Holds the settings for separating touching objects: a mode picked from None, Morphology and
 * Watersheds, and a Count whose slider range is 1 to 50. Setting Mode also sets MustExecute, so
 * the step runs only for a mode other than None. A Mode change calls Touch only when the value
 * differs, and a Count change never calls it. XML load resets the values to None and 1, reads the
 * known elements, and keeps unknown ones in a private storage that save writes back, so foreign
 * elements survive a load-save cycle.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  [AnalysisParameter("Separate", typeof(AnalysisParameterSeparate))]
  public class AnalysisParameterSeparate : AnalysisParameterBase
  {
    #region Fields

    private int count;
    private string mode;
    private ObservableCollection<AnalysisParameterMode> modes;

    /// <summary>
    /// Receives child elements the loader does not recognise; SaveToXmlCore appends them after Mode
    /// and Count.
    /// </summary>
    private IXStorage storage = new XStorage("tmp");

    #endregion

    #region Constructor
    /// <summary/>
    public AnalysisParameterSeparate(string key)
      : base(key, "Separate")
    {

      this.count = 1;
      this.InitializeModes();
    }

    /// <summary/>
    public AnalysisParameterSeparate()
      : this(string.Empty)
    {

      // The chained constructor already ran these two lines; repeating them builds a new Modes
      // list and resets Mode to None once more.
      this.count = 1;
      this.InitializeModes();
    }


    /// <summary/>
    public AnalysisParameterSeparate(string key, int count)
      : base(key, "Separate")
    {
      this.count = count;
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
        // Touch runs only on a real change, but MustExecute and PropertyChanged are refreshed on
        // every assignment: setting None turns MustExecute false, and any other name turns it
        // true.
        if (this.mode != value)
        {
          this.mode = value;

          Touch();
        }

        this.MustExecute = this.mode != "None";


        OnPropertyChanged("Mode");
      }
    }




    #region Count

    /// <summary/>
    public int Minimum
    {
      // Range and step constants for binding a Count slider; the Count setter stores any value
      // without checking them.
      get { return 1; }
    }


    /// <summary/>
    public int Maximum
    {
      get { return 50; }
    }


    /// <summary/>
    public int Count
    {
      get { return this.count; }
      set
      {
        if (this.count != value)
        {
          this.count = value;

          // numeric value does not mark the parameter set as modified
        }

        OnPropertyChanged("Count");
      }
    }


    /// <summary/>
    public int SmallChange
    {
      get { return 1; }
    }


    /// <summary/>
    public double LargeChange
    {
      get { return 10; }
    }


    #endregion


    #endregion



    #region ToString

    /// <summary/>
    public override string ToString()
    {
      // Shows only the mode, e.g. Separate: Watersheds; Count is not included.
      string result = string.Format ( "Separate: {0}", this.Mode );

      return result;
    }

    #endregion


    #region ICloneable members (Copy, Clone )

    /// <summary/>
    public void Copy(AnalysisParameterSeparate src)
    {
      base.Copy(src);

      // Fields are assigned directly, so Copy raises no PropertyChanged and calls no Touch for
      // Mode or Count.
      this.mode = src.Mode;
      this.count = src.Count;
    }


    /// <summary/>
    public override object Clone()
    {
      var p = new AnalysisParameterSeparate();
      p.Copy(this);

      return p;
    }

    #endregion


    #region IXPersistable member ( LoadFromXml, SaveToXml )


    /// <summary/>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // Defaults for elements the node lacks; they are written straight to the fields, so loading
      // triggers neither Touch nor notifications.
      this.mode = "None";
      this.count = 1;


      IXStorage[] n = st.GetElements();

      foreach (var node in n)
      {
        // The generic names are skipped here so they never end up in the kept storage.
        switch (node.Name)
        {
          case "Name":
          case "Source":
          case "MustExecute":
          case "IsInteractive":
            break;

          case "Mode":
            // Values are read by name from st, with None and 1 as fallbacks.
            this.mode = st.GetElementValue("Mode", "None");
            break;

          case "Count":
            this.count = st.GetElementValue("Count", 1);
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
      st.SetElementValue("Count", this.Count);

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
      // The mode names are the values stored in XML and compared against None; only the
      // descriptions come from the localizer, with the English word as fallback.
      string description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSeparateNone", "None");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Morphology";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSeparateMorphology", "Morphology");
      this.modes.Add(new AnalysisParameterMode(name, description));

      name = "Watersheds";
      description = Localizer.Instance.GetString("ImageAnalysisWizard_SegmentationSeparateWatersheds", "Watersheds");
      this.modes.Add(new AnalysisParameterMode(name, description));

      this.mode = "None";

    }

    #endregion
  }
}
