/*
 * A classification condition tied to one feature variable by its measurement name, with a mode of
 * Default, Indiscriminate or Exclusive. The mode is kept as an enum and mirrored in two boolean
 * flags. SetModFlags derives both flags from the enum whenever the constructor or the Mod setter
 * runs, while the Exclusive and Indiscriminate setters write a flag alone without touching the
 * mode. Clone rebuilds a condition from the name and the mode, and the condition reports dirty or
 * empty only while it has no name.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Condition a <see cref="FeatureVariable"/> to some absolute value.
  /// </summary>
  /// <remarks>
  /// Mods to condition a feature variable versus some absolute value:
  /// <list type="">
  ///   <item>
  ///     <term>
  ///       Indiscriminate
  ///     </term>
  ///     <description>
  ///       Doesn't exclude regions from being affected by the 'Assign Remainder' Mode.
  ///       Must be the first condition in the array.
  ///     </description>
  ///   </item>
  ///   <item>
  ///     <term>
  ///       Exclusive
  ///     </term>
  ///     <description>
  ///       This condition is the only condition that will be attempted to be applied for that class.
  ///     </description>
  ///   </item>
  /// </list>
  /// </remarks>
  public class FeatureVariableCondition : ConditionBase
  {
    /// <summary>
    /// Measurement name of the conditioned feature; null or empty makes IsDirtyOrEmpty true.
    /// </summary>
    string m_measurementName;

    /// <summary>
    /// Mode enum from which both flags below are derived.
    /// </summary>
    ModFeatureVariableCondition m_mod;

    /// <summary>
    /// Derived from m_mod by SetModFlags, but the Exclusive setter can also change it on its own.
    /// </summary>
    Boolean m_modExclusive;

    /// <summary>
    /// Derived from m_mod by SetModFlags, but the Indiscriminate setter can also change it on its
    /// own.
    /// </summary>
    Boolean m_modIndiscriminate;

    /// <summary>
    /// Mods to condition a feature variable versus some absolute value:
    /// <list type="">
    ///   <item>
    ///     <term>
    ///       Default
    ///     </term>
    ///     <description>
    ///       Condition will not be exclusive and will not be indiscriminate. Normal usage.
    ///     </description>
    ///   </item>
    ///   <item>
    ///     <term>
    ///       Indiscriminate
    ///     </term>
    ///     <description>
    ///       Doesn't exclude regions from being affected by the 'Assign Remaining' Mode.
    ///       Must be the first condition in the array.
    ///     </description>
    ///   </item>
    ///   <item>
    ///     <term>
    ///       Exclusive
    ///     </term>
    ///     <description>
    ///       This condition is the only condition that will be attempted to be applied for that class.
    ///     </description>
    ///   </item>
    /// </list>
    /// </summary>
    public enum ModFeatureVariableCondition
    {
      /// <summary>
      /// Default
      /// </summary>
      Default,

      /// <summary>
      /// Indiscriminate
      /// </summary>
      Indiscriminate,

      /// <summary>
      /// Exclusive
      /// </summary>
      Exclusive
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureVariableCondition"/> class.
    /// </summary>
    /// <param name="measurementName">
    /// measurementName is a feature name specifying a feature variable to condition this class instance.
    /// </param>
    public FeatureVariableCondition(string measurementName)
    {
      m_measurementName = measurementName;

      // New conditions start in Default mode, so the following call clears both flags.
      m_mod = ModFeatureVariableCondition.Default;

      SetModFlags();
    }

    /// <summary>
    /// Gets and sets whether this condition is exclusive.
    /// </summary>
    public Boolean Exclusive
    {
      get
      {
        return this.m_modExclusive;
      }

      set
      {
        // Writes only the flag; Mod keeps its value, and the next Mod assignment overwrites this
        // flag.
        this.m_modExclusive = value;
      }
    }

    /// <summary>
    /// Gets and sets whether this condition is indiscriminate.
    /// </summary>
    public Boolean Indiscriminate
    {
      get
      {
        return this.m_modIndiscriminate;
      }

      set
      {
        // Writes only the flag; Mod keeps its value, and the next Mod assignment overwrites this
        // flag.
        this.m_modIndiscriminate = value;
      }
    }

    /// <summary>
    /// Gets and sets the mode for this condition.
    /// <see cref="ModFeatureVariableCondition"/>.
    /// </summary>
    public ModFeatureVariableCondition Mod
    {
      get
      {
        return this.m_mod;
      }

      set
      {
        this.m_mod = value;

        // Re-derives the flags, so setting Mod to Exclusive leaves Exclusive true and
        // Indiscriminate false.
        SetModFlags();
      }
    }

    /// <summary>
    /// Gets and sets the name of the underlying feature variable.
    /// </summary>
    public string MeasurementName
    {
      get { return m_measurementName; }

      set
      {
        m_measurementName = value;
      }
    }

    /// <summary>
    /// Checks if the state has changed.
    /// </summary>
    /// <returns>
    /// The state has changed or is empty.
    /// </returns>
    public override bool IsDirtyOrEmpty
    {
      get
      {
        // Only the name is checked: null or empty gives true, any other name false, whatever the
        // mode.
        return string.IsNullOrEmpty(m_measurementName);
      }
    }

    /// <summary>
    /// Clones the condition.
    /// </summary>
    /// <returns>
    /// The cloned condition.
    /// </returns>
    public override ConditionBase Clone()
    {
      FeatureVariableCondition detectionVariableCondition = new FeatureVariableCondition(MeasurementName);

      // Assigning through the Mod property runs SetModFlags on the clone, so the clone's flags
      // follow m_mod and a flag set directly on this instance is not carried over.
      detectionVariableCondition.Mod = m_mod;

      return detectionVariableCondition;
    }

    void SetModFlags()
    {
      // Each mode sets at most one flag; a value outside the three named ones matches no case and
      // leaves both flags as they were.
      switch (m_mod)
      {
        case ModFeatureVariableCondition.Default:
          m_modExclusive       = false;
          m_modIndiscriminate  = false;
          break;

        case ModFeatureVariableCondition.Indiscriminate:
          m_modExclusive      = false;
          m_modIndiscriminate = true;
          break;

        case ModFeatureVariableCondition.Exclusive:
          m_modExclusive      = true;
          m_modIndiscriminate = false;
          break;
      }

    }
  }
}
