/*
 * View control registered for ImageSplitViewModel; it passes the viewer to the base class and
 * loads XAML that holds a single gallery view control.
 */
namespace CyriTix.Controls
{
  using CyriTix.ViewModels;
  using Zenlelio.Micro.Reflection;

  /// <summary>Interaction logic for ImageSplitViewControl.xaml</summary>
  [ViewControl("ImageSplitViewModel", typeof(ImageSplitViewModel))]
  public partial class ImageSplitViewControl : Zenlelio.Micro.CoreControls.ViewControl
  {
    public ImageSplitViewControl()
      : this(null)
    {
    }

    public ImageSplitViewControl(ImageSplitViewModel viewer)
      : base(viewer)
    {
      this.InitializeComponent();
    }
  }
}
