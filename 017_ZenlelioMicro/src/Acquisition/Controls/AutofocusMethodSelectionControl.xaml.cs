/*
 * Code-behind for the autofocus method chooser. Its popup preview handler lets a mouse press
 * through only when the press lands on one of the popup content panel's children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for AutofocusMethodSelectionControl.xaml
  /// </summary>
  public partial class AutofocusMethodSelectionControl : ExtendedUserControl
  {
    #region --- Construction ---

    public AutofocusMethodSelectionControl()
    {
      this.InitializeComponent();
    }

    #endregion

    #region --- Event handlers ---

    private void ElementPopup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      bool isOnContent = false;
      foreach (UIElement content in this.popupContentPanel.Children)
      {
        if (content.IsMouseOver)
        {
          isOnContent = true;
          break;
        }
      }
      // A press anywhere else in the popup is marked handled during the tunnelling preview phase,
      // so elements beneath it never receive the mouse-down; a press over a child proceeds
      // normally.
      if (isOnContent == false)
      {
        e.Handled = true;
      }
    }

    #endregion
  }
}
