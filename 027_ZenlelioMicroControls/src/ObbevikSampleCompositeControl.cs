using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// The most simple example control how to use UserControl composite.<br />
    /// This demo displays a message.<br />
    /// All desired methods are already created now, the control can be modified now.
    /// </summary>
      
    [ZisSupportsAdvancedMode(true)]
    public partial class ObbevikSampleCompositeControl : UserControl
    {
        /// <summary>
        /// Static view model can be accessed everywhere, this is the central point to
        /// call methods and access the properties of the tool command plugin.<br />
        /// The data context name, used in the xaml part, must be the same as the static data model!<br />
        /// See XAML for more details.
        /// </summary>
        static SampleControlViewModel viewModel = new SampleControlViewModel();

        /// <summary>
        /// Registers the shared view model under the name the XAML data context uses. This runs
        /// once, before the first instance is created.
        /// </summary>
        static ObbevikSampleCompositeControl()
        {
            ObbevikApplication.Current.ObjectNamespace.RegisterDataContext("SampleControlViewModel", viewModel);
        }
        
        /// <summary>
        /// UserControl default constructor. DO NOT SET DataContext here !!!
        /// </summary>
        public ObbevikSampleCompositeControl()
        {
            // DataContext is supplied through the registered name, so it must not be set here.
            InitializeComponent();
        }
    }
}
