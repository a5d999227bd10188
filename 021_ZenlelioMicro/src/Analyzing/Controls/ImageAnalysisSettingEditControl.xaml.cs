/*
 * Puts the setting trees and the class-properties panel side by side and makes itself the
 * DataContext, so bindings reach the ClassViewModel through its property.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    #region Using
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Analyzing.ViewModels;
    #endregion


    /// <summary>
    /// Interaction logic for ImageAnalysisSettingEditControl.xaml
    /// </summary>
    public partial class ImageAnalysisSettingEditControl : ExtendedUserControl
    {
        #region Variables
        private ClassViewModel classViewModel;

        #endregion  Variables

        #region Properties
        public ClassViewModel ClassViewModel
        {
            get
            {
                // Created on first read and then reused, so all bindings through this property
                // share one instance; there is no setter to replace it.
                if (classViewModel == null)
                {
                    classViewModel = new ClassViewModel();
                    var feedback = FeatureManager.Instance.MeasureFeedback;
                }
                return classViewModel;
            }
        }
        #endregion Properties
        #region CTOR
        public ImageAnalysisSettingEditControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        #endregion
    }
}
