/*
 * Gathers the fixed tag strings used to label proposals, each as a constant so rules and code
 * share one spelling. Most values are a category and a variant joined by a dot, for example
 * "Reflector" and "Reflector.SingleBand". Each field name repeats its value with an underscore in
 * place of the dot.
 */
namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// Only constants are declared, so the class is used through its type name and never needs an
  /// instance.
  /// </summary>
  public class ProposalTags
  {
    public const string LightSource_WhiteLight = "LightSource.WhiteLight";

    public const string LightSource_Monochromatic = "LightSource.Monochromatic";

    public const string SpecialDevice_Confocal = "SpecialDevice.Confocal";

    public const string SpecialDevice_YokogawaCSU = "SpecialDevice.YokogawaCSU";

    public const string SpecialDevice_VivaTome = "SpecialDevice.VivaTome";

    public const string SpecialDevice_ApoTome = "SpecialDevice.ApoTome";

    public const string Reflector = "Reflector";

    public const string Reflector_Empty = "Reflector.Empty";

    public const string Reflector_Filterset = "Reflector.Filterset";

    public const string Reflector_SingleBand = "Reflector.SingleBand";

    public const string Reflector_MultiBand = "Reflector.MultiBand";

    public const string ExcitationFilter_Empty = "ExcitationFilter.Empty";

    public const string ExcitationFilter_Filter = "ExcitationFilter.Filter";

    public const string ExcitationFilter_SingleBand = "ExcitationFilter.SingleBand";

    public const string ExcitationFilter_MultiBand = "ExcitationFilter.MultiBand";

    public const string EmissionFilter_Empty = "EmissionFilter.Empty";

    public const string EmissionFilter_Filter = "EmissionFilter.Filter";

    public const string EmissionFilter_SingleBand = "EmissionFilter.SingleBand";

    public const string EmissionFilter_MultiBand = "EmissionFilter.MultiBand";

    /// <summary>
    /// DichroicMirror, like Reflector and Fluorescence, stands here without a dotted variant of its
    /// own.
    /// </summary>
    public const string DichroicMirror = "DichroicMirror";

    public const string Fluorescence = "Fluorescence";

    public const string Fluorescence_Widefield = "Fluorescence.Widefield";

    public const string Fluorescence_Confocal = "Fluorescence.Confocal";
  }
}
