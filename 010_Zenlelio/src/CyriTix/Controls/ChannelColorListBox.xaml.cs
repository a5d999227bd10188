/*
 * Creates a list box for channel colors whose look and item layout come entirely from its markup,
 * which InitializeComponent loads when the list box is built.
 */
namespace CyriTix.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// List box for channel colors.
    /// </summary>
    public partial class ChannelColorListBox : ListBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelColorListBox"/> class.
        /// </summary>
        public ChannelColorListBox()
        {
            this.InitializeComponent();
        }
    }
}
