using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Implements the elements and handlers for the DCV control
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class DeconvolutionControl
    {

        #region Construction

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DeconvolutionControl()
        {
            // init xaml
            InitializeComponent();
        }

        #endregion

    }
}
