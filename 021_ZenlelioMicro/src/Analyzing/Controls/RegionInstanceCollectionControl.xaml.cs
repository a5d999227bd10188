/*
 * Keeps the measurement display in step with what the user picks in a data table and a tree of
 * regions. Both handlers write SelectedRegionInstance, whose setter wraps the chosen region, and
 * both draw through the shared MeasureFeedback taken from FeatureManager at construction. The
 * table handler edits MeasureFeedback.RegionInstancesShow item by item and then redraws that whole
 * list. The tree handler draws one selection, or the full RegionInstanceCollection when left Ctrl
 * is held, and it is the only path that raises SelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// RegionInstanceCollectionControl.xaml 的交互逻辑
    /// </summary>
    public partial class RegionInstanceCollectionControl : ExtendedUserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty RegionInstanceRootProperty = DependencyProperty.Register(
            "RegionInstanceRoot", 
            typeof(Region2dInstance), 
            typeof(RegionInstanceCollectionControl),
            new PropertyMetadata(null, new PropertyChangedCallback(RegionInstanceRootChanged)));

        public static readonly DependencyProperty RegionInstanceCollectionProperty = DependencyProperty.Register(
            "RegionInstanceCollection",
            typeof(Region2dInstanceCollection),
            typeof(RegionInstanceCollectionControl),
            new PropertyMetadata(null, new PropertyChangedCallback(RegionInstanceCollectionChanged)));
        #endregion

        /// <summary>
        /// Shared feedback object that every handler below draws through; the as cast leaves it
        /// null if FeatureManager holds another type.
        /// </summary>
        private MeasureFeedback measureFeedback;

        private Region2dInstance selectedRegionInstance;
        /// <summary>
        /// Backing delegate for SelectedItemChanged; it stays null until the first handler is
        /// added.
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

        public RegionInstanceCollectionControl()
        {
            measureFeedback = FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            // Set before InitializeComponent so bindings created while the XAML loads resolve
            // against this control's own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        #endregion

        #region Property

        public MeasureFeedback MeasureFeedback
        {
            get { return measureFeedback; }
        }

        public Region2dInstance SelectedRegionInstance
        {
            get { return selectedRegionInstance; }
            // The getter never returns the assigned region itself but a new wrapper built with (0,
            // 0, null) whose Parts holds it; a null value is still passed to Parts.Add.
            internal set
            {
                Region2dInstance region2dInstance = new Region2dInstance(0, 0, null);
                region2dInstance.Parts.Add(value);
                selectedRegionInstance = region2dInstance;
            }
        }

        public Region2dInstance RegionInstanceRoot
        {
            get { return (Region2dInstance)GetValue(RegionInstanceRootProperty); }
            set { SetValue(RegionInstanceRootProperty, value); }
        }

        public Region2dInstanceCollection RegionInstanceCollection
        {
            get { return (Region2dInstanceCollection)GetValue(RegionInstanceCollectionProperty); }
            set { SetValue(RegionInstanceCollectionProperty, value); }
        }

        #endregion

        #region Method

        private static void RegionInstanceRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void RegionInstanceCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private void RegionInstanceTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedRegionInstance = e.NewValue as Region2dInstance;
            // Only the left Ctrl key is checked; with it down, the whole collection is drawn with
            // the pick passed along, otherwise only the wrapped pick is drawn.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                MeasureFeedback.ShowRegionInstances(SelectedRegionInstance);
            else
                MeasureFeedback.ShowRegionInstances(RegionInstanceCollection, SelectedRegionInstance);
            // Raised after the display update, so listeners see the feedback already redrawn.
            if (SelectedItemChangedHandler != null)
                this.SelectedItemChangedHandler(this, new RegionInstanceControlEventArgs(SelectedRegionInstance));
        }

        #endregion

        private void DataTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselected rows leave the shown list before new ones are added; items that are not
            // Region2dInstance are skipped.
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                var region = e.RemovedItems[i] as Region2dInstance;
                if (region != null)
                {
                    MeasureFeedback.RegionInstancesShow.Remove(region);
                }
            }

            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                Region2dInstance region = e.AddedItems[i] as Region2dInstance;
                // Rows whose Region is null are neither shown nor selected.
                if (region != null && region.Region != null)
                {
                    MeasureFeedback.RegionInstancesShow.Add(region);
                    // Only the first added item can become the selection: for AddedItems [A, B], A
                    // is chosen, but if A has a null Region neither is, and B is only shown.
                    if (i == 0)
                    {
                        SelectedRegionInstance = region;
                        // Receives the wrapper from the getter, not the row itself.
                        RegionInstanceRoot = SelectedRegionInstance;
                    }
                }
            }
            // One redraw with the whole updated list, not one per row.
            MeasureFeedback.ShowRegionInstances(MeasureFeedback.RegionInstancesShow);
        }
    }
}
