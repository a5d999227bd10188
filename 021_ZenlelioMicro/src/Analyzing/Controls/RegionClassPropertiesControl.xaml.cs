/*
 * Shows a region class's properties and opens a shared color chooser from a button, bound to the
 * selected region class of the button's item. Two template selectors pick item templates, one by
 * region class type and one by parameter type. PropertyChanged is raised by hand through
 * OnPropertyChanged.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Zenlelio.Micro.Analyzing.Parameters;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;
    using Zenlelio.Micro.Analyzing.Controls;
    using CoreControls;
    using Zenlelio.Micro.Controls;

    /// <summary>
    /// Interaction logic for RegionClassPropertiesControl.xaml
    /// </summary>
    public partial class RegionClassPropertiesControl : ExtendedUserControl, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Static, so every instance of this control shares one popup, created on the first click
        /// and re-targeted on each later one.
        /// </summary>
        private static ColorChooserPopup colorChooserPopup;

        #endregion

        #region Events
        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion Events

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region CTOR

        public RegionClassPropertiesControl()
        {
            this.InitializeComponent();
        }

        #endregion CTOR

        #region Interaction Events


        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var propItem = btn.DataContext as AnalysisClassDefault;
            // Clicks from buttons whose item is not an AnalysisClassDefault with a setting are
            // ignored.
            if ((propItem == null) || (propItem.ImageAnalysisSetting == null))
            {
                return;
            }

            if (colorChooserPopup == null)
            {
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                colorChooserPopup.Uid = "MultiTrack_ColorChooser_PopupUid";
            }

            colorChooserPopup.PlacementTarget = btn;
            
            var mult = new System.Windows.Data.Binding();
            // The source is the class selected at click time, so a later selection change does not
            // move the popup to another class until the next click.
            mult.Source = propItem.ImageAnalysisSetting.SelectedRegionClass;
            mult.Path = new PropertyPath("Color");
            // Replaces the previous click's binding, so the shared popup edits only the latest
            // class.
            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, mult);
      
            colorChooserPopup.IsOpen = true;
        }
        #endregion Interaction Events

    }

    public class RegionClassTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var regionClass = item as RegionClass;
            if (regionClass != null)
            {
                Window window = Application.Current.MainWindow;
                FrameworkElement lb = container as FrameworkElement;
                // Collections get regionClassCollectionTemplate and all other types the single
                // template; FindResource searches up from the container and throws if the key is
                // absent.
                if (regionClass.RegionClassType == RegionClassType.Collection)
                {
                    DataTemplate collection = (DataTemplate)lb.FindResource("regionClassCollectionTemplate");
                    return collection;
                }

                DataTemplate single = (DataTemplate)lb.FindResource("regionClassSingleTemplate");
                return single;
            }

            // Items that are not RegionClass get null, leaving WPF's default template choice.
            return null;
        }
    }

    public class AttributeDescriptionTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            
            // Double and text parameters share the main window's importantTaskTemplate; other
            // parameter types get null.
            var dbl = item as AnalysisParameterDouble;
            if (dbl != null)
            {
                Window window = Application.Current.MainWindow;
                return window.FindResource("importantTaskTemplate") as DataTemplate;
            }

            var text = item as AnalysisParameterText;
            if (text != null)
            {
                Window window = Application.Current.MainWindow;
                return window.FindResource("importantTaskTemplate") as DataTemplate;
            }


            return null;
        }
    }
}
