/*
 * WPF Viewbox, which scales its single XAML-defined child to fit the space it is given.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class MicroscopeTransmittedLightFieldstop : Viewbox
    {
        public MicroscopeTransmittedLightFieldstop()
        {
            // Creates that child from the markup.
            InitializeComponent();
        }
    }
}
