/*
 * Carries the pixel size and measuring unit for each axis, a flag for using the active scaling,
 * and a Scaling object, all persisted inside a ScalingSettings element. LoadFromXml receives that
 * element's store, whereas SaveToXml gets the parent, creates the element itself and nests
 * CurrentScaling in a CurrentScaling child.
 */
using System;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing.Import
{
  public class ScalingSettings : IXPersistable
  {
    #region Properties (7) 

    /// <summary>
    /// Gets or sets the width of a pixel in X dimension.
    /// </summary>
    /// <value>The scale X.</value>
    public double ScaleX { get; set; }

    /// <summary>
    /// Gets or sets the height of a pixel in Y dimension.
    /// </summary>
    /// <value>The scale Y.</value>
    public double ScaleY { get; set; }

    public ScalingMeasuredUnit SelectedScalingUnitItemX { get; set; }
    
    public ScalingMeasuredUnit SelectedScalingUnitItemY { get; set; }

    public bool UseActiveScaling { get; set; }

    #endregion Properties 

    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      // Missing scale values default to 1.0, one unit per pixel.
      this.ScaleX = st.GetElementValue(@"ScaleX", 1.0);
      this.ScaleY = st.GetElementValue(@"ScaleY", 1.0);

      ScalingMeasuredUnit unit;

      // Units match case-insensitively and default to um; stored text that names no
      // ScalingMeasuredUnit makes TryParse fail, and the property then keeps its previous value
      // instead of throwing.
      if (Enum.TryParse<ScalingMeasuredUnit>(st.GetElementValue(@"SelectedScalingUnitItemX", ScalingMeasuredUnit.Micrometers.ToString()), true, out unit))
        this.SelectedScalingUnitItemX = unit;

      if (Enum.TryParse<ScalingMeasuredUnit>(st.GetElementValue(@"SelectedScalingUnitItemY", ScalingMeasuredUnit.Micrometers.ToString()), true, out unit))
      this.SelectedScalingUnitItemY = unit;

      this.UseActiveScaling = st.GetElementValue(@"UseActiveScaling", true);
      IXStorage scalingStor = st.GetElement("CurrentScaling");
      if (scalingStor != null)
      {
        // An existing CurrentScaling is reused and loaded into, so references held elsewhere keep
        // seeing it; a missing CurrentScaling element leaves the field as it was.
        if (this.CurrentScaling == null)
        {
          this.CurrentScaling = new Scaling();
        }

        this.CurrentScaling.LoadFromXml(scalingStor);
      }
    }

    public void SaveToXml(IXStorage st)
    {
      IXStorage scalingStor = st.AddElement(@"ScalingSettings");
      scalingStor.AddElementValue(@"ScaleX", this.ScaleX);
      scalingStor.AddElementValue(@"ScaleY", this.ScaleY);
      scalingStor.AddElementValue(@"SelectedScalingUnitItemX", this.SelectedScalingUnitItemX.ToString());
      scalingStor.AddElementValue(@"SelectedScalingUnitItemY", this.SelectedScalingUnitItemY.ToString());
      scalingStor.AddElementValue(@"UseActiveScaling", this.UseActiveScaling);
      IXStorage froot = scalingStor.OpenElement("CurrentScaling");
      this.CurrentScaling.SaveToXml(froot);
    }
    #endregion Methods 

    #region Members (1)
    public Scaling CurrentScaling;
    #endregion Members
  }
}
