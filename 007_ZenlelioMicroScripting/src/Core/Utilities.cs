/*
 * Holds the shared part of the script-facing utilities class, which COM callers reach through the
 * standard OLE marshaler, and a settings object created on demand.
 */
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{
  /// <summary>
  /// Image processing utilities available to scripts.
  /// </summary>
  public partial class Utilities : StandardOleMarshalObject
  {
    private UtilitiesSettings settings;

    /// <summary>
    /// Gets the settings of the utilities functions.
    /// </summary>
    public UtilitiesSettings Settings
    {
      get
      {
        // The object is created on the first read and kept afterwards, so Settings never returns
        // null.
        if (settings == null)
        {
          settings = new UtilitiesSettings();
        }

        return settings;
      }
    }
  }
}
