/*
 * Code-behind for the tile (mosaic) import settings. It only loads its XAML, and the attribute
 * silences the class coupling analysis rule.
 */
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The method is generated!")]
    public partial class ImportMosaicControl : ExtendedUserControl
    {
        #region Constructors

        public ImportMosaicControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
