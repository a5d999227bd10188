namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using Zenlelio.Micro.Resources.Icons;

  /// <summary>
  /// Interaction logic for AimImageViewerFileBrowserTable.xaml
  /// </summary>
  public partial class AimImageViewerFileBrowserTable : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimImageViewerFileBrowserTable"/> class.
    /// </summary>
    public AimImageViewerFileBrowserTable()
    {
      // Builds the file browser table from its XAML. Its columns, icons and bindings are all
      // declared in the markup; this constructor adds nothing.
      this.InitializeComponent();      
    }
  }
}
