/*
 * A content control whose look is defined in its XAML; the code only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ApplicationBarMinimize.xaml
    /// </summary>
    public partial class ApplicationBarMinimize : ContentControl
    {
        public ApplicationBarMinimize()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
