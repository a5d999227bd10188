/*
 * Code-behind for the 2.5D series options control, which only loads its markup.
 */
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    public partial class Image2_5dSeriesOptionsControl : ExtendedUserControl
    {
        public Image2_5dSeriesOptionsControl()
        {
            InitializeComponent();
        }
    }
}
