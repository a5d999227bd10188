/*
 * Code-behind for the I/O card panel; the constructor only loads its XAML markup, where layout and
 * bindings are defined.
 */
namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// This class tries to represent a iocard-device control
    /// </summary>
    public partial class IOCardControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IOCardControl"/> class.
        /// </summary>
        public IOCardControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
