/*
 * Code-behind for the spectra chart. It starts with an empty EXEML data set as its DataContext
 * before the XAML is loaded.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// A control that graphically displays a <see cref="ExemlDataSet">EXEML data-set</see> .
    /// </summary>
    public partial class ExemlSpectraChartControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlSpectraChartControl"/>.
        /// </summary>
        public ExemlSpectraChartControl()
        {
            // Assigned before InitializeComponent, so bindings created while the XAML loads find
            // an empty data set rather than none.
            DataContext = new Purl.Net.Exeml.ExemlDataSet();
            InitializeComponent();
        }
    }
}
