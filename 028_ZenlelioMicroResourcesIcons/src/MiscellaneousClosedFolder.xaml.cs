/*
 * Creates a ContentControl and fills it from its companion XAML markup through
 * InitializeComponent; the class adds no members of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousClosedFolder.xaml
    /// </summary>
    public partial class MiscellaneousClosedFolder : ContentControl
    {
        #region constructor

        public MiscellaneousClosedFolder()
        {
            InitializeComponent();
        }

        #endregion
    }
}
