using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Action entity that is executed for a <see cref="FocusStrategyMode"/>.
  /// </summary>
  public enum FocusActionEntity
  {
    /// <summary>
    /// No action is executed.
    /// </summary>
    None,
    /// <summary>
    /// A software autofocus is executed.
    /// </summary>
    SoftwareAutofocus,
    /// <summary>
    /// A hardware autofocus is executed.
    /// </summary>
    HardwareAutofocus,
    /// <summary>
    /// A definite focus is executed.
    /// </summary>
    DefiniteFocus,

    // The action slots of a focus strategy that the acquisition engine (022 FocusHelper) runs through.
    MainAction,
    SecondAction,
    ThirdAction
  }
} // Zenlelio.Micro.Acquisition
