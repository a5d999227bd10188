/*
 * Hosts the XAML light path view and marks it as supporting advanced mode; the constructor does
 * nothing beyond loading the markup, so the content comes from the markup and its bindings.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    /// <summary>
    /// LELightPathControl.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class LELightPathControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LELightPathControl"/> class.
        /// </summary>
        public LELightPathControl()
        {
            this.InitializeComponent();
        }
    }
}
