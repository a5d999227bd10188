using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Text Header with a line to the left, center or right. Possibly with margins of variable size. 
    /// </summary>
    public partial class SeparatorLine : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// The meaning of each integer mode is defined in the XAML. The default is 1.
        /// </summary>
        public static readonly DependencyProperty LineModeProperty =
            DependencyProperty.Register("LineMode", typeof(int), typeof(SeparatorLine), new UIPropertyMetadata(1));

        public int LineMode
        {
            get { return (int)GetValue(LineModeProperty); }
            set { SetValue(LineModeProperty, value); }
        }
        public SeparatorLine()
        {
            // Line placement and margins are handled by the XAML template, which reads LineMode.
            InitializeComponent();
        }
    }
}
