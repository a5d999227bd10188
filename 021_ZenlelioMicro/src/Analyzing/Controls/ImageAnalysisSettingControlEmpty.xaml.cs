/*
 * A class-selection control registered under "ClassSelectSourceEmpty" that shows no regions. It
 * only loads its empty layout, and its attribute passes false where the Default control passes
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// This control does not show the db-regions.
    /// </summary>
    [AnalysisClassSelectControl("ClassSelectSourceEmpty", typeof(ImageAnalysisSettingControlEmpty), false)]
    public partial class ImageAnalysisSettingControlEmpty : ExtendedUserControl
    {
        #region Constructor

        public ImageAnalysisSettingControlEmpty()
        {
            InitializeComponent();
        }

        #endregion
    }
}
