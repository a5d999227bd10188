/*
 * Code-behind for a XAML panel showing autofocus information, plus a multi-value converter that
 * turns a primary autofocus method and a software-support flag into either a localized tooltip
 * sentence or a short label. The binding supplies the method and the flag as its two values and
 * picks the output form through the converter parameter. The converter first folds the two inputs
 * into a strategy mode and then chooses the text for that mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for AutofocusMethodInfoControl.xaml
  /// </summary>
  public partial class AutofocusMethodInfoControl : ExtendedUserControl
  {
    #region --- Construction ---

    public AutofocusMethodInfoControl()
    {
      this.InitializeComponent();
    }

    #endregion
  }

  /// <summary>
  /// Represents the class that converts the selected method into its corresponding string
  /// info value.
  /// </summary>
  internal class AutofocusMethodSelectionToStringInfoConverter : IMultiValueConverter
  {
    #region --- Fields ---

    /// <summary>
    /// Tooltip texts are looked up through the localizer once, when the class is first used, each
    /// with an English fallback, so every conversion reuses the same strings.
    /// </summary>
    private static readonly string ToolTipSoftwareAutofocus = Localizer.Instance.GetString("AutofocusMethodSelectionToStringInfoConverter_ToolTipSoftwareAutofocus", "Find focus with software autofocus");
    private static readonly string ToolTipHardwareAutofocus = Localizer.Instance.GetString("AutofocusMethodSelectionToStringInfoConverter_ToolTipHardwareAutofocus", "Find focus with hardware autofocus");
    private static readonly string ToolTipHardwareSupportedBySofwareAutofocus = Localizer.Instance.GetString("AutofocusMethodSelectionToStringInfoConverter_ToolTipHardwareSupportedBySofwareAutofocus", "Find focus with hardware autofocus supported by software autofocus");

    #endregion

    #region --- Interface IMultiValueConverter ---

    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string res = null;
      // Any other input shape, such as a wrong value count or an unset binding value, skips all
      // branches and returns null.
      if (values.Length == 2 && values[0] is AutofocusPrimaryMethod && values[1] is bool)
      {
        AutofocusPrimaryMethod primaryAutofocusMethod = (AutofocusPrimaryMethod)values[0];
        bool isSupportedBySoftwareAutofocus = (bool)values[1];
        AutofocusStrategyMode mode;
        // Only Hardware consults the flag: Hardware with true gives HardwareSupportedBySoftware,
        // and Hardware with false gives Hardware. Every other primary method maps to Software
        // whatever the flag says.
        switch (primaryAutofocusMethod)
        {
          case AutofocusPrimaryMethod.HardwareAutofocus:
            if (isSupportedBySoftwareAutofocus == true)
            {
              mode = AutofocusStrategyMode.HardwareAutofocusEnhanced;
            }
            else
            {
              mode = AutofocusStrategyMode.HardwareAutofocus;
            }
            break;
          default:
            mode = AutofocusStrategyMode.SoftwareAutofocus;
            break;
        }
        // Only the exact parameter string "ToolTip" selects the localized sentences; any other
        // parameter, including none, selects the short labels.
        string lang = parameter as string;
        if (lang == "ToolTip")
        {
          switch (mode)
          {
            case AutofocusStrategyMode.SoftwareAutofocus:
              res = ToolTipSoftwareAutofocus;
              break;
            case AutofocusStrategyMode.HardwareAutofocus:
              res = ToolTipHardwareAutofocus;
              break;
            case AutofocusStrategyMode.HardwareAutofocusEnhanced:
              res = ToolTipHardwareSupportedBySofwareAutofocus;
              break;
          }
        }
        else
        {
          // Short labels are fixed and not localized: SW, HW, or HW+ for hardware supported by
          // software.
          switch (mode)
          {
            case AutofocusStrategyMode.SoftwareAutofocus:
              res = "SW";
              break;
            case AutofocusStrategyMode.HardwareAutofocus:
              res = "HW";
              break;
            case AutofocusStrategyMode.HardwareAutofocusEnhanced:
              res = "HW+";
              break;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Converting back is unsupported and always throws, so bindings that use this converter must
    /// be one-way.
    /// </summary>
    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotImplementedException("This method should never be called.");
    }

    #endregion
  }
}
