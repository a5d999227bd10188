/*
 * Describes a z-stack by step interval, slice count and total height, plus numeric aperture,
 * immersion medium and amplification. All are persisted in a ZStackSettings element that SaveToXml
 * adds under the parent store.
 */
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Processing.Import
{
  public class ZStackSettings : IXPersistable
  {
    #region Properties (7) 

    /// <summary>
    /// Gets or sets the interval.
    /// </summary>
    /// <value>The interval.</value>
    public double Interval { get; set; }

    /// <summary>
    /// Gets or sets the slices.
    /// </summary>
    /// <value>The slices.</value>
    public double Slices { get; set; }

    /// <summary>
    /// Gets or sets the height of the Z stack.
    /// </summary>
    /// <value>The height of the Z stack.</value>
    public double ZStackHeight { get; set; }

    /// <summary>
    /// The flag is stored alongside the extended values, but those values are saved and loaded
    /// whether it is set or not.
    /// </summary>
    public bool HasExtendedParameters { get; set; }

    public double NumericAperture { get; set; }

    public ObjectiveImmersionTypes ImmersionMedium { get; set; }

    public double Amplification { get; set; }

    #endregion Properties 

    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      // Defaults describe a single slice with interval and height both 0.2; nothing here keeps
      // Interval, Slices and ZStackHeight consistent, so changing one leaves the others as they
      // are.
      this.Interval = st.GetElementValue(@"Interval", 0.2);
      this.Slices = st.GetElementValue(@"Slices", 1);
      this.ZStackHeight = st.GetElementValue(@"ZStackHeight", 0.2);
      this.HasExtendedParameters = st.GetElementValue(@"HasExtendedParameters", false);
      this.NumericAperture = st.GetElementValue(@"NumericAperture", 0.0);
      // A missing ImmersionMedium falls back to the text of Unknown, which is then converted back
      // into the enum.
      this.ImmersionMedium = Utilities.PropertyConverter.GetEnumFromString<ObjectiveImmersionTypes>(st.GetElementValue(@"ImmersionMedium", ObjectiveImmersionTypes.Unknown.ToString()));
      this.Amplification = st.GetElementValue(@"Amplification", 1.0);
    }

    public void SaveToXml(IXStorage st)
    {
      IXStorage zstackStor = st.AddElement(@"ZStackSettings");

      zstackStor.AddElementValue(@"Interval", this.Interval);
      zstackStor.AddElementValue(@"Slices", this.Slices);
      zstackStor.AddElementValue(@"ZStackHeight", this.ZStackHeight);
      zstackStor.AddElementValue(@"HasExtendedParameters", this.HasExtendedParameters);
      zstackStor.AddElementValue(@"NumericAperture", this.NumericAperture);
      zstackStor.AddElementValue(@"ImmersionMedium", this.ImmersionMedium);
      zstackStor.AddElementValue(@"Amplification", this.Amplification);
    }

    #endregion Methods 
  }

}
