/*
 * Code-behind for a RepeatButton whose look is defined in its XAML, which the constructor loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisRepeatButton.xaml
    /// </summary>
    public partial class ZisRepeatButton : RepeatButton
    {
        public ZisRepeatButton()
        {
            this.InitializeComponent();

        }
    }
}
