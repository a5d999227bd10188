/*
 * Code-behind for the spectra view; it only loads the XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Provides UI for <see cref="ExemlSpectra">EXEML spectral data</see>.
    /// </summary>
    public partial class ExemlSpectraControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlSpectraControl"/>.
        /// </summary>
        public ExemlSpectraControl()
        {
            InitializeComponent();
        }
    }
}
