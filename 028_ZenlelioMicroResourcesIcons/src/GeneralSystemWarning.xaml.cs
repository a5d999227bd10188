using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralSystemWarning.xaml
    /// </summary>
    public partial class GeneralSystemWarning : ContentControl
    {
        #region constructor

        /// <summary>
        /// InitializeComponent must run first; it builds this warning icon from its XAML markup.
        /// </summary>
        public GeneralSystemWarning()
        {
            InitializeComponent();
        }

        #endregion
    }
}
