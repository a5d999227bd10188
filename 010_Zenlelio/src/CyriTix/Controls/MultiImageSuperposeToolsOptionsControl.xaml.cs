/*
 * Toggles superposition for every image at once: each left click on the column header's panel
 * flips one shared flag and writes it to IsSuperposed on every ArrangedDocument in the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for MultiImageSuperposeToolsOptionsControl.xaml
    /// </summary>
    public partial class MultiImageSuperposeToolsOptionsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {

        /// <summary>
        /// The flag starts true, so the first click turns superposition off for all items.
        /// </summary>
        bool isAllSuperposed = true;

        public MultiImageSuperposeToolsOptionsControl()
        {
            this.InitializeComponent();
        }


        void VisibleHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isAllSuperposed = !isAllSuperposed;

            foreach (ArrangedDocument item in this.ImageListView.Items)
            {
               item.IsSuperposed = isAllSuperposed;
            }
        }
    }

}
