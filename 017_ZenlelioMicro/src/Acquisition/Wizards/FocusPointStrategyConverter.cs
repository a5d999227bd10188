/*
 * Maps each focus point strategy to a display label and parses those labels back. ToString and
 * Parse hold the same seven literal strings, so a label changed in one must also change in the
 * other, or the round trip falls to the caller's default.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
  /// <summary>
  /// Used as TwoWayConverter for focus point strategies.
  /// </summary>
  public static class FocusPointStrategyConverter
  {
    /// <summary>
    /// Converts the given enum into a string.
    /// </summary>
    /// <param name="value">enum to convert.</param>
    /// <returns>the converted string.</returns>
    public static string ToString(FocusPointStrategyTypes value)
    {
      // Any value without a case, including an undefined integer cast to the enum, yields
      // "unknown".
      switch (value)
      {
        // Parse maps this label back to Every5th, so the round trip holds.
        case FocusPointStrategyTypes.Every5th: return "Every Nth Tile";
        case FocusPointStrategyTypes.EveryTile: return "Every Tile";
        case FocusPointStrategyTypes.FixedTop: return "Fixed Number Of Points";
        case FocusPointStrategyTypes.LocalDensity: return "Density";
        case FocusPointStrategyTypes.RegularGrid: return "Grid";
        case FocusPointStrategyTypes.OneReferencePoint: return "Center Of Gravity";
        case FocusPointStrategyTypes.FilteredTop: return "Onion Skin";
        default: return "unknown";
      }
    }

    /// <summary>
    /// Parses the given string into one of the enums.
    /// </summary>
    /// <param name="value">string to parse.</param>
    /// <param name="defaultValue">the value to be returned, in case the string cannot be parsed.</param>
    /// <returns>the parsed enum.</returns>
    public static FocusPointStrategyTypes Parse(string value, FocusPointStrategyTypes defaultValue)
    {
      // Matching is exact and case-sensitive, so "grid" or a label with extra spaces gets the
      // default, and a null string does too.
      switch (value)
      {
        case "Fixed Number Of Points":
          return FocusPointStrategyTypes.FixedTop;
        case "Every Tile":
          return FocusPointStrategyTypes.EveryTile;
        case "Every Nth Tile":
          return FocusPointStrategyTypes.Every5th;
        case "Center Of Gravity":
          return FocusPointStrategyTypes.OneReferencePoint;
        case "Density":
          return FocusPointStrategyTypes.LocalDensity;
        case "Grid":
          return FocusPointStrategyTypes.RegularGrid;
        case "Onion Skin":
          return FocusPointStrategyTypes.FilteredTop;
        // For example, Parse("unknown", EveryTile) returns EveryTile.
        default:
          return defaultValue;
      }
    }
  }
}
