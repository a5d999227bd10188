/*
 * Handles the create-image command by asking the ImageGalleryViewModel in DataContext for a new
 * image document. The document is added to the document container area only when an application
 * context exists and a document came back; otherwise the result is dropped.
 */
namespace CyriTix.Controls
{
  using System.Windows.Input;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.CoreControls;
  using CyriTix.ViewModels;

    /// <summary>Interaction logic for ImageGalleryToolsOptionsControl.xaml</summary>
    public partial class ImageGalleryToolsOptionsControl : ExtendedUserControl
    {
        public ImageGalleryToolsOptionsControl()
        {
            InitializeComponent();        
        }

        private void CreateImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ImageGalleryViewModel viewer = this.DataContext as ImageGalleryViewModel;

            if (viewer != null)
            {
                ImageDocument document = viewer.CreateImage();

                if ((ApplicationContext.Current != null) && (document != null))
                {
                    DocumentContainerArea.Instance.Add(document);
                }
            }
        }
    }
}
