/*
 * Builds a ContentControl from its companion XAML markup through InitializeComponent and adds no
 * properties or behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralSystemError.xaml
    /// </summary>
    public partial class GeneralSystemError : ContentControl
    {
        #region constructor

        public GeneralSystemError()
        {
            InitializeComponent();
        }

        #endregion
    }
}
