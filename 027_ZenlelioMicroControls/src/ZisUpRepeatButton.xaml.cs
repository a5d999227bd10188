/*
 * A RepeatButton whose constructor only calls InitializeComponent to load its markup content.
 */
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ZisUpRepeatButton.xaml 的交互逻辑
    /// </summary>
    public partial class ZisUpRepeatButton : RepeatButton
    {
        public  ZisUpRepeatButton()
        {
            InitializeComponent();
        }
    }
}
