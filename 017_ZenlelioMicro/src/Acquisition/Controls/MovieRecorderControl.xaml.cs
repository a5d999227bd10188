/*
 * Hosts the XAML movie recording view and, unlike the other panels, marks it as not supporting
 * advanced mode; the constructor does nothing beyond loading the markup.
 */
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Reflection;
namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for MovieRecorderControl.xaml.
    /// </summary>
    [SupportsAdvancedMode(false)]
    public partial class MovieRecorderControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MovieRecorderControl"/> class.
        /// </summary>
        public MovieRecorderControl()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
