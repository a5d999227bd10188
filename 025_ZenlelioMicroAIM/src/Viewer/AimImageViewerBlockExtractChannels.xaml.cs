namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerBlockExtractChannels.xaml
  /// </summary>
  public partial class AimImageViewerBlockExtractChannels : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimImageViewerBlockExtractChannels"/> class.
    /// </summary>
    public AimImageViewerBlockExtractChannels()
    {
      // Builds the channel extraction panel from its XAML. Its controls and bindings are all
      // declared in the markup; this constructor adds nothing.
      this.InitializeComponent();
    }      
  }
}
