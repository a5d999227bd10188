/*
 * Stores three lower and upper threshold values, one pair per channel, along with the bounds of
 * each range and a valid flag per range. IsHLS only chooses whether the channels are named Red,
 * Green, Blue or Hue, Lum, Sat. Setting a threshold value through its property calls Touch and
 * raises a notification only when the value differs, while setting a bound only notifies. The
 * maximum of each range is read from the pixel type through GetMaximium, and copying, XML saving
 * and the script export all use that read value. Copy and XML load write the fields directly, so
 * they raise no per-value notifications, while SetValues goes through the setters.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  using CyriTix;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// A parameter to specify binary threshold and which will be used in threshold operator.
  /// </summary>
  [AnalysisParameter("Threshold", typeof(AnalysisParameterThreshold))]
  public class AnalysisParameterThreshold : AnalysisParameterBase
  {
    #region Data
    /// <summary>
    /// These are read only by the constructor, as the starting lower and upper value of every
    /// range.
    /// </summary>
    private int initMinimum;
    private int initMaximum;
    /// <summary>
    /// These are the bounds and thresholds of each range; ranges 1, 2 and 3 are the channels named
    /// by Name1, Name2 and Name3.
    /// </summary>
    private int minimum1;
    private int minimum2;
    private int minimum3;
    private int maximum1;
    private int maximum2;
    private int maximum3;
    private int valueLower1;
    private int valueLower2;
    private int valueLower3;
    private int valueUpper1;
    private int valueUpper2;
    private int valueUpper3;
    /// <summary>
    /// This only switches the channel names; the stored numbers mean the same positions either way.
    /// </summary>
    private bool isHLS;

    /// <summary>
    /// Validity per range; GetIsValid reads these flags, and they are saved to and loaded from XML.
    /// </summary>
    private bool isValid1;
    private bool isValid2;
    private bool isValid3;
    #endregion Data

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterThreshold"/> class.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    public AnalysisParameterThreshold(string key)
      : this(key, "Threshold")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterThreshold"/> class.
    /// </summary>
    public AnalysisParameterThreshold()
      : this(string.Empty)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterThreshold"/> class with setting the key of parameter and the parameter's type.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    /// <param name="source">
    /// The parameter's type.
    /// </param>
    protected AnalysisParameterThreshold(string key, string source)
      : base(key, source)
    {
      // Every range starts with bound fields 0 and 255.
      this.minimum1 = 0;
      this.valueLower1 = this.initMinimum;
      this.valueUpper1 = this.initMaximum;
      this.maximum1 = 255;

      this.minimum2 = 0;
      this.valueLower2 = this.initMinimum;
      this.valueUpper2 = this.initMaximum;
      this.maximum2 = 255;

      this.minimum3 = 0;
      this.valueLower3 = this.initMinimum;
      this.valueUpper3 = this.initMaximum;
      this.maximum3 = 255;

      // No range is valid for a new instance, so GetIsValid returns false until a value setter
      // runs or valid flags are loaded.
      this.isValid1 = false;
      this.isValid2 = false;
      this.isValid3 = false;
    }

    /// <summary>
    /// Gets or sets a value indicating whether range 1 is valid.
    /// </summary>
    /// <value>Set to true if this is a valid threshold for range 1.</value>
    public bool IsValid1
    {
      get
      {
        return this.isValid1;
      }

      set
      {
        this.isValid1 = value;
        this.OnPropertyChanged("IsValid1");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether range 2 is valid.
    /// </summary>
    /// <value>Set to true if this is a valid threshold for range 2.</value>
    public bool IsValid2
    {
      get
      {
        return this.isValid2;
      }

      set
      {
        this.isValid2 = value;
        this.OnPropertyChanged("IsValid2");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether range 3 is valid.
    /// </summary>
    /// <value>Set to true if this is a valid threshold for range 3.</value>
    public bool IsValid3
    {
      get
      {
        return this.isValid3;
      }

      set
      {
        this.isValid3 = value;
        this.OnPropertyChanged("IsValid3");
      }
    }

    /// <summary>
    /// Gets or sets the minimum value for range 1.
    /// </summary>
    /// <value>Minimum value.</value>
    public int Minimum1
    {
      get
      {
        return this.minimum1;
      }

      // Bounds only raise the change notification; they neither call Touch nor change validity.
      set
      {
        this.minimum1 = value;
        this.OnPropertyChanged("Minimum1");
      }
    }

    /// <summary>
    /// Gets or sets the maximum value for range 1.
    /// </summary>
    /// <value>Maximum value.</value>
    public int Maximum1
    {
      // Returns the limit for the current pixel type from GetMaximium, e.g. 255 for Gray8 and
      // 65535 for other types; Copy, SaveToXmlCore and the script export all go through this
      // getter.
      get
      {
        return this.GetMaximium();
      }

      set
      {
        this.maximum1 = value;
        this.OnPropertyChanged("Maximum1");
      }
    }

    /// <summary>
    /// Gets or sets the lower value in range 1.
    /// </summary>
    /// <value>Lower threshold.</value>
    public int ValueLower1
    {
      get
      {
        return this.valueLower1;
      }

      set
      {
        // Runs only when the value differs: it stores the value, marks range 1 valid, calls Touch
        // and notifies. Assigning the current value changes nothing, so it does not make the range
        // valid.
        if (this.valueLower1 != value)
        {
          this.valueLower1 = value;
          this.IsValid1 = true;
          this.Touch();
          this.OnPropertyChanged("ValueLower1");
        }
      }
    }

    /// <summary>
    /// Gets or sets the upper value in range 1.
    /// </summary>
    /// <value>Upper threshold.</value>
    public int ValueUpper1
    {
      get
      {
        return this.valueUpper1;
      }

      set
      {
        // Same guarded steps as ValueLower1: store, flag valid, Touch, notify.
        if (this.valueUpper1 != value)
        {
          this.valueUpper1 = value;
          this.IsValid1 = true;
          this.Touch();
          this.OnPropertyChanged("ValueUpper1");
        }
      }
    }

    /// <summary>
    /// Gets or sets the minimum value for range 2.
    /// </summary>
    /// <value>Minimum value.</value>
    public int Minimum2
    {
      get
      {
        return this.minimum2;
      }

      set
      {
        this.minimum2 = value;
        this.OnPropertyChanged("Minimum2");
      }
    }

    /// <summary>
    /// Gets or sets the maximum value for range 2.
    /// </summary>
    /// <value>Maximum value.</value>
    public int Maximum2
    {
      get
      {
        return this.GetMaximium();
      }

      set
      {
        this.maximum2 = value;
        this.OnPropertyChanged("Maximum2");
      }
    }

    /// <summary>
    /// Gets or sets the lower value in range 2.
    /// </summary>
    /// <value>Lower threshold.</value>
    public int ValueLower2
    {
      get
      {
        return this.valueLower2;
      }

      set
      {
        // As with range 1, an unchanged value skips every step below.
        if (this.valueLower2 != value)
        {
          this.valueLower2 = value;
          this.IsValid2 = true;
          this.Touch();
          this.OnPropertyChanged("ValueLower2");
        }
      }
    }

    /// <summary>
    /// Gets or sets the upper value in range 2.
    /// </summary>
    /// <value>Upper threshold.</value>
    public int ValueUpper2
    {
      get
      {
        return this.valueUpper2;
      }

      set
      {
        // An unchanged value skips Touch and the notification.
        if (this.valueUpper2 != value)
        {
          this.valueUpper2 = value;
          this.IsValid2 = true;
          this.Touch();
          this.OnPropertyChanged("ValueUpper2");
        }
      }
    }

    /// <summary>
    /// Gets or sets the minimum value for range 3.
    /// </summary>
    /// <value>Minimum value.</value>
    public int Minimum3
    {
      get
      {
        return this.minimum3;
      }

      set
      {
        this.minimum3 = value;
        this.OnPropertyChanged("Minimum3");
      }
    }

    /// <summary>
    /// Gets or sets the maximum value for range 3.
    /// </summary>
    /// <value>Maximum value.</value>
    public int Maximum3
    {
      get
      {
        return this.GetMaximium();
      }

      set
      {
        this.maximum3 = value;
        this.OnPropertyChanged("Maximum3");
      }
    }

    /// <summary>
    /// Gets or sets the lower value in range 3.
    /// </summary>
    /// <value>Lower threshold.</value>
    public int ValueLower3
    {
      get
      {
        return this.valueLower3;
      }

      set
      {
        // An unchanged value skips Touch and the notification.
        if (this.valueLower3 != value)
        {
          this.valueLower3 = value;
          this.IsValid3 = true;
          this.Touch();
          this.OnPropertyChanged("ValueLower3");
        }
      }
    }

    /// <summary>
    /// Gets or sets the upper value in range 3.
    /// </summary>
    /// <value>Upper threshold.</value>
    public int ValueUpper3
    {
      get
      {
        return this.valueUpper3;
      }

      set
      {
        // An unchanged value skips Touch and the notification.
        if (this.valueUpper3 != value)
        {
          this.valueUpper3 = value;
          this.IsValid3 = true;
          this.Touch();
          this.OnPropertyChanged("ValueUpper3");
        }
      }
    }

    /// <summary>
    /// Gets or sets the selected value for lower in range 1.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueLower1 { get; set; }

    /// <summary>
    /// Gets or sets the selected value for upper in range 1.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueUpper1 { get; set; }

    /// <summary>
    /// Gets or sets the selected value for lower in range 2.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueLower2 { get; set; }

    /// <summary>
    /// Gets or sets the selected value for upper in range 2.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueUpper2 { get; set; }

    /// <summary>
    /// Gets or sets the selected value for lower in range 3.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueLower3 { get; set; }

    /// <summary>
    /// Gets or sets the selected value for upper in range 3.
    /// </summary>
    /// <value>Selected threshold.</value>
    public int SelectedValueUpper3 { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether HLS or RGB values was used.
    /// </summary>
    /// <value>HLS or RGB.</value>
    public bool IsHLS
    {
      get
      {
        return this.isHLS;
      }

      set
      {
        // Touch runs only when the mode actually flips.
        if (this.isHLS != value)
        {
          this.isHLS = value;
          this.Touch();
        }

        // Name1 to Name3 are derived from IsHLS, so their notifications are raised with it on
        // every assignment.
        this.OnPropertyChanged("IsHLS");
        this.OnPropertyChanged("Name1");
        this.OnPropertyChanged("Name2");
        this.OnPropertyChanged("Name3");
      }
    }

    /// <summary>
    /// Gets the name of the first value.
    /// </summary>
    /// <value>The value's name.</value>
    public string Name1
    {
      get
      {
        // True gives Hue and false gives Red; Name2 and Name3 follow the same pattern with Lum and
        // Green, and Sat and Blue.
        if (this.IsHLS == true)
        {
          return "Hue";
        }

        return "Red";
      }
    }

    /// <summary>
    /// Gets the name of the second value.
    /// </summary>
    /// <value>The value's name.</value>
    public string Name2
    {
      get
      {
        if (this.IsHLS == true)
        {
          return "Lum";
        }

        return "Green";
      }
    }

    /// <summary>
    /// Gets the name of the third value.
    /// </summary>
    /// <value>The value's name.</value>
    public string Name3
    {
      get
      {
        if (this.IsHLS == true)
        {
          return "Sat";
        }

        return "Blue";
      }
    }

    #region Public methods
    /// <summary>
    /// This method updates threshold values within the parameter, but does not
    /// apply threshold to the image. It does only store the values.
    /// </summary>
    /// <param name="valueLower1">lower threshold to set</param>
    /// <param name="valueUpper1">upper threshold to set</param>
    public void SetValues(int valueLower1, int valueUpper1)
    {
      // Only range 1 is set, and ranges 2 and 3 keep their values. Each setter checks for a change
      // on its own, so SetValues(10, 200) on values that are already 10 and 200 touches nothing.
      this.ValueLower1 = valueLower1;
      this.ValueUpper1 = valueUpper1;
    }

    /// <summary>
    /// This method updates threshold values within the parameter, but does not
    /// apply threshold to the image. It does only store the values.
    /// </summary>
    /// <param name="valueLower1">lower threshold to set for range 1</param>
    /// <param name="valueUpper1">upper threshold to set for range 1</param>
    /// <param name="valueLower2">lower threshold to set for range 2</param>
    /// <param name="valueUpper2">upper threshold to set for range 2</param>
    /// <param name="valueLower3">lower threshold to set for range 3</param>
    /// <param name="valueUpper3">upper threshold to set for range 3</param>
    public void SetValues(int valueLower1, int valueUpper1, int valueLower2, int valueUpper2, int valueLower3, int valueUpper3)
    {
      // The values are set in this order, as given, without clamping to the Minimum or Maximum of
      // their range.
      this.ValueLower1 = valueLower1;
      this.ValueUpper1 = valueUpper1;
      this.ValueLower2 = valueLower2;
      this.ValueUpper2 = valueUpper2;
      this.ValueLower3 = valueLower3;
      this.ValueUpper3 = valueUpper3;
    }

    /// <summary>
    /// Gets a value indicating whether any of the threshold ranges is valid.
    /// </summary>
    /// <returns>Returns true, if at least one range is valid.</returns>
    /// <param name="isColor">isColor is a dummy in this implementation.</param>
    public bool GetIsValid(bool isColor)
    {
      // Any one flag is enough; with all three false, as for a new instance, the result is false.
      return this.IsValid1 || this.IsValid2 || this.IsValid3;
    }
    #endregion

    #region Export as (XML, C#, ...)
    /// <summary>
    /// Call to retrieve C# code that serializes this instance.
    /// </summary>
    /// <returns>C# serialized version of this instance.</returns>
    public override string GenerateCSharpCode()
    {
      // Example for key "T", Gray8 pixels and range 1 at 0, 20 and 120: p1.Minimum1 = 0;
      // p1.ValueLower1 = 20; p1.ValueUpper1 = 120; p1.Maximum1 = 255; then the same for ranges 2
      // and 3, and finally rc.Parameters.Add(p1);. The script that runs this must already provide
      // rc.
      string s = string.Format("AnalysisParameterThreshold p1=new AnalysisParameterThreshold(\"{0}\");\r\n", this.Key);
      s += string.Format("p1.Minimum1 = {0};\r\np1.ValueLower1 = {1};\r\np1.ValueUpper1 = {2};\r\np1.Maximum1 = {3};\r\n", this.Minimum1, this.ValueLower1, this.ValueUpper1, this.Maximum1);
      s += string.Format("p1.Minimum2 = {0};\r\np1.ValueLower2 = {1};\r\np1.ValueUpper2 = {2};\r\np1.Maximum2 = {3};\r\n", this.Minimum2, this.ValueLower2, this.ValueUpper2, this.Maximum2);
      s += string.Format("p1.Minimum3 = {0};\r\np1.ValueLower3 = {1};\r\np1.ValueUpper3 = {2};\r\np1.Maximum3 = {3};\r\n", this.Minimum3, this.ValueLower3, this.ValueUpper3, this.Maximum3);
      // The IsHLS and IsInteractive lines are emitted only when the value is true.
      if (this.IsHLS == true)
      {
        s += string.Format("p1.IsHLS = true;\r\n");
      }

      if (this.IsInteractive == true)
      {
        s += string.Format("p1.IsInteractive = true;\r\n");
      }

      string t = string.Format("rc.Parameters.Add(p1);\r\n");
      return s + t;
    }

    /// <summary>
    /// Call to retrieve Python code that serializes this instance.
    /// </summary>
    /// <returns>Python serialized version of this instance.</returns>
    public override string GeneratePythonCode()
    {
      string s = string.Format("p1=AnalysisParameterThreshold(\"{0}\")\r\n", this.Key);
      // These are the same assignments as the C# export without semicolons, and the boolean lines
      // below use Python's True.
      s += string.Format("p1.Minimum1 = {0}\r\np1.ValueLower1 = {1}\r\np1.ValueUpper1 = {2}\r\np1.Maximum1 = {3}\r\n", this.Minimum1, this.ValueLower1, this.ValueUpper1, this.Maximum1);
      s += string.Format("p1.Minimum2 = {0}\r\np1.ValueLower2 = {1}\r\np1.ValueUpper2 = {2}\r\np1.Maximum2 = {3}\r\n", this.Minimum2, this.ValueLower2, this.ValueUpper2, this.Maximum2);
      s += string.Format("p1.Minimum3 = {0}\r\np1.ValueLower3 = {1}\r\np1.ValueUpper3 = {2}\r\np1.Maximum3 = {3}\r\n", this.Minimum3, this.ValueLower3, this.ValueUpper3, this.Maximum3);
      if (this.IsHLS == true)
      {
        s += string.Format("p1.IsHLS = True\r\n");
      }

      if (this.IsInteractive == true)
      {
        s += string.Format("p1.IsInteractive = True\r\n");
      }

      string t = string.Format("rc.Parameters.Add(p1)\r\n");
      return s + t;
    }
    #endregion Export as (XML, C#, ...)

    #region Overrides
    /// <summary>
    /// Returns a string representation of this instance.
    /// </summary>
    /// <returns>
    /// String representation.
    /// </returns>
    public override string ToString()
    {
      // Example in RGB mode: "Red: [10-200], Green: [0-255], Blue: [5-50]". The bounds, the
      // Selected values and the valid flags are not shown.
      string s = string.Format("{0}: [{1}-{2}]", this.Name1, this.ValueLower1, this.ValueUpper1);
      s += string.Format(", {0}: [{1}-{2}]", this.Name2, this.ValueLower2, this.ValueUpper2);
      s += string.Format(", {0}: [{1}-{2}]", this.Name3, this.ValueLower3, this.ValueUpper3);
      return s;
    }
    #endregion Overrides

    /// <summary>
    /// To copy from source to this instance
    /// </summary>
    /// <param name="src">
    /// Parameter whose contents are to be copied.
    /// </param>
    public void Copy(AnalysisParameterThreshold src)
    {
      base.Copy(src);

      // Fields are assigned directly, so copying calls no Touch, raises no notifications and does
      // not set validity through the value setters; the valid flags are copied as they are.
      this.isValid1 = src.IsValid1;
      this.isValid2 = src.IsValid2;
      this.isValid3 = src.IsValid3;
      this.minimum1 = src.Minimum1;
      this.valueLower1 = src.ValueLower1;
      this.valueUpper1 = src.ValueUpper1;
      // src.Maximum1 comes from its getter, so this takes the limit of the source's pixel type.
      this.maximum1 = src.Maximum1;
      this.minimum2 = src.Minimum2;
      this.valueLower2 = src.ValueLower2;
      this.valueUpper2 = src.ValueUpper2;
      this.maximum2 = src.Maximum2;
      this.minimum3 = src.Minimum3;
      this.valueLower3 = src.ValueLower3;
      this.valueUpper3 = src.ValueUpper3;
      this.maximum3 = src.Maximum3;
      // The Selected values are carried only by Copy; they are neither saved to XML nor exported
      // as script.
      this.SelectedValueLower1 = src.SelectedValueLower1;
      this.SelectedValueUpper1 = src.SelectedValueUpper1;
      this.SelectedValueLower2 = src.SelectedValueLower2;
      this.SelectedValueUpper2 = src.SelectedValueUpper2;
      this.SelectedValueLower3 = src.SelectedValueLower3;
      this.SelectedValueUpper3 = src.SelectedValueUpper3;
      // IsHLS goes through its setter, so this line can call Touch and always raises the name
      // notifications.
      this.IsHLS = src.IsHLS;
    }

    /// <summary>
    /// Copy this instance into an newly allocated object.
    /// </summary>
    /// <returns>Cloned object</returns>
    public override object Clone()
    {
      AnalysisParameterThreshold p = new AnalysisParameterThreshold();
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
      // Missing elements read as 0, including the maximums. Fields are written directly, so
      // loading calls no Touch, raises no notifications and leaves validity to the stored IsValid
      // flags.
      this.minimum1 = st.GetElementValue("Minimum1", 0);
      this.valueLower1 = st.GetElementValue("ValueLower1", 0);
      this.valueUpper1 = st.GetElementValue("ValueUpper1", 0);
      this.maximum1 = st.GetElementValue("Maximum1", 0);
      this.minimum2 = st.GetElementValue("Minimum2", 0);
      this.valueLower2 = st.GetElementValue("ValueLower2", 0);
      this.valueUpper2 = st.GetElementValue("ValueUpper2", 0);
      this.maximum2 = st.GetElementValue("Maximum2", 0);
      this.minimum3 = st.GetElementValue("Minimum3", 0);
      this.valueLower3 = st.GetElementValue("ValueLower3", 0);
      this.valueUpper3 = st.GetElementValue("ValueUpper3", 0);
      this.maximum3 = st.GetElementValue("Maximum3", 0);
      this.isHLS = st.GetElementValue("IsHLS", false);

      // XML without these flags loads with every range marked not valid.
      this.isValid1 = st.GetElementValue("IsValid1", false);
      this.isValid2 = st.GetElementValue("IsValid2", false);
      this.isValid3 = st.GetElementValue("IsValid3", false);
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
      // Values are read through the properties, so each Maximum element holds the pixel-type limit
      // from GetMaximium.
      st.SetElementValue("Minimum1", this.Minimum1);
      st.SetElementValue("ValueLower1", this.ValueLower1);
      st.SetElementValue("ValueUpper1", this.ValueUpper1);
      st.SetElementValue("Maximum1", this.Maximum1);
      st.SetElementValue("Minimum2", this.Minimum2);
      st.SetElementValue("ValueLower2", this.ValueLower2);
      st.SetElementValue("ValueUpper2", this.ValueUpper2);
      st.SetElementValue("Maximum2", this.Maximum2);
      st.SetElementValue("Minimum3", this.Minimum3);
      st.SetElementValue("ValueLower3", this.ValueLower3);
      st.SetElementValue("ValueUpper3", this.ValueUpper3);
      st.SetElementValue("Maximum3", this.Maximum3);
      st.SetElementValue("IsHLS", this.IsHLS);

      st.SetElementValue("IsValid1", this.IsValid1);
      st.SetElementValue("IsValid2", this.IsValid2);
      st.SetElementValue("IsValid3", this.IsValid3);
    }

    #region Private methods
    /// <summary>
    /// Get a maximum value for the threshold slider.
    /// </summary>
    /// <returns>Maximum value.</returns>
    private int GetMaximium()
    {
      // Gray8 gives 255; every other PixelType value gives 65535.
      int max = 0;
      switch (this.PixelType)
      {
        case PixelType.Gray8:
          max = 255;
          break;
        default:
          max = 65535;
          break;
      }

      return max;
    }
    #endregion
  }
}
