/*
 * A flat-list variant of class selection. When the list's selection changes, it asks the
 * ImageAnalysisSetting in its DataContext to raise its selected-region-class event, and it guards
 * against nested calls. It is registered under the same text as its public ClassSourceSimple
 * constant.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// This control show the RegionClass-Database ordered by a flat-list. There are no groups.
    /// </summary>
    [AnalysisClassSelectControl("ClassSourceSimple", typeof(ImageAnalysisSettingControlSimple), false)]
    public partial class ImageAnalysisSettingControlSimple : ExtendedUserControl
    {
        public const string ClassSourceSimple = "ClassSourceSimple";
        /// <summary>
        /// True only during the raise, so a listener that changes the list selection in response
        /// does not start a second notification.
        /// </summary>
        private bool preventReentry = false;

        public ImageAnalysisSettingControlSimple()
        {
            InitializeComponent();
        }
        private void selectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            if (preventReentry)
                return;

            // Selection changes are ignored when DataContext is not an ImageAnalysisSetting.
            ImageAnalysisSetting imageSetting = DataContext as ImageAnalysisSetting;

            if (imageSetting == null)
                return;

            preventReentry = true;
            imageSetting.RaiseSelectedRegionClassChanged();
            preventReentry = false;
        }

    }
}
