/*
 * Viewer user control deriving from the fully qualified WPF UserControl; its constructor only
 * calls InitializeComponent to load the XAML layout.
 */
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;


namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimImageThumbnailControl.xaml
  /// </summary>
  public partial class AimImageThumbnailControl : System.Windows.Controls.UserControl
  {
    #region Construction
    public AimImageThumbnailControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
