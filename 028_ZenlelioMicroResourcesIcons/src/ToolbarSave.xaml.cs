/*
 * Constructs a ContentControl from its XAML markup through InitializeComponent, with no code of
 * its own beyond that.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolbarSave.xaml
    /// </summary>
    public partial class ToolbarSave : ContentControl
    {
        #region constructor

        public ToolbarSave()
        {
            InitializeComponent();
        }

        #endregion
    }
}
