/*
 * Tracks which region instance, and which of its parts, the user has picked while measuring
 * regions on a 2D image, and can highlight one instance on the overlay. When the current item of
 * the instance list changes, the default collection view over that instance's parts is taken, its
 * cursor is cleared and SelectedInstanceGroup is set. Picking a part then wraps it in a new
 * one-part instance exposed as SelectedRegionInstance. SelectRegionInstances draws a solid magenta
 * rectangle over an instance's bounding box on an edit layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// View model for measuring region instances.
    /// </summary>
    [DataContextEntry("Image2dRegionHMeasureView")]
    public class Image2dRegionHMeasureView : Image2dViewModel
    {
        /// <summary>
        /// Holds the region instances view.
        /// </summary>
        private ListCollectionView regionInstanceCollectionView;

        /// <summary>
        /// Holds the view of the selected instance group.
        /// </summary>
        private ListCollectionView selectedInstanceGroupView;

        private Region2dInstanceParts selectedInstanceGroup;

        private Region2dInstance selectedRegionInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dRegionHMeasureView"/> class.
        /// </summary>
        public Image2dRegionHMeasureView()
        {
        }

        /// <summary>
        /// Instances the collection view_ current changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void instancesCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // Moving to no item, or to an item that is not an instance, leaves the group and the
            // part selection as they are.
            Region2dInstance ri = RegionInstanceCollectionView.CurrentItem as Region2dInstance;
            if (ri == null)
            {
                return;
            }

            // Do clean first
            if (selectedInstanceGroupView != null)
            {
                // The handler is detached from the previous parts view first, so only the current
                // group's part changes update SelectedRegionInstance.
                selectedInstanceGroupView.CurrentChanged -= selectedInstanceGroupView_CurrentChanged;
            }

            // GetDefaultView returns the shared default view of the Parts collection. The cast
            // gives null if that view is not a ListCollectionView, and then no part handler is
            // attached.
            selectedInstanceGroupView = CollectionViewSource.GetDefaultView(ri.Parts) as ListCollectionView;
            if (selectedInstanceGroupView != null)
            {
                try
                {
                    // Position -1 puts the cursor before the first part, so no part starts
                    // selected. Any exception from this move is swallowed.
                    selectedInstanceGroupView.MoveCurrentToPosition(-1);
                }
                catch
                {
                }

                selectedInstanceGroupView.CurrentChanged += selectedInstanceGroupView_CurrentChanged;
            }

            SelectedInstanceGroup = ri.Parts;

            // The part selection is cleared whenever the instance changes.
            SelectedRegionInstance = null;
        }

        private void selectedInstanceGroupView_CurrentChanged(object sender, EventArgs e)
        {
            Region2dInstance ri = selectedInstanceGroupView.CurrentItem as Region2dInstance;
            if (ri == null)
            {
                return;
            }

            // A new instance built with 0, 0 and null wraps only the chosen part, so
            // SelectedRegionInstance is always a one-part instance.
            Region2dInstance rg = new Region2dInstance(0, 0, null);
            rg.Parts.Add(ri);

            SelectedRegionInstance = rg;
        }

        /// <summary>
        /// Gets or sets the selected region instance.
        /// </summary>
        /// <value>The selected region instance.</value>
        public Region2dInstance SelectedRegionInstance
        {
            get
            {
                return selectedRegionInstance;
            }
            set
            {
                // There is no equality check, so every set raises the change, even with the same
                // value.
                selectedRegionInstance = value;
                OnPropertyChanged("SelectedRegionInstance");
            }
        }

        /// <summary>
        /// Gets or sets the selected instance group.
        /// </summary>
        /// <value>The selected instance group.</value>
        public Region2dInstanceParts SelectedInstanceGroup
        {
            get
            {
                return selectedInstanceGroup;
            }
            set
            {
                selectedInstanceGroup = value;
                OnPropertyChanged("SelectedInstanceGroup");
            }
        }

        /// <summary>
        /// Gets or sets the region instance collection view.
        /// </summary>
        /// <value>The region instance collection view.</value>
        private ListCollectionView RegionInstanceCollectionView
        {
            get
            {
                return regionInstanceCollectionView;
            }
            set
            {
                regionInstanceCollectionView = value;
                OnPropertyChanged("RegionInstanceCollectionView");
            }
        }

        public void SelectRegionInstances(Region2dInstance ri)
        {
            // The "Edit" layer, at 1, is reused and emptied on every call. At most one highlight
            // exists, and a null instance or null region just clears it.
            GraphicLayer layer = Overlay.Layers.EnsureLayer("Edit", 1);

            // first clear flag
            layer.Elements.Clear();

            // now add the bounding box of the new object
            if ((ri == null) || (ri.Region == null))
            {
                return;
            }

            int x, y, w, h;
            // The bounding rectangle comes back as x, y, width and height, which are copied into
            // the rectangle graphic unchanged.
            ri.Region.GetBoundingRectangle(out x, out y, out w, out h);
            RectangleGraphics gfx = new RectangleGraphics();
            gfx.SetRectangle(x, y, w, h);
            gfx.FillStyle = FillStyle.Solid;
            gfx.Fill = new SolidColorBrush(Colors.Magenta);
            layer.Elements.Add(gfx);
        }
    }
}
