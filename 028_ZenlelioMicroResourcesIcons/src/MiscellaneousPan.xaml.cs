/*
 * Constructs a ContentControl from its XAML markup through InitializeComponent and defines nothing
 * beyond that constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousPan.xaml
    /// </summary>
    public partial class MiscellaneousPan : ContentControl
    {
        #region constructor

        public MiscellaneousPan()
        {
            InitializeComponent();
        }

        #endregion
    }
}
