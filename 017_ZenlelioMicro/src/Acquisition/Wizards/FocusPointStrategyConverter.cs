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
        // Parse maps this label back to EveryNthRowAndColumnFocusPointStrategy, so the round trip holds.
        case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy: return "Every Nth Tile";
        case FocusPointStrategyTypes.EveryTileFocusPointStrategy: return "Every Tile";
        case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy: return "Fixed Number Of Points";
        case FocusPointStrategyTypes.FocusPointDensityStrategy: return "Density";
        case FocusPointStrategyTypes.GridFocusPointStrategy: return "Grid";
        case FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy: return "Center Of Gravity";
        case FocusPointStrategyTypes.OnionSkinFocusPointStrategy: return "Onion Skin";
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
          return FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy;
        case "Every Tile":
          return FocusPointStrategyTypes.EveryTileFocusPointStrategy;
        case "Every Nth Tile":
          return FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy;
        case "Center Of Gravity":
          return FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy;
        case "Density":
          return FocusPointStrategyTypes.FocusPointDensityStrategy;
        case "Grid":
          return FocusPointStrategyTypes.GridFocusPointStrategy;
        case "Onion Skin":
          return FocusPointStrategyTypes.OnionSkinFocusPointStrategy;
        // For example, Parse("unknown", EveryTileFocusPointStrategy) returns EveryTileFocusPointStrategy.
        default:
          return defaultValue;
      }
    }
  }
}
