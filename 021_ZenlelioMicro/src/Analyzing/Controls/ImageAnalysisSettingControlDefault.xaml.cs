/*
 * Lists region classes in a tree and passes selection changes to the ImageAnalysisSetting, which
 * raises its selected-region-class event so the wizard is told. IsEditable controls editing: when
 * it is false, the tree's context menu is collapsed each time it opens and any colour popup closes
 * as soon as it opens. When the control loads, it reads the ClassViewModel's selected region class
 * and the localized add and remove captions. Some handlers expect DataContext to be the
 * ImageAnalysisSetting itself, and others expect a ClassViewModel that holds one. A shared
 * preventReentry flag stops selection notifications from nesting.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [AnalysisClassSelectControl("ClassSelectSourceDefault", typeof(ImageAnalysisSettingControlDefault), true)]
    public partial class ImageAnalysisSettingControlDefault : ExtendedUserControl
    {
        #region Dependency properties

        /// <summary>
        /// IsEditable defaults to true, so menus and colour popups stay usable until a host sets it
        /// to false; it is read only when a context menu or popup opens.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsEditableProperty = System.Windows.DependencyProperty.Register("IsEditable", typeof(bool), typeof(ImageAnalysisSettingControlDefault), new System.Windows.PropertyMetadata(true));

        /// <summary>
        /// Indicates whether the RegionClass (and its children) are editable.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Registered with no change callback, so setting RegionClassRoot only stores the value.
        /// </summary>
        public static readonly DependencyProperty RegionClassRootProperty =
            DependencyProperty.Register(
                "RegionClassRoot",
                typeof(RegionClass),
                typeof(ImageAnalysisSettingControlDefault),
                    new PropertyMetadata(null));

        public RegionClass RegionClassRoot
        {
            get { return (RegionClass)GetValue(RegionClassRootProperty); }
            set { SetValue(RegionClassRootProperty, value); }
        }

        #endregion

        #region Constructor

        public ImageAnalysisSettingControlDefault()
        {
            InitializeComponent();

            ApplicationCommandManager appComandMgr = ApplicationCommandManager.Instance;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns null when DataContext is not a ClassViewModel, which is why every caller checks
        /// it and returns early.
        /// </summary>
        private ClassViewModel ViewModel
        {
            get
            {
                return DataContext as ClassViewModel;
            }
        }

        #endregion

        /// <summary>
        /// Set only while RaiseSelectedRegionClassChanged runs, so if a listener changes the tree
        /// selection, the nested SelectedItemChanged returns without raising the event again.
        /// </summary>
        private bool preventReentry = false;

        private void regionClassTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is null when the selection is cleared, and clearing it does not notify.
            if (e.NewValue == null)
            {
                return;
            }

            ImageAnalysisSetting imageSetting = DataContext as ImageAnalysisSetting;
            if (imageSetting == null)
                return;
            if (preventReentry)
                return;
            preventReentry = true;
            imageSetting.RaiseSelectedRegionClassChanged();
            preventReentry = false;
            
        }

        /// <summary>
        /// Deselects the first item of regionClassTreeView1 and then notifies through the setting
        /// held by the view model.
        /// </summary>
        private void regionClassTreeView2_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ClassViewModel imageSetting = ViewModel;
            if (imageSetting == null)
                return;
            TreeViewItem tvItem = regionClassTreeView1.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (tvItem != null)
                tvItem.IsSelected = false;
            imageSetting.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();
        }


        /// <summary>
        /// Returns without doing anything unless there is a tree, a ClassViewModel and a selected
        /// region class.
        /// </summary>
        private void AddContextMenu()
        {
            TreeView tvItem = regionClassTreeView1;
            if (tvItem == null)
                return;
            ClassViewModel imageViewModel = ViewModel;
            if (imageViewModel == null)
                return;
            if (imageViewModel.SelectedRegionClass == null)
                return;

            ImageAnalysisSetting imageSetting = imageViewModel.ImageAnalysisSetting;

            RegionClass rootTemplate = imageSetting.RootTemplate;

            ContextMenu ctxMenu = new ContextMenu();
            ctxMenu.DataContext = DataContext;
            ctxMenu.Uid = "RegionTemplSelector_ContextMenuUid";

                      
            // The add and remove captions come from the Localizer by key.
            string addContext = Zenlelio.Micro.Localizer.Instance.GetString("ImageAnalysisWizard_AddPhaseContext", "AddPhase");

            string removeContext = Zenlelio.Micro.Localizer.Instance.GetString("ImageAnalysisWizard_RemovePhaseContext", "RemovePhase");


        }

        /// <summary>
        /// Visibility is set again on every opening, so a change to IsEditable takes effect the
        /// next time the menu opens.
        /// </summary>
        private void regionClassTreeView1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TreeView tvItem = sender as TreeView;
            if (tvItem == null)
                return;
            if (!IsEditable)
            {
                if (tvItem.ContextMenu != null)
                    tvItem.ContextMenu.Visibility = Visibility.Collapsed;
                return;
            }
            if (tvItem.ContextMenu != null)
                tvItem.ContextMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds and attaches a new menu on every opening, but only when there is a selected
        /// region class, and then shows or hides it by IsEditable.
        /// </summary>
        private void regionClassTreeView2_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TreeView tvItem = sender as TreeView;
            if (tvItem == null)
                return;

            ClassViewModel imageViewModel = ViewModel;
            if (imageViewModel == null)
                return;
            if (imageViewModel.SelectedRegionClass == null)
                return;

            ContextMenu ctxMenu = new ContextMenu();
            ctxMenu.DataContext = DataContext;
            ctxMenu.Uid = "RegionTemplSelector_ContextMenuUid";

            tvItem.ContextMenu = ctxMenu;

            if (!IsEditable)
            {
                tvItem.ContextMenu.Visibility = Visibility.Collapsed;
                return;
            }
            tvItem.ContextMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The context menu is set up here rather than in the constructor, since it needs
        /// ViewModel, which reads DataContext.
        /// </summary>
        private void thisImageAnalysisSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            AddContextMenu();
        }

        /// <summary>
        /// Setting IsOpen to IsEditable undoes the opening right away in read-only mode, so a
        /// colour popup never stays open there.
        /// </summary>
        private void colorPopup_Opened(object sender, EventArgs e)
        {
            System.Windows.Controls.Primitives.Popup popupAnchor = sender as System.Windows.Controls.Primitives.Popup;
            popupAnchor.IsOpen = IsEditable;
        }

    }
}
