using System;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Additional hints for the error notification manager.
  /// </summary>
  [Flags]
  public enum FocusErrorNotificationHints
  {
    /// <summary>
    /// No hints are given to the error notification manager.
    /// </summary>
    None = 0x00,
    /// <summary>
    /// The error notification manager should not notify autofocus errors (AFC, AFM) to prevent useless notifications.
    /// </summary>
    PreventAutofocusNotifications = 0x01,
    /// <summary>
    /// The error notification manager should not notify any autofocus errors (AFC, AFM) to prevent useless notifications.
    /// </summary>
    PreventAllNotifications = PreventAutofocusNotifications,
  }
} // Zenlelio.Micro.Acquisition
