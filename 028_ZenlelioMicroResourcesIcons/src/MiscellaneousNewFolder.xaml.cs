/*
 * Builds a ContentControl whose visual tree comes from its XAML markup, loaded in the constructor,
 * with no properties or behavior added.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousNewFolder.xaml
    /// </summary>
    public partial class MiscellaneousNewFolder : ContentControl
    {
        #region constructor

        public MiscellaneousNewFolder()
        {
            InitializeComponent();
        }

        #endregion
    }
}
