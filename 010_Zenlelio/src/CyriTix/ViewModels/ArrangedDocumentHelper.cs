/*
 * Moves viewer state between an Image2dViewModel and the ArrangedDocument it shows. A new viewer
 * is built for a document and then seeded from the document's stored zoom, viewport, dimension
 * positions and display settings. Later, the update methods copy these values back from the viewer
 * found in the document's Viewer property. Data is assigned before the pan-mode check and before
 * settings are applied, as both read the viewer's bounds, dimensions and channels. The update
 * methods do nothing when the document holds no Image2dViewModel.
 */
using System;
using Options = Zenlelio.Micro.Options;
using System.Linq;
using System.Windows;
using CyriTix.View;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Functionality according to ArrangedDocuments.
    /// </summary>
    public class ArrangedDocumentHelper
    {
        

        /// <summary>
        /// Create an Image2dViewModel according to an arrangeddocument.
        /// </summary>
        /// <param name="arrangedDocument"></param>
        /// <returns></returns>
        public static Image2dViewModel CreateViewerForArrangedDocument(ArrangedDocument arrangedDocument)
        {
            Image2dViewModel viewer = new Image2dViewModel();

            // Auto zoom is the starting state, and stored settings may replace it with a fixed
            // zoom.
            viewer.IsAutoZoom = true;
            viewer.Data = arrangedDocument.Document;
            
            // Pan mode from the options applies only to tiled images. Other images keep the
            // viewer's default operation mode.
            if (Options.Instance.GetValue("IsPanMode", false) &&
                viewer.ImageDocumentBounds != null && viewer.ImageDocumentBounds.IsTiles)
            {
                viewer.OperationMode = ViewOperationModes.MoveImage;
            }

            TryToApplyViewerSettingToViewer(arrangedDocument, viewer);

            return viewer;
        }

        /// <summary>
        /// Update the ArrangedDocument by the values of the viewer.
        /// </summary>
        /// <param name="arrangedDocument">Arrangeddocument</param>
        /// <param name="updateDimensions">Update the dimensions (start/stop/zoom etc)</param>
        /// <param name="updateDisplay">Update the display values (channel, colors etc)</param>
        public static void UpdateViewerSettingsInArrangedDocument(ArrangedDocument arrangedDocument, bool updateDimensions, bool updateDisplay)
        {
            // Returns silently for a missing document or a viewer of another type, so callers need
            // no checks of their own.
            if(arrangedDocument == null) return;
            Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
            if(viewer == null) return;

            if (updateDimensions)
            {
                arrangedDocument.IsAutoZoom = viewer.IsAutoZoom;
                arrangedDocument.Zoom = viewer.Zoom;
                arrangedDocument.IsInterpolationEnabled = viewer.IsInterpolationEnabled;

                // Rect.Empty has no usable corner, so in that case the previously stored origin is
                // kept.
                if (viewer.Viewport != Rect.Empty)
                {
                    arrangedDocument.ViewportOrigin = new Point(viewer.Viewport.Left, viewer.Viewport.Top);
                }

                // Bounds are rebuilt from scratch, so dimensions the viewer no longer has do not
                // linger. Each dimension stores its current index as its start.
                arrangedDocument.CurrentBounds = new SubsetBounds();
                foreach (ImageDimensionView dimView in viewer.ViewAspect.Dimensions)
                {
                    arrangedDocument.CurrentBounds.SetStart(dimView.Dimension, dimView.CurrentIndex);
                }

                // The scene flag is copied only when an "S" dimension exists; otherwise the stored
                // flag stays as it was.
                if (viewer.ViewAspect.Dimensions.Contains("S"))
                {
                    arrangedDocument.IsSceneVisualDimension = viewer.ViewAspect.Dimensions["S"].IsVisualDimensionCurrently;
                }
            }

            if(updateDisplay)
            {
                // The document receives a clone instead of the viewer's own DisplaySetting
                // instance.
                arrangedDocument.DisplaySetting = viewer.DisplaySetting.Clone();
            }
        }

        /// <summary>
        /// Copies only the zoom, with the same guards as the full update.
        /// </summary>
        public static void UpdateZoomSettingInArrangedDocument(ArrangedDocument arrangedDocument)
        {
            if (arrangedDocument == null) return;
            Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer == null) return;

            arrangedDocument.Zoom = viewer.Zoom;
        }

        /// <summary>
        /// Updates the viewer according to the ArrangedDocument.
        /// </summary>
        /// <param name="arrangedDocument">Arrangeddocument with the target values</param>
        /// <param name="viewer">Viewer to be affected</param>
        private static void TryToApplyViewerSettingToViewer(ArrangedDocument arrangedDocument, Image2dViewModel viewer)
        {
            if (viewer == null) return;

            if (!arrangedDocument.AreViewerSettingsAvailable)
            {
                // UI Defaults only if arrangeddocument has no settings to apply.
                DisplaySetting retVal = viewer.DisplaySetting.Clone();
                
                // The selection is found by position in the viewer's channel list and mapped to
                // the clone's channel at that index, so it refers to the clone's list. An index of
                // -1 leaves the clone's selection unchanged.
                int selIndex = viewer.DisplaySetting.Channels.IndexOf(viewer.DisplaySetting.SelectedChannel);
                if (selIndex >= 0)
                {
                    retVal.SelectedChannel = retVal.Channels[selIndex];
                }

                retVal.Merge(viewer.DisplaySetting);
                // The clone, merged with the current settings, replaces the viewer's settings
                // object.
                viewer.DisplaySetting = retVal;

                viewer.IsAutoZoom = true;
            }
            else
            {
                DisplaySetting oldSetting = arrangedDocument.DisplaySetting;
                if (oldSetting != null)
                {
                    // Stored settings are merged into the viewer's existing object rather than
                    // replacing it.
                    viewer.DisplaySetting.Merge(oldSetting);

                    // Selected channel update (in schema there is no predefined selection, so update Viewer only)
                    int minCount = Math.Min(oldSetting.Channels.Count, viewer.DisplaySetting.Channels.Count);
                    ChannelSetting sel = null;

                    // Only indices present in both lists are scanned, and the first selected
                    // channel wins. If none is selected, the selection becomes null. Example: 2
                    // stored channels, 3 viewer channels, only the third selected gives null.
                    for (int i = 0; i < minCount; i++)
                    {
                        if (sel == null && viewer.DisplaySetting.Channels[i].IsSelected)
                        {
                            sel = viewer.DisplaySetting.Channels[i];
                        }
                    }

                    viewer.DisplaySetting.SelectedChannel = sel;
                }

                if (arrangedDocument.IsAutoZoom)
                {
                    viewer.IsAutoZoom = true;
                }
                else
                {
                    // A fixed zoom is set only when the document does not ask for auto zoom.
                    viewer.Zoom = arrangedDocument.Zoom;
                }

                // When the viewer already sits at the stored origin, it is first shifted by one
                // unit in each direction. This makes the following assignment always a change of
                // value rather than a repeat of the current one.
                if ((viewer.ViewportOrigin.X == arrangedDocument.ViewportOrigin.X) &&
                    (viewer.ViewportOrigin.Y == arrangedDocument.ViewportOrigin.Y))
                {
                    viewer.ViewportOrigin = new Point(viewer.ViewportOrigin.X + 1, viewer.ViewportOrigin.Y + 1);
                }

                viewer.ViewportOrigin = arrangedDocument.ViewportOrigin;
                viewer.IsInterpolationEnabled = arrangedDocument.IsInterpolationEnabled;

                // X, Y and C are skipped. Other dimensions are restored to their stored start only
                // if the viewer has them.
                if (arrangedDocument.CurrentBounds != null)
                {
                    foreach (ImageDimensionRange range in arrangedDocument.CurrentBounds)
                    {
                        var dim = range.Dimension;
                        if((dim != ImageDimension.X) && (dim != ImageDimension.Y) && (dim != ImageDimension.C) && (viewer.ViewAspect.Dimensions.Contains(dim.ToString())))
                        {
                            int current = range.Start;
                            viewer.ViewAspect.SetCurrentIndex(dim, current);
                        } 
                    }
                }

                // The scene dimension is only ever switched to visual here, never back.
                if (viewer.ViewAspect.Dimensions.Contains("S") && arrangedDocument.IsSceneVisualDimension)
                {
                    viewer.ViewAspect.Dimensions["S"].IsVisualDimensionCurrently = true;
                } 
            }
            
            // Runs after both branches, once the display settings have been replaced or merged, so
            // the final DisplaySetting receives the current image accessor.
            if (viewer.CurrentImageAccessor != null)
            {
                viewer.DisplaySetting.SetCurrentImageAccessor(viewer.CurrentImageAccessor);
            }
        }
    }
}
