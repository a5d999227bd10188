/*
 * Code-behind for a user control whose markup holds one named list view; the constructor only
 * loads that markup.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.MtbRt.Controls
{
    public partial class LasersControl : ExtendedUserControl
    {
        #region Construction

        public LasersControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
