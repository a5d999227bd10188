/*
 * Reports the item the user picks in a single region tree to listeners through
 * SelectedItemChanged. Unlike the collection control, it stores the picked region as is, without a
 * wrapper, and touches no measurement display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// RegionInstanceControl.xaml 的交互逻辑
    /// </summary>
    public partial class RegionInstanceControl : ExtendedUserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty RegionInstanceRootProperty = DependencyProperty.Register(
            "RegionInstanceRoot",
            typeof(Region2dInstance),
            typeof(RegionInstanceControl),
            new PropertyMetadata(null, new PropertyChangedCallback(RegionInstanceRootChanged)));

        #endregion

        private Region2dInstance selectedRegionInstance;
        /// <summary>
        /// Backing delegate for SelectedItemChanged; it is null until a handler is added, which is
        /// why raising it is guarded.
        /// </summary>
        private EventHandler<RegionInstanceControlEventArgs> SelectedItemChangedHandler;

        #region Event

        /// <summary>
        /// 事件
        /// </summary>
        public event EventHandler<RegionInstanceControlEventArgs> SelectedItemChanged
        {
            add
            { this.SelectedItemChangedHandler += value; }
            remove
            { this.SelectedItemChangedHandler -= value; }
        }

        #endregion

        #region Constructor

        public RegionInstanceControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Property

        /// <summary>
        /// Dependency property with a default of null, so it can take its value from a XAML
        /// binding.
        /// </summary>
        public Region2dInstance RegionInstanceRoot
        {
            get { return (Region2dInstance)GetValue(RegionInstanceRootProperty); }
            set { SetValue(RegionInstanceRootProperty, value); }
        }

        #endregion

        #region Method

        private static void RegionInstanceRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RegionInstanceTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as cast yields null when the new item is not a Region2dInstance or the selection
            // is cleared, and that null is stored and sent on.
            SelectedRegionInstance = e.NewValue as Region2dInstance;
            if (SelectedItemChangedHandler != null)
                this.SelectedItemChangedHandler(this, new RegionInstanceControlEventArgs(SelectedRegionInstance));
        }

        #endregion

        public Region2dInstance SelectedRegionInstance
        {
            get { return selectedRegionInstance; }
            // The setter is internal, so outside this assembly the value changes only through tree
            // selection.
            internal set { selectedRegionInstance = value; }
        }
    }
}
