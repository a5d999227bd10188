/*
 * Constructs a ContentControl whose content is defined in its XAML markup and loaded by
 * InitializeComponent, with nothing added in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousBack.xaml
    /// </summary>
    public partial class MiscellaneousBack : ContentControl
    {
        #region constructor

        public MiscellaneousBack()
        {
            InitializeComponent();
        }

        #endregion
    }
}
