/*
 * Code-behind for a view control that the view-control attribute ties to the image tree view
 * model. Construction loads the markup and then shows a message box if the data source pool
 * reports a missing file.
 */
using System.Windows;

using CyriTix.ViewModels;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for the ImageTreeViewControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.ViewControlAttribute("ImageTreeViewControl", typeof(ImageTreeViewModel))]
    public sealed partial class ImageTreeViewControl : ViewControl
    {
        /// <summary>
        /// The parameterless constructor passes a null view model to the base class.
        /// </summary>
        public ImageTreeViewControl() : this(null) { }

        public ImageTreeViewControl(ImageTreeViewModel viewer)
            : base(viewer)
        {
            // initialize the visual component
            InitializeComponent();

            // The check runs on every construction, so each new control shows the message again
            // while the flag is set.
            if (DataSourcePool.FileNotFound)
            {
                ExtendedMessageBox.Show(DataSourcePool.FileNotFoundMessage);
            }
        }
    }
}
