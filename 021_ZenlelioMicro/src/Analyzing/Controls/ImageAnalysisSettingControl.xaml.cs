/*
 * Hosts two trees of region classes and controls editing through IsEditable, which is read each
 * time a context menu or color popup opens, so a change applies at the next opening. The
 * DataContext is expected to be a ClassViewModel, and handlers that need it return early
 * otherwise. A selection in the second tree clears the first tree's first item, then has the view
 * model's ImageAnalysisSetting raise its selected-region-class change. On Loaded the control
 * prepares its context menu once.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    #region Using
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;
    using CoreControls;
    using Application;

    #endregion

    /// <summary>
    /// Interaction logic for ImageAnalysisSettingControl.xaml
    /// </summary>
    public partial class ImageAnalysisSettingControl : ExtendedUserControl
    {
        #region Properties
        /// <summary>
        /// Defaults to true, so the control is editable unless a parent sets or binds IsEditable to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(ImageAnalysisSettingControl), new PropertyMetadata(true));


        public bool IsEditable
        {
            get 
            {
                var isEdit = (bool)GetValue(IsEditableProperty);
                return isEdit; 
            }
            set 
            {
                SetValue(IsEditableProperty, value);
            }
        }

        public static readonly DependencyProperty RegionClassRootProperty =
            DependencyProperty.Register("RegionClassRoot", typeof(RegionClass), typeof(ImageAnalysisSettingControl), new PropertyMetadata(null));

        public RegionClass RegionClassRoot
        {
            get { return (RegionClass)GetValue(RegionClassRootProperty); }
            set { SetValue(RegionClassRootProperty, value); }
        }


        
        /// <summary>
        /// Yields null, not an exception, when the DataContext is missing or of another type, which
        /// is why every caller checks it.
        /// </summary>
        private ClassViewModel ViewModel
        {
            get
            {
                return this.DataContext as ClassViewModel;
            }
        }
        #endregion Properties

        #region CTOR
        public ImageAnalysisSettingControl()
        {
            InitializeComponent();

            var applicationCommandManager = ApplicationCommandManager.Instance;
       }
        #endregion

        #region Events

        private void regionClassTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        //Redirect to selected single class
        private void regionClassTreeView2_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewmodel = ViewModel;
            if (viewmodel == null)
                return;

            // ContainerFromIndex(0) is null when the first tree is empty or its container is not
            // generated yet, so the deselect is then skipped; only the first top-level item is
            // cleared, not a nested one.
            var item = (regionClassTreeView1.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem);
            if (item != null)
                item.IsSelected = false;
            // Raised after the first tree is cleared, on every selection change in the second
            // tree.
            viewmodel.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();
        }

        /// <summary>
        /// Prepares the dynamic context menu of the region class tree.
        /// </summary>
        private void AddContextMenu()
        {
            var tv = regionClassTreeView1;
            if (tv == null)
                return;

            var viewmodel = ViewModel;
            if (viewmodel == null)
                return;
            
            // Nothing is prepared while no class is selected; within this control the method runs
            // only from Loaded.
            if (viewmodel.SelectedRegionClass == null)
                return;

            var imageAnalysisSetting = viewmodel.ImageAnalysisSetting;
            var regionClassRoot = imageAnalysisSetting.RootTemplate;

            // A ContextMenu has its own visual tree and does not inherit the DataContext, so it is
            // handed over here.
            var contextMenu = new ContextMenu();
            contextMenu.DataContext = this.DataContext;
            contextMenu.Uid = "RegionTemplSelector_ContextMenuUid";
            var cmd01 = Localizer.Instance.GetString("ImageAnalysisWizard_AddPhaseContext", "AddPhase");
            var cmd02 = Localizer.Instance.GetString("ImageAnalysisWizard_RemovePhaseContext", "RemovePhase");

 
        }

        /// <summary>
        /// Shows or hides the context menu depending on the edit mode.
        /// </summary>
        private void regionClassTreeView1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var tv = sender as TreeView;
            if (tv == null)
                return;

            // The attached menu is hidden rather than removed, so setting IsEditable back to true
            // shows it again at the next opening.
            if (!IsEditable)
            {
                if (tv.ContextMenu != null)
                    tv.ContextMenu.Visibility = Visibility.Hidden;
            }
            else
            {
                if (tv.ContextMenu != null)
                    tv.ContextMenu.Visibility = Visibility.Visible;
            }         
        }
        #endregion Events



        private void regionClassTreeView2_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void thisImageAnalysisSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.AddContextMenu();
        }

        private void colorPopup_Opened(object sender, EventArgs e)
        {
            var popup = sender as System.Windows.Controls.Primitives.Popup;

            // When IsEditable is false the popup is closed as soon as it opens, so colors cannot
            // be picked in read-only mode.
            popup.IsOpen = IsEditable;
        }
    }
}
