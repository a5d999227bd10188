/*
 * Handles the drawing-overlay operations of the layers view model. It decides whether a shape's
 * attributes may change, fits the front-view scale bars to the zoom, scrolls the viewport to the
 * centre of a selection, and adds, restores and removes shapes in their host layers. Every change
 * that reaches a layer's elements is also passed to SubsetOverlayViewModel, so the other image
 * subsets stay in step. SetLayers moves event subscriptions from the old layer set to the merged
 * new set. OnElementCollectionChangedCore reacts to element additions and removals by wiring
 * handlers, tracking the grid element and renumbering DisplayId from 1. Batch removals and
 * restores hold IsMeasureStopped (and, for removal, SelectedElementsUpdateEnabled) off until the
 * last item, so the follow-up work runs once.
 */
using System;
using ScaleBarOrientation = System.Windows.Controls.Orientation;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Resources;
using System.Security;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.ViewModels;
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.ViewModels
{
    public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
    {
        #region Member Functions
        /// <summary>
        /// Checks whether graphic object can have new attribute
        /// </summary>
        /// <param name="element">graphic element selected</param>
        /// <returns>true or false</returns>
        public bool CanElementAttributeChange(GraphicElement element)
        {
            // Walks every layer. Layers with the FrontView flag set are skipped, so elements held
            // only in the front view never qualify.
            foreach (GraphicLayer layer in this.Layers)
            {
                if ((layer.LayerFlags & GraphicLayerFlags.FrontView) == 0)
                {
                    // The element matches if the layer holds it directly. While subset overlays
                    // are enabled, it also matches when the layer answers a lookup by the
                    // element's ClassId.
                    if (layer.Elements.Contains(element) ||
                        (this.SubsetOverlayViewModel.IsSubsetOverlayEnabled &&
                        (layer.Elements.FindElements(element.ClassId).Count > 0)))
                    {
                        // A matching element is still refused when its Metadata reports HasNone.
                        // The first layer that passes all three tests ends the search with true.
                        if (!element.Metadata.HasNone)
                        {
                            return true;
                        }
                    }
                }
            }
            
            // Reached when no layer qualifies, including when Layers is empty.
            return false;
        }
         
        /// <summary>
        /// Refits the front-view scale bars to the current zoom and font size. Returns at once with
        /// no view or when the front view is hidden, leaving the bars untouched.
        /// </summary>
        public void UpdateFrontView(double fontSize)
        {
            if ((this.View == null) || !this.View.IsFrontViewVisible)
            {
                return;
            }

            // Only the last vertical bar and the last horizontal bar found in the front-view layer
            // are adjusted. Earlier bars of the same orientation are left as they are.
            ScaleBarGraphics verticalBar = null;
            ScaleBarGraphics horizontalBar = null;
            foreach (GraphicElement element in this.FrontViewLayer.Elements)
            {
                ScaleBarGraphics scaleBar = element as ScaleBarGraphics;
                if (scaleBar != null)
                {
                    // Any orientation other than Vertical is treated as horizontal.
                    if (scaleBar.Orientation == ScaleBarOrientation.Vertical)
                    {
                        verticalBar = scaleBar;
                    }
                    else
                    {
                        horizontalBar = scaleBar;
                    }
                }
            }

            // Starting values passed by ref into RulerHelper.SetScaleBarDistance, which may
            // replace them. When both bars exist, the vertical bar's call receives whatever the
            // horizontal call left in them, not these starting values.
            double smallDivSidesize = 5;
            int DivCount = 10;
            int smallDivCount = 5;
            int nPowerTen = 1;
            if (horizontalBar != null)
            {
                // The horizontal bar is sized from the image's Y extent and the Y scaling unit,
                // and its length is laid out along Y1 and Y2.
                double imageSize = this.View.ImageDocumentBounds.SizeY;
                var unit = this.View.Scaling["Y"].FormattedValue;
                RulerHelper.SetScaleBarDistance(this.View.Viewport.Width, imageSize, unit.Value, this.View.Zoom, fontSize, ref smallDivSidesize, ref DivCount, ref smallDivCount, ref nPowerTen);
                // Length is division count times division size times zoom, divided by the unit
                // value. For example, 10 divisions of 5 at zoom 2 with a unit value of 4 give 10 *
                // 5 * 2 / 4 = 25.
                horizontalBar.Length = DivCount * smallDivSidesize * this.View.Zoom / unit.Value;
                // Keeps Y2 as the anchor and moves Y1, so the bar spans exactly Length.
                horizontalBar.Y1 = horizontalBar.Y2 - horizontalBar.Length;
            }      
            if (verticalBar != null)
            {
                // The vertical bar is sized from the X extent and the X scaling unit.
                double imageSize = this.View.ImageDocumentBounds.SizeX;
                var unit = this.View.Scaling["X"].FormattedValue;
                RulerHelper.SetScaleBarDistance(this.View.Viewport.Width, imageSize, unit.Value, this.View.Zoom, fontSize, ref smallDivSidesize, ref DivCount, ref smallDivCount, ref nPowerTen);

                verticalBar.Length = DivCount * smallDivSidesize * this.View.Zoom / unit.Value;


                // When both bars exist, the vertical bar's Y1 and Y2 are both set to the
                // horizontal bar's Y1, so the two bars share that coordinate.
                if (horizontalBar != null)
                {
                    verticalBar.Y2 = verticalBar.Y1 = horizontalBar.Y1;                    
                }

            }
        }

        /// <summary>
        /// Scrolls the viewport so the average centre of the given elements sits in the middle of
        /// the screen. Does nothing for a missing view or a null or empty collection.
        /// </summary>
        public void CenterViewportToSelection(GraphicElementCollection elements)
        {
            if((View != null) && 
                (elements != null) && 
                (elements.Count > 0))
            {
                // Calculate new scroll position
                Rect screenRect = View.Viewport;
                double newScrollPositionX = 0.0;
                double newScrollPositionY = 0.0;
                int contributingCount = 0;

                // Sums the centre of each element's bounds. Elements with empty bounds or a NaN
                // position are left out of the sums.
                foreach (GraphicElement element in elements)
                {
                    Rect bounds = element.Bounds;
                    if (!bounds.IsEmpty && !double.IsNaN(bounds.X) && !double.IsNaN(bounds.Y))
                    {
                        newScrollPositionX += bounds.X + (bounds.Width / 2.0);
                        newScrollPositionY += bounds.Y + (bounds.Height / 2.0);
                        contributingCount++;
                    }
                }

                // If no element contributed, the viewport is left where it is.
                if(contributingCount > 0)
                {
                    // The sums are divided by the number of elements that contributed. For
                    // example, centres at (10, 20) and (30, 40) give (20, 30), and with a 100 by
                    // 60 screen the origin becomes (-30, 0).
                    newScrollPositionX /= contributingCount;
                    newScrollPositionY /= contributingCount;

                    // Set new scroll position
                    View.ViewportOrigin = new Point(newScrollPositionX - (screenRect.Width / 2.0),
                        newScrollPositionY - (screenRect.Height / 2.0));
                }                
            }
        }

        /// <summary>
        /// Treats every element of each changed layer as changed. Each layer's elements are copied
        /// into a fresh collection and forwarded with that layer's Usage, so each layer is
        /// propagated on its own.
        /// </summary>
        public void HandleStateChange(GraphicLayerCollection changedLayers)
        {
            if (changedLayers != null)            
            {
                foreach (var layer in changedLayers)
                {
                    var elements = new GraphicElementCollection();
                    foreach (var element in layer.Elements)
                    {
                        elements.Add(element);
                    }

                    HandleStateChange(elements, layer.Usage);
                }
            }            
        }

        /// <summary>
        /// Copies the changed elements to all following subsets, only when a view exists, then
        /// stores them in ChangedElements. A null or empty collection changes nothing, including
        /// ChangedElements.
        /// </summary>
        public void HandleStateChange(GraphicElementCollection changedElements, string hostLayerUsage)
        {
            if ((changedElements != null) && 
                (changedElements.Count > 0))
            {
                if (View != null)
                {
                    this.SubsetOverlayViewModel.CopyElementsToAllNextSubsets(changedElements, false, hostLayerUsage);
                }

                this.ChangedElements = changedElements;
            }
        }

        /// <summary>
        /// Forwards with no host layer usage.
        /// </summary>
        public void HandleStateChange(GraphicElementCollection changedElements)
        {
            HandleStateChange(changedElements, null);
        }

        /// <summary>
        /// Sets a public property by name through reflection, then repeats the same assignment in
        /// all following subsets. A null element, or a name with no matching public property, does
        /// nothing.
        /// </summary>
        public void SetElementProperty(GraphicElement element, string propertyName, object propertyValue, GraphicLayer hostLayer)
        {
            if (element != null)
            {
                Type elementType = element.GetType();
                PropertyInfo propertyInfo = elementType.GetProperty(propertyName);
                if (propertyInfo != null)
                {
                    // If the value cannot be assigned to the property's type, SetValue throws
                    // before the subsets are touched.
                    propertyInfo.SetValue(element, propertyValue, null);

                    // Without a host layer the subsets receive an empty usage string rather than
                    // null.
                    string hostLayerUsage = (hostLayer != null) ? hostLayer.Usage : string.Empty;
                    this.SubsetOverlayViewModel.SetElementPropertyInAllNextSubsets(element, propertyName, propertyValue, hostLayerUsage);
                }                
            }
        }

        public void SetElementProperty(GraphicElement element, string propertyName, object propertyValue)
        {
            SetElementProperty(element, propertyName, propertyValue, null);
        }

        /// <summary>
        /// The public RestoreElement and RestoreElements overloads only forward to the virtual Core
        /// methods, so derived classes change behaviour by overriding the Core versions.
        /// </summary>
        public void RestoreElement(GraphicElement element)
        {
            RestoreElementCore(element);
        }

        public void RestoreElement(GraphicElement element, string graphicLayerUsage)
        {
            RestoreElementCore(element, graphicLayerUsage);
        }

        public void RestoreElement(GraphicLayer hostLayer, GraphicElement element)
        {
            RestoreElementCore(hostLayer, element);
        }

        public void RestoreElements(GraphicElementCollection elements, string graphicLayerUsage)
        {
            RestoreElementsCore(elements, graphicLayerUsage);
        }

        public void RestoreElements(GraphicLayer hostLayer, GraphicElementCollection elements)
        {
            RestoreElementsCore(hostLayer, elements);
        }

        /// <summary>
        /// Forwards to InitStartPointCore, which leaves the point unchanged here.
        /// </summary>
        public void InitStartPoint(ref Point startPoint)
        {
            InitStartPointCore(ref startPoint);
        }

        /// <summary>
        /// Subscribes weakEventHandler to property changes of both the view and its DisplaySetting.
        /// Skipped when either the view or weakEventHandler is null.
        /// </summary>
        public void RegisterViewPropertyChangedEvents(CyriTix.ViewModels.ImageViewModel view)
        {
            if ((view != null) && (weakEventHandler != null))
            {
                weakEventHandler.RegisterToViewPropertyChangedEvents(view);

                weakEventHandler.RegisterToDisplaySettingPropertyChangedEvents(view.DisplaySetting);
                if (view == View)
                {
                    lastDisplaySetting = view.DisplaySetting;
                }
            }
        }

        /// <summary>
        /// Mirrors the registration: removes both subscriptions under the same null checks.
        /// </summary>
        public void UnregisterViewPropertyChangedEvents(CyriTix.ViewModels.ImageViewModel view)
        {
            if ((view != null) && (weakEventHandler != null))
            {
                weakEventHandler.UnregisterFromViewPropertyChangedEvents(view);

                weakEventHandler.UnregisterFromDisplaySettingPropertyChangedEvents(view.DisplaySetting);
            }
        }

        public void RegisterLayersPropertyChangedEvents(GraphicLayerCollection newLayers)
        {
            if (newLayers != null)
            {
                // Removing before adding keeps exactly one handler attached, even if the same
                // collection is registered twice.
                newLayers.CollectionChanged -= OnLayersCollectionChanged;
                newLayers.CollectionChanged += OnLayersCollectionChanged;

                // Each layer's elements are subscribed as well, through
                // RegisterLayerElementsPropertyChangedEvents.
                foreach (GraphicLayer layer in newLayers)
                {
                    RegisterLayerElementsPropertyChangedEvents(layer);
                }
            }

            // The manipulator subscription is refreshed even when newLayers is null.
            if (this.graphicManipulator != null)
            {
                graphicManipulator.PropertyChanged -= OnGraphicManipulatorPropertyChanged;
                graphicManipulator.PropertyChanged += OnGraphicManipulatorPropertyChanged;
            }
        }

        public void UnregisterLayersPropertyChangedEvents(GraphicLayerCollection newLayers)
        {
            // Detaches the collection handler and each layer's element handlers, the reverse of
            // RegisterLayersPropertyChangedEvents.
            if (newLayers != null)
            {
                newLayers.CollectionChanged -= OnLayersCollectionChanged;

                foreach (GraphicLayer layer in newLayers)
                {
                    UnregisterLayerElementsPropertyChangedEvents(layer);
                }
            }

            if (this.graphicManipulator != null)
            {
                graphicManipulator.PropertyChanged -= OnGraphicManipulatorPropertyChanged;
            }
        }

        /// <summary>
        /// Collects every element, across all layers, that shares the given element's GroupId,
        /// including the element itself when it sits in a layer. A null element or a negative
        /// GroupId yields an empty collection.
        /// </summary>
        public GraphicElementCollection FindSameGroupElements(GraphicElement element)
        {
            var findedElements = new GraphicElementCollection();

            if ((element != null) && (element.GroupId >= 0))
            {
                foreach (var layer in Layers)
                {
                    foreach (var graphicElement in layer.Elements)
                    {
                        // The Contains check stops an element held in several layers from being
                        // added twice.
                        if ((graphicElement.GroupId == element.GroupId) &&
                            (!findedElements.Contains(graphicElement)))
                        {
                            findedElements.Add(graphicElement);
                        }
                    }
                }
            }

            return findedElements;
        }

        /// <summary>
        /// Makes the layer holding the first locatable selected element the active layer. Does
        /// nothing when automatic setting is off or the selection is null or empty.
        /// </summary>
        public void SetActiveLayerFromSelection(GraphicElementCollection selectedElements, bool isActiveLayerAutomaticSet)
        {
            if (isActiveLayerAutomaticSet == false)
            {
                return;
            }

            if ((selectedElements != null) && (selectedElements.Count > 0))
            {
                bool layerFinded;

                // take the active layer from the selection: these elements should always be in the same layer
                foreach (var graphicElement in selectedElements)
                {
                    // An element found in no layer is skipped and the next is tried. ActiveLayer
                    // stays unchanged if none is found.
                    layerFinded = false;
                    foreach (var layer in Layers)
                    {
                        if (layer.Elements.Contains(graphicElement))
                        {
                            ActiveLayer = layer;
                            layerFinded = true;
                            break;
                        }
                    }
                    if (layerFinded)
                    {
                        break;
                    }
                }
            }
        }

        public void SetActiveLayerFromSelection(GraphicElementCollection selectedElements)
        {
            SetActiveLayerFromSelection(selectedElements, true);
        }

        public void ResyncPropertiesFromSelection()
        {
            try
            {
                // The flag is set around the resync, and the finally block clears it even if the
                // resync throws.
                lockSelectionPropertyUpdate = true;

                ResyncPropertiesFromSelection(selectedElements);
            }
            finally
            {
                lockSelectionPropertyUpdate = false;
            }
        }

        /// <summary>
        /// Looks up the usage by the element's Category, and returns null for a null element.
        /// </summary>
        public string GetGraphicLayerUsage(GraphicElement element)
        {
            if (element == null)
            {
                return null;
            }

            return GetGraphicLayerUsage(element.Category);
        }

        /// <summary>
        /// A category is accepted only if it is an available measurement category. When the active
        /// layer is chosen by hand, the active layer's usage must also appear in the category's
        /// usage list.
        /// </summary>
        public bool ActiveLayerAvailableElementsContains(string category)
        {
                        
            if (!IsMeasurementCategoryAvailable(category))
            {
                return false;
            }

            if (IsActiveLayerAutomaticSet == false)
            {

                // The usage list is bar-delimited, so wrapping the usage in bars matches whole
                // entries only. For example, |Draw| is not found in |Drawing|Text|.
                if (GetGraphicLayerUsages(category).Contains("|" + ActiveLayer.Usage + "|"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // With automatic layer selection, any available category is accepted without a layer
            // check.
            return true;            
        }

        /// <summary>
        /// Builds a bar-delimited list of every layer usage key whose category list contains the
        /// given category. For example, a category listed under keys A and B gives |A|B|, and one
        /// listed nowhere gives a single bar.
        /// </summary>
        public string GetGraphicLayerUsages(string elementCategory)
        {
            if (string.IsNullOrEmpty(elementCategory))
            {
                return null;
            }

            var layerUsage = "|";

            foreach (string key in this.layerShapeCategoryDir.Keys)
            {
                foreach (MetadataListItem item in this.layerShapeCategoryDir[key])
                {
                    if (item.Value as string == elementCategory)
                    {
                        layerUsage = layerUsage + key + "|";
                        // One match per key is enough, so the inner loop stops at the first.
                        break;
                    }
                }
            }

            return layerUsage;
        }

        /// <summary>
        /// Raises change notifications for each scale-dependent property so bindings read them
        /// again.
        /// </summary>
        internal void SendScalingPropertiesChanged()
        {
            OnPropertyChanged("ScaleUnit");
            OnPropertyChanged("ActiveCenterX");
            OnPropertyChanged("ActiveCenterY");
            OnPropertyChanged("ActiveWidth");
            OnPropertyChanged("ActiveHeight");
            OnPropertyChanged("MaxWidth");
            OnPropertyChanged("MaxHeight");
            OnPropertyChanged("MaxX");
            OnPropertyChanged("MinX");
            OnPropertyChanged("MaxY");
            OnPropertyChanged("MinY");
        }

        /// <summary>
        /// Turns an element's property change into notifications for the matching Active
        /// properties. Moves and resizes arrive under the names of the MoveXY and Resize edit
        /// flags.
        /// </summary>
        protected void SelectedElementsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rotation")
            {
                OnPropertyChanged("ActiveRotation");
            }
            else if ((e.PropertyName == GraphicEditFlags.MoveXY.ToString()) ||
                     (e.PropertyName == GraphicEditFlags.Resize.ToString()))
            {
                OnPropertyChanged("ActiveCenterX");
                OnPropertyChanged("ActiveCenterY");
                OnPropertyChanged("ActiveWidth");
                OnPropertyChanged("ActiveHeight");
                OnPropertyChanged("ActiveRotation");
            }
            else if ((e.PropertyName == "HorizontalAlignment") ||
                     (e.PropertyName == "VerticalAlignment"))
            {
                // The alignment fields are taken from the sender only when it is a GraphicElement.
                // The resync runs in either case.
                GraphicElement element = sender as GraphicElement;
                if (element != null)
                {    
                    horizontalAlignment = element.HorizontalAlignment;
                    verticalAlignment = element.VerticalAlignment;
                }

                ResyncPropertiesFromSelection();
            }
            else if (e.PropertyName == "TextPosition")
            {
                ResyncPropertiesFromSelection();
            }
        }

        /// <summary>
        /// Replaces the layer set when the new collection differs from both the merged and the raw
        /// stored layers, or when the merged layers lack some of the new layers. Otherwise nothing
        /// happens.
        /// </summary>
        protected virtual void SetLayers(GraphicLayerCollection newLayers)
        {
            if (((layers != newLayers) && (variableLayers != newLayers)) ||
                ((layers != null) && !layers.ContainsAll(newLayers)))
            {
                // OnLayersChanged is skipped when the previous raw layers already contain all the
                // new ones. The Layers property change is raised either way.
                bool raiseLayersChanged = ((variableLayers == null) || (!variableLayers.ContainsAll(newLayers)));

                // The raw collection is kept in variableLayers. The exposed layers field holds its
                // merge with the fixed layers.
                variableLayers = newLayers;

                // Handlers come off the old merged collection before it is replaced, so the old
                // layers stop reporting into this view model.
                UnregisterLayersPropertyChangedEvents(layers);

                // Pass the current layers to the old layers event argument
                OldLayers = this.Layers;

                layers = MergeWithFixedLayers(newLayers);

                RegisterLayersPropertyChangedEvents(layers);

                if (raiseLayersChanged)
                {
                    OnLayersChanged();
                }

                OnPropertyChanged("Layers");
            }
        }

        /// <summary>
        /// Adds an element to the active layer. When shape selection is kept and the layer is
        /// chosen automatically, the active layer first switches to the element's category usage.
        /// </summary>
        protected virtual void AddElementCore(GraphicElement element)
        {
            if (element != null)
            {
                if (IsShapeSelectionKept && IsActiveLayerAutomaticSet)
                {
                    SetActiveLayer(GetGraphicLayerUsage(element));
                }

                AddElementCore(element, ActiveLayer.Usage);
            }
        }

        /// <summary>
        /// Picks a host layer, applies subset bounds and scaling to the element, then adds it.
        /// </summary>
        protected virtual void AddElementCore(GraphicElement element, string graphicLayerUsage)
        {
            if (element != null)
            {
                if (IsShapeSelectionKept)
                {
                    SetActiveLayer(graphicLayerUsage);
                }

                // Contains is a substring test, so the active layer is reused whenever its usage
                // includes the requested one. Otherwise EnsureLayer supplies the layer.
                GraphicLayer hostLayer = ActiveLayer.Usage.Contains(graphicLayerUsage) ? ActiveLayer : Layers.EnsureLayer(graphicLayerUsage);
                
                SubsetOverlayOperation.SetSubsetBounds(this, hostLayer, element);
                if (View != null)
                {
                    GraphicsHelper.UpdateScaling(element, View.Scaling);
                    element.QueryNewRenderOnViewportChange(View.Viewport, View.Viewport);
                }

                // Adding last means the collection-changed handler sees an element whose bounds
                // and scaling are already set.
                hostLayer.Elements.Add(element);
            }
        }

        /// <summary>
        /// Adds the element, lets InitStartPoint adjust the start point, then initialises the
        /// element from it. The ref parameter hands the adjusted point back to the caller.
        /// </summary>
        protected virtual void AddElementCore(GraphicElement element, ref Point startPoint)
        {
            if (element != null)
            {
                AddElementCore(element);

                InitStartPoint(ref startPoint);

                element.Init(startPoint);
            }
        }

        /// <summary>
        /// A grid element never enters a layer; it becomes the grid view model's element instead.
        /// Any other element is restored into the active layer unless already there, then copied to
        /// all following subsets.
        /// </summary>
        protected virtual void RestoreElementCore(GraphicElement element)
        {
            if (element != null)
            {
				if (element is GridGraphics)
				{
					this.GridViewModel.GridElement = element as GridGraphics;
					return;
				}
				else if (!ActiveLayer.Elements.Contains(element))
                {
                    GraphicsHelper.UpdateScaling(element, View.Scaling);

                    SubsetOverlayOperation.SetSubsetBounds(this, ActiveLayer, element);
                    ActiveLayer.Elements.Add(element);
                    this.SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, true, ActiveLayer.Usage);
                }
            }
        }

        protected virtual void RestoreElementCore(GraphicElement element, string graphicLayerUsage)
        {
            // A null or empty usage restores nothing. Otherwise the host layer is chosen as in
            // AddElementCore.
            if (string.IsNullOrEmpty(graphicLayerUsage) == false)
            {
                GraphicLayer hostLayer = ActiveLayer.Usage.Contains(graphicLayerUsage) ? ActiveLayer : Layers.EnsureLayer(graphicLayerUsage);

                RestoreElementCore(hostLayer, element);
            }
        }

        protected virtual void RestoreElementCore(GraphicLayer hostLayer, GraphicElement element)
        {
			// The grid check runs before the null checks. An element already in the host layer is
			// not added or copied again.
			if (element is GridGraphics)
			{
				this.GridViewModel.GridElement = element as GridGraphics;
				return;
			}
			else if ((hostLayer != null) &&
                (element != null) &&
                (!hostLayer.Elements.Contains(element)))
            {
                GraphicsHelper.UpdateScaling(element, View.Scaling);

                SubsetOverlayOperation.SetSubsetBounds(this, hostLayer, element);
                hostLayer.Elements.Add(element);
                this.SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, true, hostLayer.Usage);
            }
        }

        /// <summary>
        /// Removes the elements from the subsets first, then removes each one still found in a
        /// layer.
        /// </summary>
        protected virtual void RemoveElementsCore(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                this.SubsetOverlayViewModel.RemoveElements(elements, null);

				// Iterates over an array copy, so changes to the passed collection during removal
				// do not affect the loop.
				GraphicElement[] elementsArray = new GraphicElement[elements.Count];
				elements.CopyTo(elementsArray, 0);

				for(int i = 0; i < elementsArray.Length; i++)
                {
					if (FindGraphicElement(elementsArray[i]) != null)
                    {
						RemoveElement(elementsArray[i]);
					}
                }
            }
        }

        /// <summary>
        /// Removes the elements held by the host layer, after removing them from the subsets under
        /// that layer's usage. Both flags are suppressed for the batch and raised again just before
        /// the last element, so only the last removal runs with them on. They are also set after
        /// the loop, which covers an empty collection.
        /// </summary>
        protected virtual void RemoveElementsCore(GraphicLayer hostLayer, GraphicElementCollection elements)
        {
            if ((hostLayer != null) && (elements != null))
            {
                this.SubsetOverlayViewModel.RemoveElements(elements, hostLayer.Usage);

				GraphicElement[] elementsArray = new GraphicElement[elements.Count];
				elements.CopyTo(elementsArray, 0);

				IsMeasureStopped = true;
                SelectedElementsUpdateEnabled = false;
				for (int i = 0; i < elementsArray.Length; i++)
                {
					if (i == (elementsArray.Length - 1))
                    {
					    IsMeasureStopped = false;
                        SelectedElementsUpdateEnabled = true;
                    }

					var element = elementsArray[i];
                    if (hostLayer.Elements.Contains(element))
                    {
                        // The element leaves the host layer first, then RemoveElement is called
                        // for it.
                        hostLayer.Elements.Remove(element);
                        RemoveElement(element);
                    }
                }
                IsMeasureStopped = false;
                SelectedElementsUpdateEnabled = true;
            }
        }

        /// <summary>
        /// Restores elements into the host layer. An element whose ClassId is already used there
        /// gets a fresh one, and restored groups then get new group ids. Measurement stays stopped
        /// until the last element.
        /// </summary>
        protected virtual void RestoreElementsCore(GraphicLayer hostLayer, GraphicElementCollection elements)
        {
            if ((hostLayer != null) && (elements != null))
            {
                IsMeasureStopped = true;
                List<int> oldGroupIds = new List<int>();
                for (int i = 0; i < elements.Count; i++)
                {
                    if (i == (elements.Count - 1))
                    {
                        IsMeasureStopped = false;
                    }

                    var element = elements[i];
                    if (!hostLayer.Elements.Contains(element))
                    {
                        var elementsWithClassId = hostLayer.Elements.FindElements(element.ClassId);

                        if (elementsWithClassId.Count > 0)
                        {
                            // A new instance of the same category supplies the fresh ClassId.
                            var newElement = GraphicElementManager.CreateInstance(element.Category);

                            element.ClassId = newElement.ClassId;
                        }

                        // Each distinct non-negative group id among the restored elements is
                        // recorded once.
                        if (element.GroupId >= 0 &&
                            !oldGroupIds.Contains(element.GroupId))
                        {
                            oldGroupIds.Add(element.GroupId);
                        }

                        RestoreElement(hostLayer, element);
                    }
                }
                IsMeasureStopped = false;

                // restore correct group IDs
                if (oldGroupIds.Count > 0)
                {
                    Dictionary<int, int> groupIdReplaceContainer = new Dictionary<int, int>();

                    foreach (int groupId in oldGroupIds)
                    {
                        // Each old id maps to the next value of the shared static groupCounter.
                        // For example, old ids 3 and 7 with the counter at 12 become 12 and 13,
                        // leaving the counter at 14.
                        groupIdReplaceContainer[groupId] = LayersViewModel.groupCounter++;
                    }

                    for (int i = 0; i < elements.Count; i++)
                    {
                        var element = elements[i];
                        // Every element whose group id was recorded takes its mapped id.
                        if (groupIdReplaceContainer.ContainsKey(element.GroupId))
                        {
                            element.GroupId = groupIdReplaceContainer[element.GroupId];
                        }
                    }
                    if(groupIdReplaceContainer.Count > 0)
                    {
                        IsGrouped = !IsGrouped;
                    }
                }
            }
        }

        protected virtual void RestoreElementsCore(GraphicElementCollection elements, string graphicLayerUsage)
        {
            // Chooses the host layer by the same substring rule as AddElementCore and restores the
            // elements there.
            GraphicLayer hostLayer = ActiveLayer.Usage.Contains(graphicLayerUsage) ? ActiveLayer : Layers.EnsureLayer(graphicLayerUsage);

            RestoreElementsCore(hostLayer, elements);
        }

        /// <summary>
        /// Removes the element from every layer that contains it.
        /// </summary>
        protected virtual void RemoveElementCore(GraphicElement element)
        {
            if (element != null)
            {
                for (int i = 0; i < Layers.Count; i++)
                {
                    GraphicLayer layer = Layers[i];

                    if (layer.Elements.Contains(element))
                    {
                        layer.Elements.Remove(element);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the point as it is. Derived classes can override this to move the start point
        /// before elements are initialised from it.
        /// </summary>
        protected virtual void InitStartPointCore(ref Point startPoint)
        {
        }

        /// <summary>
        /// Reacts to a change in a layer's element collection. Only Add and Remove have per-element
        /// handling; every action then goes through renumbering and notifications.
        /// </summary>
        protected virtual void OnElementCollectionChangedCore(object sender, NotifyCollectionChangedEventArgs e)
        {
            TimingSection elementCollectionChangedTimingSection = null;
            // Timing is measured only when measurement tracing is on.
            if (TraceSettings.Measurement)
            {
                elementCollectionChangedTimingSection = new TimingSection(this, 100, "OnElementCollectionChangedCore");
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems != null)
                        {
                            foreach (object newElement in e.NewItems)
                            {
                                GraphicElement element = newElement as GraphicElement;

                                // A data-bound element makes the command refresh data-bound
                                // elements from the current image accessor.
                                if ((View != null) &&
                                    !string.IsNullOrEmpty(element.DataSource))
                                {
                                    this.Command.UpdateDataBoundElements(View.CurrentImageAccessor);
                                }

                                // Scaling is applied on add only while NewGraphicElementDrawn is
                                // set.
                                if ((View != null) &&
                                    this.NewGraphicElementDrawn)
                                {
                                    GraphicsHelper.UpdateScaling(element, View.Scaling);
                                }

								if (element is GridGraphics)
								{
									this.GridViewModel.GridElement = element as GridGraphics;
								}

                                // Removing before adding keeps one subscription per element, even
                                // if it is added again.
                                element.PropertyChanged -= OnGraphicElementPropertyChanged;
                                element.PropertyChanged += OnGraphicElementPropertyChanged;
                            }
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        if (e.OldItems != null)
                        {
                            foreach (object oldElement in e.OldItems)
                            {
                                GraphicElement element = oldElement as GraphicElement;

                                // A removed element is unsubscribed and uninitialised, and its
                                // manipulator entry is dropped by element Id.
                                element.PropertyChanged -= OnGraphicElementPropertyChanged;

                                element.Uninitialize();

								if (element is GridGraphics)
								{
									this.GridViewModel.GridElement = null;
								}

                                if (activeGraphicManipulatorDictionary.ContainsKey(element.Id))
                                {
                                    activeGraphicManipulatorDictionary.Remove(element.Id);
                                }
                            }
                        }

                        break;
                    }
            }

            bool elementDisplayIdChanged = false;
           

            // When display ids follow the order, each element of the changed collection is
            // numbered 1, 2, 3 in order. For example, after the second of three elements is
            // removed, the remaining ids 1 and 3 become 1 and 2.
            if (IsDisplayIdAdaptedOnReordering())
            {
                int minDisplayId = 1;
                var graphicElementCollection = sender as GraphicElementCollection;

                foreach (var graphicElement in graphicElementCollection)
                {
                    if (graphicElement.DisplayId != minDisplayId)
                    {
                        graphicElement.DisplayId = minDisplayId;
                        elementDisplayIdChanged = true;

                        // Only elements that show their id are marked modified, but every
                        // renumbered element is synced to all subsets.
                        if (graphicElement.IsDisplayIdVisible)
                        {
                            graphicElement.SetModified();
                        }

                        SubsetOverlayViewModel.SetElementPropertyInAllSubsets(graphicElement, "DisplayId", graphicElement.DisplayId, null);
                    }

                    minDisplayId++;
                }
            }
            // The ElementDisplayId notification is held back while measurement is stopped.
            if (!IsMeasureStopped)
            {
                if (elementDisplayIdChanged)
                {
                    OnPropertyChanged("ElementDisplayId");
                }                
            }

            // The Add and Remove notifications are raised regardless of IsMeasureStopped.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                OnPropertyChanged("ElementsCollectionAdd");
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                OnPropertyChanged("ElementsCollectionRemove");
            }

            if (elementCollectionChangedTimingSection != null)
            {
                elementCollectionChangedTimingSection.Stop();
            }
        }

        #endregion
    }
}
