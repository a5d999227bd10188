/*
 * Code-behind for the import scaling settings, which does nothing beyond loading its XAML.
 */
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
    public partial class ImportScalingControl : ExtendedUserControl
    {
        #region Constructors

        public ImportScalingControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
