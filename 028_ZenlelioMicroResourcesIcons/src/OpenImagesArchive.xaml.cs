/*
 * Builds a ContentControl from its XAML markup through InitializeComponent and adds no members of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OpenImagesArchive.xaml
    /// </summary>
    public partial class OpenImagesArchive : ContentControl
    {
        #region constructor

        public OpenImagesArchive()
        {
            InitializeComponent();
        }

        #endregion
    }
}
