/*
 * A headered content control that adds a single bool dependency property, IsChecked, which
 * defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ViewOptionsItemControl.xaml
    /// </summary>
    public partial class ViewOptionsItemControl : HeaderedContentControl
    {
        #region Member
        /// <summary>
        /// The default is true. No change callback is registered, so nothing in this class reacts
        /// when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ViewOptionsItemControl), new UIPropertyMetadata(true));

        public ViewOptionsItemControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        #endregion
    }
}
