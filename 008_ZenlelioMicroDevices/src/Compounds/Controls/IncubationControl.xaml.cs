/*
 * Code-behind for the incubation panel; the constructor only loads its XAML markup, where layout
 * and bindings are defined.
 */
namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// This class tries to represent a incubation-device control
    /// </summary>
    public partial class IncubationControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IncubationControl"/> class.
        /// </summary>
        public IncubationControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
