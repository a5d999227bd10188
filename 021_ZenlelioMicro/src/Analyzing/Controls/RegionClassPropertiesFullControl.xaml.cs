/*
 * A properties panel for an analysis class. Its colour button opens a colour chooser beside it,
 * bound to the Color of the selected region class in that class's ImageAnalysisSetting. It also
 * raises PropertyChanged through its own event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;


namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class RegionClassPropertiesFullControl : ExtendedUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one popup is shared by every instance; it is created on the first click, and
        /// each click moves and rebinds it.
        /// </summary>
        private static ColorChooserPopup colorChooserPopup;

        /// <summary>
        /// Declared with new, so it hides the inherited member of the same name when accessed
        /// through this type.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public RegionClassPropertiesFullControl()
        {
            InitializeComponent();
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            Button colorButton = sender as Button;
            if (colorButton == null)
                return;

            // The click does nothing unless the button's DataContext is an AnalysisClassFull.
            AnalysisClassFull classFull = colorButton.DataContext as AnalysisClassFull;

            if (classFull == null)
                return;

            if (colorChooserPopup == null)
            {
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                colorChooserPopup.Uid = "MultiTrack_ColorChooser_PopupUid";
            }
            colorChooserPopup.PlacementTarget = colorButton;

            // The source is whichever region class is selected at click time, and SetBinding
            // replaces the previous binding, so the popup always targets the current selection.
            Binding colorbinding = new Binding();
            colorbinding.Source = classFull.ImageAnalysisSetting.SelectedRegionClass;
            colorbinding.Path = new PropertyPath("Color");

            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, colorbinding);
            colorChooserPopup.IsOpen = true;

        }
    }
}
