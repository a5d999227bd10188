/*
 * Code-behind whose constructor only loads the markup.
 */
namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    public partial class VivaTomeControl
    {
        public VivaTomeControl()
        {
            InitializeComponent();
        }
    }
}
