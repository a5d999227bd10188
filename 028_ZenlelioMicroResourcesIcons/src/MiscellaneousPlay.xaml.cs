/*
 * Builds a ContentControl whose content is declared in its XAML markup and loaded by
 * InitializeComponent, with no further code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousPlay.xaml
    /// </summary>
    public partial class MiscellaneousPlay : ContentControl
    {
        #region constructor

        public MiscellaneousPlay()
        {
            InitializeComponent();
        }

        #endregion
    }
}
