/*
 * Code-behind for an AOTF panel that exposes a BlankingVisibility dependency property, Visible by
 * default, and keeps a typed reference to its data context.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for AOTFControl.xaml
    /// </summary>
    public partial class AOTFControl : ExtendedUserControl
    {
        private Mtb.ViewModels.AOTFViewModel aotfViewModel;

        public AOTFControl()
        {
            // The handler is hooked before InitializeComponent, so it also sees any data context
            // set while the markup loads.
            DataContextChanged += AOTFControl_DataContextChanged;
            InitializeComponent();
        }

        public Visibility BlankingVisibility
        {
            get { return (Visibility)GetValue(BlankingVisibilityProperty); }
            set { SetValue(BlankingVisibilityProperty, value); }
        }
        public static readonly DependencyProperty BlankingVisibilityProperty =
            DependencyProperty.Register("BlankingVisibility", typeof(Visibility), typeof(AOTFControl), new FrameworkPropertyMetadata(Visibility.Visible));

        private void AOTFControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Holds the view model only when the data context is an AOTFViewModel; any other
            // value, or null, clears the field.
            aotfViewModel = DataContext as Mtb.ViewModels.AOTFViewModel;
        }
    }
}
