/*
 * A user control whose appearance comes entirely from its XAML markup; the code-behind adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ActionSingle.xaml
    /// </summary>
    public partial class ActionSingle : UserControl
    {
        #region Contructors

        public ActionSingle()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
