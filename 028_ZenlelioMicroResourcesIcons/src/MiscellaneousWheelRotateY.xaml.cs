/*
 * Constructs a ContentControl and loads its content from the companion XAML markup, with no
 * properties or logic beyond the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousWheelRotateY.xaml
    /// </summary>
    public partial class MiscellaneousWheelRotateY : ContentControl
    {
        #region constructor

        public MiscellaneousWheelRotateY()
        {
            InitializeComponent();
        }

        #endregion
    }
}
