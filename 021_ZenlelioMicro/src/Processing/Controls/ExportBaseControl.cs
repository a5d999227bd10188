/*
 * Base for export settings controls that keeps output file name prefixes valid by replacing, as it
 * is typed, any character the platform rejects in file names with an underscore.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
  /// <summary>
  /// Provides methods and properties useful for controls backing <see cref="ExportBaseSettingsViewModel{T}"/>-derived <see cref="ExportBaseSettingsViewModel"/>s.
  /// </summary>
  public class ExportBaseControl : ExtendedUserControl
  {
    /// <summary>
    /// Indicates whether the provided character is allowed to be used in <see cref="OutputFilePrefix"/>.
    /// </summary>
    /// <param name="c">The character in question.</param>
    protected static bool IsAllowedCharForPrefix(char c)
    {
      char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
      return !invalidFileNameChars.Any(invalidFilenameChar => invalidFilenameChar == c);
    }

    /// <summary>
    /// Manages the check of illegal characters.
    /// </summary>
    protected void HandlePrefixTextBoxTextInputPreview(IInputElement inputElement, TextCompositionEventArgs e)
    {
      // Tests the first character of the incoming text; if it is disallowed, a new composition of
      // '_' is started on the same element and the original input is marked handled, so typing '*'
      // leaves '_' in the box.
      if ((e.Text.Length > 0) && (!IsAllowedCharForPrefix(e.Text[0])))
      {
        // mark the input as handled and replace it by the dummy text '_'
        TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, inputElement, "_"));
        e.Handled = true;
      }
    }
  }
}
