/*
 * Keeps the layers panel in step with the shapes and layers it shows, through handlers that react
 * to property and collection changes. Element changes arrive in
 * OnGraphicElementPropertyChangedCore, which copies a changed element into later subsets, spreads
 * Use and IsProtected across a group, refreshes data-bound captions, records user actions and
 * finally decides whether the document counts as modified. Handlers on layers, the layers
 * collection, the view, its DisplaySetting and the manipulator route further changes into the same
 * helpers. InitShapeCategory fills layerShapeCategoryDir, which maps each layer usage to its shape
 * categories, and GetGraphicLayerUsage looks categories up in it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows.Threading;
using Zenlelio.Micro.Scripting;
using System.Collections.Generic;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Service;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The LayersViewModel exposes the state and the functionality of a "Layers" panel.
    /// Allows adding and removing layers, changing active layer and showing/hiding layers.
    /// </summary>
    public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
    {
        #region Methods

        /// <summary>
        /// The event is re-raised on this view model as "GraphicElement" + name + "Property", so
        /// "Rotation" becomes "GraphicElementRotationProperty" and bound controls can refresh. Only
        /// the default branch can mark the document modified; every named case leaves
        /// documentModified false. Nothing happens while no View is attached or when the sender is
        /// not a GraphicElement.
        /// </summary>
        protected virtual void OnGraphicElementPropertyChangedCore(object sender, PropertyChangedEventArgs e)
        {
            GraphicElement element = sender as GraphicElement;
            if (View == null || element == null)
            {
                return;
            }

            OnPropertyChanged("GraphicElement" + e.PropertyName + "Property");

            bool documentModified = false;
            switch (e.PropertyName)
            {
                case "IsMeasurementVisible":
                    // The element is copied into all later subsets with false as the second
                    // argument. It is recorded only once drawing has finished, so a shape still
                    // being drawn adds no entry.
                    SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, false);
                    if (Recorder.Instance.IsRecording 
                        && element.IsDrawingFinished)
                    {
                        RecordedAction action = new RecordedAction(e.PropertyName, RecordedActionType.PropertySet, element);
                        Recorder.Instance.TryRecordAction(action);
                    }
                    break;
                case "SelectedFeaturesChanged":
                    SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, false);
                    break;
                case "Rotation":
                    // A rotation is copied into the later subsets only while the measurement is
                    // shown and the element's handles are not shown (it is not selected).
                    // Otherwise the rotation stays on this subset.
                    if (element.IsMeasurementVisible && element.HandleVisibility != Visibility.Visible)
                    {
                        SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, false);
                    }
                    break;
                case "Use":
                    // FindGroupedElements returns just the element itself when its GroupId is
                    // negative, so Count > 1 means a real group shares the id. The loop also
                    // assigns the element's own value back to itself.
                    GraphicElementCollection elements = FindGroupedElements(element);
                    if (elements != null && elements.Count > 1)
                    {
                        foreach (GraphicElement tmpElement in elements)
                        {
                            tmpElement.Use = element.Use;
                        }
                    }
                    break;

                case "IsProtected":
                    // Each member of the group gets the new protection state, is marked modified
                    // and raises a HandlePosition change so its handles are redrawn. The two
                    // Active*Enable notifications then update the editing fields for the new
                    // state, whether or not a group exists.
                    GraphicElementCollection groupedElements = FindGroupedElements(element);
                    if (groupedElements != null && groupedElements.Count > 1)
                    {
                        foreach (GraphicElement el in groupedElements)
                        {
                            el.IsProtected = element.IsProtected;
                            el.SetModified();
                            el.NotifyPropertyChanged(GraphicEditFlags.HandlePosition.ToString());
                        }
                    }
                    OnPropertyChanged("ActiveFieldsEnable");
                    OnPropertyChanged("ActiveRotationFieldEnable");
                    break;

                case "Name":
                    // A rename marks only the element as modified; the switch leaves
                    // documentModified false, so the document is not flagged here.
                    element.SetModified();
                    break;
                case "DataSource":
                    // A nonzero index from FindNextDataSourceIndex is appended to the text by
                    // string concatenation, so "Foo" with index 2 becomes "Foo2", and the base
                    // form is then set up through SetBaseToRelativeDataSource. Data-bound elements
                    // are refreshed for the current image on every DataSource change, indexed or
                    // not.
                    int index = FindNextDataSourceIndex(element.DataSource);
                    if (index != 0)
                    {
                        element.DataSource += index;
                        SetBaseToRelativeDataSource(element.DataSource);
                    }
                    Command.UpdateDataBoundElements(View.CurrentImageAccessor);

                    // Recording follows a lock: a change made while locked only clears the lock
                    // and records nothing. The literal "..." sets the lock instead of being
                    // recorded. Any other value is recorded only when no index was appended, that
                    // is when index is 0.
                    if (Recorder.Instance.IsRecording)
                    {
                        if (Recorder.Instance.IsLocked)
                        {
                            Recorder.Instance.IsLocked = false;
                        }
                        else
                        {
                            if (element.DataSource == "...")
                            {
                                Recorder.Instance.IsLocked = true;
                            }
                            else if (index == 0)
                            {
                                RecordedAction action = new RecordedAction(e.PropertyName, RecordedActionType.PropertySet, element);
                                Recorder.Instance.TryRecordAction(action);
                            }
                        }
                    }
                    break;
                case "DataSourceFormat":
                    Command.UpdateDataBoundElements(View.CurrentImageAccessor);
                    break;
                case "CurrentProfileMeasurePosition":
                    OnPropertyChanged("CurrentProfileMeasurePosition");
                    break;
                case "IsDrawingFinished":
                    // A fresh one-element collection replaces ChangedElements, and that collection
                    // is copied into all later subsets. The finish of the drawing is then recorded
                    // when a recording is running.
                    GraphicElementCollection changedElements = new GraphicElementCollection();
                    changedElements.Add(sender as GraphicElement);
                    this.ChangedElements = changedElements;

                    SubsetOverlayViewModel.CopyElementsToAllNextSubsets(ChangedElements);
                    if (Recorder.Instance.IsRecording)
                    {
                        RecordedAction action = new RecordedAction("IsDrawingFinished", RecordedActionType.PropertySet, element);
                        Recorder.Instance.TryRecordAction(action);
                    }
                    break;
                // These properties change often, or only affect display and derived text, so they
                // fall through with documentModified still false.
                case "DataSourceText":
                case "MeasurementText":
                case "ModificationId":
                case "HandleSize":
                case "HandleVisibility":
                case "DisplayId":
                case "ResizeOnly":
                case "CanMeasureEnable":
                case "TextPosition":
                case "Scaling":
                    break;
                default:
                    // Any property not named above marks the document modified only if the element
                    // says its changes affect saving. IsDocumentModificationEnabled can still
                    // suppress the flag in the check below.
                    documentModified = element.DoesModificationAffectDocumentSaving;
                    break;
            }
            if (IsDocumentModificationEnabled && documentModified)
            {
                View.SetDocumentModified();
            }
        }

        /// <summary>
        /// The layers are rebuilt from the view's current image accessor; with no View attached the
        /// change is ignored.
        /// </summary>
        protected virtual void OnLayersSourceChanged()
        {
            if (View != null)
            {
                ResetLayers(View.CurrentImageAccessor);
            }
        }

        /// <summary>
        /// Returns true here, and subclasses may override it to return false.
        /// </summary>
        protected virtual bool IsDisplayIdAdaptedOnReordering()
        {
            return true;
        }

        /// <summary>
        /// Strips the trailing index from the two relative data sources, so "ImageRelativeTime3"
        /// becomes "ImageRelativeTime" and "ImageRelFocusPosition12" becomes
        /// "ImageRelFocusPosition". Every other value, null included, is returned unchanged. The
        /// prefix test is ordinal and case-sensitive.
        /// </summary>
        private static string GetDataSourceWithoutIndex(string dataSource)
        {
            if (dataSource != null
                && dataSource.StartsWith("ImageRelativeTime", StringComparison.Ordinal))
            {
                return dataSource.Substring(0, "ImageRelativeTime".Length);
            }
            if (dataSource != null
                && dataSource.StartsWith("ImageRelFocusPosition", StringComparison.Ordinal))
            {
                return dataSource.Substring(0, "ImageRelFocusPosition".Length);
            }

            return dataSource;
        }
        private void InitShapeCategory()
        {
            // Clearing first means a repeat call starts from an empty directory and keeps no keys
            // from an earlier run.
            layerShapeCategoryDir.Clear();

            MetadataListItemCollection metadataListItems = new MetadataListItemCollection();

#region RectRoiLayer items

            metadataListItems = new MetadataListItemCollection();
            metadataListItems.Add(new MetadataListItem("RectRoiGraphics", "Rect ROI"));
            // Each usage key is the name of a GraphicLayerUsage member. The list stored under it
            // holds the shape categories offered for that layer kind, each an item of a value and
            // a display caption.
            layerShapeCategoryDir.Add(GraphicLayerUsage.RectRoi.ToString(), metadataListItems);
#endregion

#region GraphicsLayer items
            metadataListItems = new MetadataListItemCollection();
            metadataListItems.Add(new MetadataListItem("AngleGraphics", "Angle"));
            metadataListItems.Add(new MetadataListItem("RectangleGraphics", "Rectangle"));
            metadataListItems.Add(new MetadataListItem("TextBoxGraphics", "Text"));
            metadataListItems.Add(new MetadataListItem("FrequentAnnotationsGraphics", "FrequentAnnotations"));
            metadataListItems.Add(new MetadataListItem("EllipseGraphics", "Ellipse"));
            metadataListItems.Add(new MetadataListItem("ScaleBarGraphics", "ScaleBar"));
            metadataListItems.Add(new MetadataListItem("LineGraphics", "Line"));
            metadataListItems.Add(new MetadataListItem("PolygonGraphics", "Outline"));
            metadataListItems.Add(new MetadataListItem("PolylineGraphics", "Curve"));
            metadataListItems.Add(new MetadataListItem("BezierGraphics", "Closed Bezier"));
            metadataListItems.Add(new MetadataListItem("OpenBezierGraphics", "Open Bezier"));
            metadataListItems.Add(new MetadataListItem("EventsGraphics", "Events"));
            metadataListItems.Add(new MetadataListItem("MarkerGraphics", "Marker"));
            metadataListItems.Add(new MetadataListItem("ProfileGraphics", "Profile"));
            metadataListItems.Add(new MetadataListItem("CoordinateSystemGraphics", "Coordinate System"));
            metadataListItems.Add(new MetadataListItem("PointsRelativeGraphics", "Points Relative"));
            metadataListItems.Add(new MetadataListItem("LengthGraphics", "Length"));
            metadataListItems.Add(new MetadataListItem("LineGraphics", "Line"));
            metadataListItems.Add(new MetadataListItem("DistanceGraphics", "Distance"));
            metadataListItems.Add(new MetadataListItem("MultiDistanceGraphics", "Multiple Distance"));
            metadataListItems.Add(new MetadataListItem("TiltRectangleGraphics", "Tilt Rectangle"));
            metadataListItems.Add(new MetadataListItem("InOutCircleGraphics", "In-Out-Circle"));
            metadataListItems.Add(new MetadataListItem("OutInCircleGraphics", "Out-In-Circle"));
            metadataListItems.Add(new MetadataListItem("PointsCircleGraphics", "Points-Circle"));
            metadataListItems.Add(new MetadataListItem("TiltEllipseGraphics", "Tilt Ellipse"));
            metadataListItems.Add(new MetadataListItem("CaliperGraphics", "Caliper"));
            metadataListItems.Add(new MetadataListItem("MultiCalipersGraphics", "Multiple Calipers"));
            metadataListItems.Add(new MetadataListItem("MultiPolygonGraphics", "Multiple Polygons"));
            metadataListItems.Add(new MetadataListItem("ConnectedAngleGraphics", "Connected Angle"));
            metadataListItems.Add(new MetadataListItem("DisconnectedAngleGraphics", "Disconnected Angle"));
            metadataListItems.Add(new MetadataListItem("CircleGraphics", "Circle"));
            metadataListItems.Add(new MetadataListItem("ArrowGraphics", "Arrow"));
            metadataListItems.Add(new MetadataListItem("ActiveContourGraphics", "Active Contour"));
            metadataListItems.Add(new MetadataListItem("ActivePolygonGraphics", "Active Outline"));
            metadataListItems.Add(new MetadataListItem("ActivePolylineGraphics", "Active Curve"));
            metadataListItems.Add(new MetadataListItem("RectangleProfileGraphics", "Rectangle Profile"));
            metadataListItems.Add(new MetadataListItem("SFRoiGraphics", "Rect ROI"));
            metadataListItems.Add(new MetadataListItem("SFPoiGraphics", "Point ROI"));
            layerShapeCategoryDir.Add(GraphicLayerUsage.Graphics.ToString(), metadataListItems);

            #endregion

            #region ScanLayer items

            metadataListItems = new MetadataListItemCollection();
            metadataListItems.Add(new MetadataListItem("RectangleGraphics", "Rectangle"));
            metadataListItems.Add(new MetadataListItem("PolygonGraphics", "Outline"));
            metadataListItems.Add(new MetadataListItem("BezierGraphics", "Closed Bezier"));
            metadataListItems.Add(new MetadataListItem("InOutCircleGraphics", "In-Out-Circle"));
            metadataListItems.Add(new MetadataListItem("OutInCircleGraphics", "Out-In-Circle"));
            metadataListItems.Add(new MetadataListItem("PointsCircleGraphics", "Points-Circle"));
            metadataListItems.Add(new MetadataListItem("CircleGraphics", "Circle"));
            metadataListItems.Add(new MetadataListItem("ActiveContourGraphics", "Active Contour"));
            metadataListItems.Add(new MetadataListItem("ActivePolygonGraphics", "Active Outline"));
            layerShapeCategoryDir.Add(GraphicLayerUsage.FieldOfScan.ToString(), metadataListItems);

            #endregion

            #region DataGridLayer items

            metadataListItems = new MetadataListItemCollection();
            metadataListItems.Add(new MetadataListItem("RectangleGraphics", "Rectangle"));
            metadataListItems.Add(new MetadataListItem("PolygonGraphics", "Outline"));
            metadataListItems.Add(new MetadataListItem("BezierGraphics", "Closed Bezier"));
            metadataListItems.Add(new MetadataListItem("CircleGraphics", "Circle"));
            metadataListItems.Add(new MetadataListItem("ActivePolygonGraphics", "Active Outline"));
            layerShapeCategoryDir.Add(GraphicLayerUsage.DataGrid.ToString(), metadataListItems);

            #endregion

            #region CustomValueLayer items

            metadataListItems = new MetadataListItemCollection();
            metadataListItems.Add(new MetadataListItem("RectangleGraphics", "Rectangle"));
            metadataListItems.Add(new MetadataListItem("PolygonGraphics", "Outline"));
            metadataListItems.Add(new MetadataListItem("BezierGraphics", "Closed Bezier"));
            metadataListItems.Add(new MetadataListItem("CircleGraphics", "Circle"));
            metadataListItems.Add(new MetadataListItem("ActivePolygonGraphics", "Active Outline"));
            layerShapeCategoryDir.Add(GraphicLayerUsage.CustomValue.ToString(), metadataListItems);

            #endregion

            // The per-usage lists are flattened in key order into the two flat lists. A category
            // offered by several usages therefore appears once for each: "RectangleGraphics" is
            // listed under four usages and is added four times. The selection-bound properties are
            // then resynced against the new lists.
            NextNewShapeCategoryListItems.Clear();
            this.availableShapeCategories.Clear();
            foreach (string usage in layerShapeCategoryDir.Keys)
            {
                foreach (MetadataListItem item in layerShapeCategoryDir[usage])
                {
                    NextNewShapeCategoryListItems.Add(item);
                    this.availableShapeCategories.Add(item.Value as string);
                }
            }
            ResyncPropertiesFromSelection();
        }

        /// <summary>
        /// Two filters run in turn: layers whose usage is in DisabledLayerUsages are dropped, then,
        /// if ExclusiveLayerUsages is set, every layer whose usage is not in it is dropped. A null
        /// list skips its pass. Both loops walk backwards so that removing an item does not shift
        /// the indices still to be visited.
        /// </summary>
        private void RemoveUnusedLayers()
        {
            if (this.layers.Count > 0 && this.DisabledLayerUsages != null)
            {
                for (int i = this.layers.Count - 1; i >= 0; i--)
                {
                    if (this.DisabledLayerUsages.Contains(this.layers[i].Usage))
                    {
                        this.layers.Remove(this.layers[i]);
                    }
                }
            }

            if (this.layers.Count > 0 && this.ExclusiveLayerUsages != null)
            {
                for (int i = this.layers.Count - 1; i >= 0; i--)
                {
                    if (!this.ExclusiveLayerUsages.Contains(this.layers[i].Usage))
                    {
                        this.layers.Remove(this.layers[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a color for a new GraphicsElement
        /// </summary>
        /// <returns>Color</returns>
        private Brush GetNewElementColor()
        {
            // With auto color on, every new element gets its own random color, each channel
            // requested from autoColorEngine between 50 and 255 so that the shades stay away from
            // black. The brush is frozen, which makes it unmodifiable and lets WPF share it across
            // threads.
            if (isAutoColor)
            {
                int red = autoColorEngine.Next(50, 255);
                int green = autoColorEngine.Next(50, 255);
                int blue = autoColorEngine.Next(50, 255);

                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Color.FromRgb((byte)red, (byte)green, (byte)blue);
                brush.Freeze();
                return brush;
            }

            // Without auto color, every new element shares the same newElementColor brush.
            return newElementColor;
        }

        /// <summary>
        /// Registers an event for each property in the layers
        /// </summary>
        /// <param name="layer">The GraphicLayer containing the events</param>
        private void RegisterLayerElementsPropertyChangedEvents(GraphicLayer layer)
        {
            if (layer != null)
            {
                // Removing each handler before adding it keeps a single subscription when a layer
                // is registered twice. Removing a handler that is not attached does nothing, so
                // the pair is correct on a first registration as well.
                layer.PropertyChanged -= this.OnLayerPropertyChanged;
                layer.PropertyChanged += this.OnLayerPropertyChanged;

                layer.Elements.CollectionChanged -= this.OnElementsCollectionChanged;
                layer.Elements.CollectionChanged += this.OnElementsCollectionChanged;

                // Only the elements present now are hooked here; elements added later are reported
                // through OnElementsCollectionChanged.
                foreach (GraphicElement element in layer.Elements)
                {
                    element.PropertyChanged -= this.OnGraphicElementPropertyChanged;
                    element.PropertyChanged += this.OnGraphicElementPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Removes the propertychanged event for each element in the layer
        /// </summary>
        /// <param name="layer">The GraphicLayer containing the elements</param>
        private void UnregisterLayerElementsPropertyChangedEvents(GraphicLayer layer)
        {
            if (layer != null)
            {
                // Undoes RegisterLayerElementsPropertyChangedEvents and also detaches
                // SelectedElementsPropertyChanged from every element, so a removed layer raises
                // nothing into this view model.
                layer.PropertyChanged -= this.OnLayerPropertyChanged;
                layer.Elements.CollectionChanged -= this.OnElementsCollectionChanged;

                foreach (GraphicElement element in layer.Elements)
                {
                    element.PropertyChanged -= this.OnGraphicElementPropertyChanged;
                    element.PropertyChanged -= SelectedElementsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Fire the NewElementDrawn event.
        /// </summary>
        /// <param name="e">The NotifyCollectionChangedEventArgs</param>
        private void OnNewElementDrawn(NotifyCollectionChangedEventArgs e)
        {
            if (this.NewElementDrawn != null)
            {
                this.NewElementDrawn(this, e);
            }
        }

        /// <summary>
        /// Implementation of the the CollectionChanged event on the graphic layer elements
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The NotifyCollectionChangedEventArgs</param>
        private void OnElementsCollectionChangedAfterNewElementDrawn(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are passed on, so removing, moving or resetting elements raises
            // nothing here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.OnNewElementDrawn(e);
            }
        }

        /// <summary>
        /// In PixelSize mode the element geometry is converted from the old scaling to the new one.
        /// oldScaling, passed by reference, is then replaced with a clone of the new scaling, so
        /// the next change starts from it. In other modes the stored old scaling stays as it was.
        /// The layers always receive the new scaling, and the unit and geometry captions are
        /// refreshed only when isScaled is set.
        /// </summary>
        private void OnScalingChanged(ref Scaling oldScaling, Scaling newScaling)
        {
            if (ScalingChangeMode == ScalingChangeMode.PixelSize)
            {
                GraphicsHelper.ChangeWithScaling(this.Layers, oldScaling, newScaling);
                oldScaling = newScaling.Clone();
            }
            GraphicsHelper.UpdateScaling(this.Layers, newScaling);

            if (isScaled)
            {
                this.OnPropertyChanged("ScaleUnit");
                this.OnPropertyChanged("ActiveCenterX");
                this.OnPropertyChanged("ActiveCenterY");
                this.OnPropertyChanged("ActiveWidth");
                this.OnPropertyChanged("ActiveHeight");
            }
        }


        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from any object other than the current View are ignored.
            if (sender != View)
                return;

            switch (e.PropertyName)
            {
                case "Scaling":
                    // lastScaling is passed by reference so that OnScalingChanged can move it
                    // forward to the new scaling.
                    OnScalingChanged(ref lastScaling, View.Scaling);
                    break;
                case "CurrentImageAccessor":
                    // A new image means fresh values for data-bound captions, and the element
                    // visibility is reapplied for the selected channels.
                    Command.UpdateDataBoundElements(View.CurrentImageAccessor);
                    SubsetOverlayOperation.ShowElementsInSelectedChannels(this);
                    break;
                case "DocumentDataPixels": // ..because the "CurrentImageAccessor" is not changed during reorganising the enviroment!
                    break;
                case "DisplaySetting":
                    // The setting the view held before is released, and unregistering before
                    // registering keeps a single subscription on the DisplaySetting now held by
                    // the view.
                    weakEventHandler.UnregisterFromDisplaySettingPropertyChangedEvents(lastDisplaySetting);
                    weakEventHandler.UnregisterFromDisplaySettingPropertyChangedEvents(View.DisplaySetting);
                    weakEventHandler.RegisterToDisplaySettingPropertyChangedEvents(View.DisplaySetting);
                    lastDisplaySetting = View.DisplaySetting;
                    break;
            }
        }

        private void OnDisplaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MergeChannels"
                || e.PropertyName == "SelectedChannel")
            {
                // Per-channel subset operations are enabled only while channels are shown
                // separately, that is while MergeChannels is false. Visibility is then reapplied,
                // and captions and measurements are refreshed later, when the application is idle.
                SubsetOverlayViewModel.IsRespectiveChannelOperationEnabled = !(sender as DisplaySetting).MergeChannels;

                SubsetOverlayOperation.ShowElementsInSelectedChannels(this);
                StartUpdateDataBoundElementsAndMeasurementOnIdle();
            }
        }

        private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnElementCollectionChangedCore(sender, e);
        }

        private void OnGraphicElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnGraphicElementPropertyChangedCore(sender, e);
        }

        private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added layers get their layer, collection and element handlers, with the same
            // unregister-then-register pair guarding against duplicates, and removed layers lose
            // them. Replace, Move and Reset leave the subscriptions as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    IList newItems = e.NewItems;
                    if (newItems != null)
                    {
                        foreach (GraphicLayer item in newItems)
                        {
                            this.UnregisterLayerElementsPropertyChangedEvents(item);
                            this.RegisterLayerElementsPropertyChangedEvents(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    IList oldItems = e.OldItems;

                    if (oldItems != null)
                    {
                        foreach (GraphicLayer item in oldItems)
                        {
                            this.UnregisterLayerElementsPropertyChangedEvents(item);
                        }
                    }
                    break;
            }
        }

        private void OnLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A visibility change only refreshes IsOverlayVisible and stops there.
                case "Visibility":
                    this.OnPropertyChanged("IsOverlayVisible");
                    return;

                case "Active":
                    GraphicLayer layer = sender as GraphicLayer;
                    // Only a layer becoming active changes ActiveLayer; a layer turning inactive
                    // leaves ActiveLayer unchanged.
                    if (layer.Active)
                    {
                        this.ActiveLayer = layer;
                    }
                    break;
            }
        }

        private void OnLayersChanged()
        {

        }

        private void OnGraphicManipulatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from senders that are not a GraphicElementsManipulator are ignored.
            GraphicElementsManipulator manipulator = sender as GraphicElementsManipulator;
            if (manipulator == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IsStateChanged":
                    // A state change is passed on as a selection change only while IsStateChanged
                    // is true; the notification of it turning false is ignored.
                    if (manipulator.IsStateChanged)
                    {
                        Command.ChangeSelectionState(manipulator.StateChange);
                        return;
                    }
                    break;
                case "DrawingFinished":
                    // .. the rest of the 'DrawingFinished' logic is done implicitly by "IsDrawingFinishedProperty"

                    GraphicElementCollection changedElements = manipulator.Elements;
                    // The manipulator's elements become ChangedElements and are copied into all
                    // later subsets, matching what the IsDrawingFinished case does for a single
                    // element.
                    if (changedElements != null)
                    {
                        this.ChangedElements = changedElements;

                        SubsetOverlayViewModel.CopyElementsToAllNextSubsets(changedElements);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the corresponding layer usage for an element category.
        /// </summary>
        /// <param name="elementCategory">Element category to be evaluated</param>
        private string GetGraphicLayerUsage(string elementCategory)
        {
            // Null or empty input gives null, as does a category that no usage offers.
            if (string.IsNullOrEmpty(elementCategory))
            {
                return null;
            }

            // The active layer's usage wins when it offers the category. Otherwise the first
            // usage, in the order layerShapeCategoryDir enumerates its keys, that lists the
            // category is returned. For example, "CircleGraphics" on an active DataGrid layer
            // gives DataGrid, while with no active layer it gives whichever of its four usages
            // comes first.
            string targetUsage = null;

            // search in active layer
            if (activeLayer != null && layerShapeCategoryDir.ContainsKey(activeLayer.Usage))
                foreach (MetadataListItem targetItem in layerShapeCategoryDir[activeLayer.Usage])
                    if ((targetItem.Value as string) == elementCategory)
                        return activeLayer.Usage;

            // search in other layer
            foreach (string usage in layerShapeCategoryDir.Keys)
            {
                foreach (MetadataListItem targetItem in layerShapeCategoryDir[usage])
                {
                    if ((targetItem.Value as string) == elementCategory)
                    {
                        targetUsage = usage;
                        break;
                    }
                }
                // The inner break leaves only the item loop, so this check ends the outer loop
                // once a usage has been found.
                if (!string.IsNullOrEmpty(targetUsage))
                {
                    break;
                }
            }

            return targetUsage;
        }

        /// <summary>
        /// Returns null for a null element and a single-item collection when GroupId is negative.
        /// Otherwise every layer is scanned for elements with the same GroupId. Contains stops an
        /// element that is reached twice from being added twice. The element itself is included
        /// only if it sits in one of the Layers.
        /// </summary>
        private GraphicElementCollection FindGroupedElements(GraphicElement element)
        {
            if(element == null)
            {
                return null;
            }

            GraphicElementCollection groupedElements = new GraphicElementCollection();

            if (element.GroupId < 0)
            {
                groupedElements.Add(element);
            }
            else
            {
                foreach (GraphicLayer layer in this.Layers)
                {
                    foreach (GraphicElement tmpElement in layer.Elements)
                    {
                        if (tmpElement.GroupId == element.GroupId
                            && !groupedElements.Contains(tmpElement))
                        {
                            groupedElements.Add(tmpElement);
                        }
                    }
                }
            }
            return groupedElements;
        }

        #endregion
    }
}
