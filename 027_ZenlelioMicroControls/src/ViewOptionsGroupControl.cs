using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ItemsControl with support for AdvancedMode and Grouping.
    /// </summary>
    public partial class ViewOptionsGroupControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ViewOptionsGroupControl), new UIPropertyMetadata(""));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public ViewOptionsGroupControl()
        {      
            // The flag is set after InitializeComponent, so it overrides any value the XAML gives.
            InitializeComponent();

            // AdvancedOnly controls are never shown in the ViewOpions window!
            this.SetValue(AdvancedContainer.ShowAdvancedModeProperty, false);   
        }
    }
}
