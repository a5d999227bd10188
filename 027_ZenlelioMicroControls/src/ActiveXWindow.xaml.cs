/*
 * Content control that keeps a ControlData string in a plain field. Setting it only stores the
 * value and raises no change notification or redraw.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ActiveXWindow.xaml
    /// </summary>
    public partial class ActiveXWindow : ContentControl
    {
        private string controlData;

        public ActiveXWindow()
        {
            InitializeComponent();
        }

        public string ControlData
        {
            get
            {
                return controlData;
            }
            set
            {
                controlData = value;
            }
        }
    }
}
