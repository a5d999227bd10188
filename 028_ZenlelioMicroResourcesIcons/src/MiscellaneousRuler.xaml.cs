/*
 * Creates a ContentControl from its companion XAML markup in the constructor and adds no state or
 * event handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousRuler.xaml
    /// </summary>
    public partial class MiscellaneousRuler : ContentControl
    {
        #region constructor

        public MiscellaneousRuler()
        {
            InitializeComponent();
        }

        #endregion
    }
}
