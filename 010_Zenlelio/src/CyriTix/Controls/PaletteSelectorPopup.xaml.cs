/*
 * Holds a popup for choosing a palette, with content that comes entirely from its markup;
 * QuickColorSetupPopup opens it with a ChannelSetting as its data context.
 */
namespace CyriTix.Controls
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Popup for selecting a palette.
    /// </summary>
    public partial class PaletteSelectorPopup : Popup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteSelectorPopup"/>
        /// class.
        /// </summary>
        public PaletteSelectorPopup()
        {
            InitializeComponent();
        }
    }
}
