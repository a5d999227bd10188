/*
 * A content control whose look is defined in its XAML; the code only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class MiscellaneousPositioningFrame : ContentControl
    {
        #region	Contructors

        public MiscellaneousPositioningFrame()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }

        #endregion
    }
}
