/*
 * A user control whose content is defined in markup; the constructor only runs
 * InitializeComponent.
 */
namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for ProcessingFuncInterpolate.xaml
    /// </summary>
    public partial class AimProcessingFuncInterpolate : System.Windows.Controls.UserControl
    {
        public AimProcessingFuncInterpolate()
        {
            this.InitializeComponent();
        }
    }
}
