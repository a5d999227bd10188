using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisActionButton.xaml
    /// </summary>
    public partial class ZisActionButton
    {
        /// <summary>
        /// The look is defined entirely in the markup; the class adds no behaviour of its own.
        /// </summary>
        public ZisActionButton()
        {
            InitializeComponent();
        }
    }
}
