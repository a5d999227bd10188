/*
 * Builds a UserControl from its XAML markup and adds one boolean IsOn dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralLaser.xaml
    /// </summary>
    public partial class GeneralLaser : UserControl
    {
        /// <summary>
        /// Defaults to false and registers no change callback, so nothing in this class reacts when
        /// IsOn is set.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register("IsOn", typeof (bool), typeof (GeneralLaser), new UIPropertyMetadata(false));

        #region constructor

        public GeneralLaser()
        {
            InitializeComponent();
        }

        public bool IsOn
        {
            get { return (bool) GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        #endregion
    }
}
