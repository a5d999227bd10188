/*
 * Pastes graphic elements from clipboard XML onto the image view's layers as an undoable step. The
 * first Execute parses the clipboard text into a private layer kept in cachedLayer, so every later
 * Execute (redo) adds back the same element objects instead of reading the clipboard again. Each
 * element goes to the layer matching its usage. It is then moved into the viewport, nudged away
 * from any same-category element with equal bounds and, for time or focus labels, renumbered. All
 * elements are restored per layer and selected. Undo removes those same elements from every layer
 * in hostLayers and brings back the selection saved by Execute.
 */
using System.Collections.Generic;
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;
using System;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    ///     Adds graphic elements to a graphic layer for paste operation. It supports undo/redo.
    /// </summary>
    public class PasteGraphicElements : IUnRedoCommand
    {
        /// <summary>
        /// Selection saved just before the paste; Undo makes it the selection again.
        /// </summary>
        private GraphicElementCollection cachedSelectedElements = new GraphicElementCollection();
        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();
        private const string OverlayXmlRootName = "GraphicElementCollection";

        /// <summary>
        /// Only a LayersViewModel target does anything; any other object makes Execute and Undo
        /// return without change.
        /// </summary>
        private object target;
        /// <summary>
        /// Clipboard text, read only while cachedLayer is still null.
        /// </summary>
        private string xmlText = null;
        /// <summary>
        /// Holds the pasted elements; once set, Execute skips the clipboard and reuses these
        /// objects, which is what lets Undo remove them and a later Execute add them back.
        /// </summary>
        private GraphicLayer cachedLayer = null;
        /// <summary>
        /// Layers of the view model, captured on the first Execute; Undo removes the pasted
        /// elements from each of them, so Undo needs Execute to have run first.
        /// </summary>
        private GraphicLayerCollection hostLayers = null;

        /// <summary>
        /// Setting this before the first Execute supplies the elements to paste and bypasses
        /// reading and parsing the clipboard.
        /// </summary>
        public GraphicLayer CachedLayer
        {
            set { this.cachedLayer = value; }
        }

        public PasteGraphicElements(object target)
        {
            this.target = target;
        }

        #region IUnRedoCommand Members

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            var layersViewModel = target as LayersViewModel;
            if (layersViewModel != null)
            {
                // Only the first Execute creates and loads the layer; later calls reuse it.
                if (cachedLayer == null)
                {
                    cachedLayer = new GraphicLayer();

                    if (string.IsNullOrEmpty(xmlText))
                        xmlText = Clipboard.GetText();

                    //simple check first - if the text doesn't start with '<' then it is sure not XML
                    if (xmlText.Length > 0 && xmlText[0] != '<')
                        return;

                    // A parse or load error is swallowed; the paste goes on with whatever elements
                    // were loaded before the error, which can be none.
                    try
                    {
                        IXStorage store = XStorage.Parse(xmlText);
                        store.LoadElementData(cachedLayer.Elements);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Captured once, so Undo works on the layer collection seen by the first Execute.
                if (hostLayers == null)
                    hostLayers = layersViewModel.Layers;

                //remove the graphics elements that are not allowed to be added/pasted onto this view (MDI, Quick live image windows where
                //we can create only ROIs)
                GetEnabledElements(cachedLayer.Elements);

                // save the current SelectedElements(for undo-redo operation)
                if (layersViewModel.SelectedElements != null)
                {
                    // The items are copied into a new collection because SelectedElements is
                    // replaced by the pasted elements at the end of Execute.
                    cachedSelectedElements = new GraphicElementCollection();
                    foreach (GraphicElement element in layersViewModel.SelectedElements)
                    {
                        cachedSelectedElements.Add(element);
                    }
                }

                // Groups the pasted elements by target layer so each layer gets a single
                // RestoreElements call.
                Dictionary<GraphicLayer, GraphicElementCollection> targetLayers =
                    new Dictionary<GraphicLayer, GraphicElementCollection>();

                GraphicLayer itemLayer;               
                string usage;

                foreach (GraphicElement element in cachedLayer.Elements)
                {
                    // The usage reported by the view model decides which layer receives the
                    // element.
                    usage = layersViewModel.GetGraphicLayerUsage(element);

                    element.UniqueName = string.Empty;
                    // The active layer is preferred when its usage matches; otherwise EnsureLayer
                    // supplies the layer for that usage, so one paste can fill several layers.
                    itemLayer = layersViewModel.ActiveLayer;
                    if (itemLayer == null || !itemLayer.Usage.Equals(usage))
                    {
                        itemLayer = layersViewModel.Layers.EnsureLayer(usage);
                    }

                    // A layer gets its collection the first time one of its elements is seen.
                    if (targetLayers.ContainsKey(itemLayer) == false)
                        targetLayers[itemLayer] = new GraphicElementCollection();

                    // before placing the element on the original position, check the already overlayed graphic elements
                    GraphicElementCollection allGraphicElements = new GraphicElementCollection();
                    // Collision candidates are the layer's current elements plus the ones already
                    // queued for it in this paste, so two pasted elements with equal bounds are
                    // also spread apart; the Contains checks keep each object once.
                    foreach (GraphicElement currentElement in itemLayer.Elements)
                    {
                        if (!allGraphicElements.Contains(currentElement))
                            allGraphicElements.Add(currentElement);
                    }
                    foreach (GraphicElement currentElement in targetLayers[itemLayer])
                    {
                        if (!allGraphicElements.Contains(currentElement))
                            allGraphicElements.Add(currentElement);
                    }

                    //ensure the elements are in the visible so they can be seen and moved
                    if (element.Bounds.Left < layersViewModel.View.Viewport.Left)
                        element.CenterX += layersViewModel.View.Viewport.Left - element.Bounds.Left;
                    if (element.Bounds.Bottom < layersViewModel.View.Viewport.Top) // we deal with inverted top/bottom(screen coord system)
                        element.CenterY += layersViewModel.View.Viewport.Top - element.Bounds.Top;
                    // Like the left-edge check above, each check shifts the center by the
                    // overshoot; e.g. Viewport.Right 800 and Bounds.Right 850 subtract 50 from
                    // CenterX, so the right edge lands on 800.
                    if (element.Bounds.Right > layersViewModel.View.Viewport.Right)
                        element.CenterX -= element.Bounds.Right - layersViewModel.View.Viewport.Right;
                    if (element.Bounds.Top > layersViewModel.View.Viewport.Bottom)
                        element.CenterY -= element.Bounds.Bottom - layersViewModel.View.Viewport.Bottom;

                    // Up to 100 placement attempts; each scans for a same-category element with
                    // bounds equal within 0.001 and, on a hit, shifts the new element and tries
                    // again.
                    bool addNewElement = false;
                    const int MaxIterations = 100;
                    for (int i = 0; i < MaxIterations; ++i)
                    {
                        addNewElement = false;

                        // Find graphic elements with the same bounds for avoid the drawing with the same offset(rectangle, line, ellipse, angle)
                        foreach (var currentElement in allGraphicElements)
                        {
                            if (currentElement.Category != element.Category)
                                continue;

                            // Empty bounds never count as a match, so such elements are never
                            // shifted.
                            if (!currentElement.Bounds.IsEmpty && !element.Bounds.IsEmpty &&
                                Math.Abs(currentElement.Bounds.X - element.Bounds.X) < 0.001 &&
                                Math.Abs(currentElement.Bounds.Y - element.Bounds.Y) < 0.001 &&
                                Math.Abs(currentElement.Bounds.Width - element.Bounds.Width) < 0.001 &&
                                Math.Abs(currentElement.Bounds.Height - element.Bounds.Height) < 0.001)
                            {
                                // Move the element around some offset and verify if the element reach the viewport boundaries.
                                // If it reaches the bounds, then this elements is placed at the left-top edge of the viewport.
                                // The element is at the same position, if it is not moved at the left-top edge.
                                double offset = layersViewModel.View.Viewport.Width / 50;
                                // The step is a fiftieth of the viewport size, at least 3 units:
                                // width 1000 gives 20, width 100 gives 2, which is raised to 3.
                                if (offset < 3)
                                    offset = 3;

                                element.CenterX += offset;
                                // Passing the right edge wraps the element so its left edge sits
                                // on the viewport's left; the vertical step below wraps to the top
                                // the same way.
                                if (element.Bounds.Right > layersViewModel.View.Viewport.Right)
                                    element.CenterX = layersViewModel.View.Viewport.Left + element.Bounds.Width / 2;

                                offset = layersViewModel.View.Viewport.Height / 50;
                                if (offset < 3)
                                    offset = 3;

                                element.CenterY += offset;
                                if (element.Bounds.Bottom > layersViewModel.View.Viewport.Bottom)
                                    element.CenterY = layersViewModel.View.Viewport.Top + element.Bounds.Height / 2;

                                addNewElement = true;
                                // The scan stops at the first hit because the shifted bounds must
                                // be checked again against every candidate from the start.
                                break;
                            }
                        }

                        // With no collision left, the element joins the candidates so later pasted
                        // elements avoid it. If all 100 tries collide, it keeps its last position
                        // and is still pasted, but is not added here.
                        if (!addNewElement)
                        {
                            allGraphicElements.Add(element);
                            break;
                        }
                    }

                    // check the new FrequentAnnotationsGraphics, if needed (in case of copy-paste from one live image to another)
                    if (element.Category == "FrequentAnnotationsGraphics")
                    {
                        // allGraphicElements already holds this element when it was placed within
                        // the tries; its own index is left out of the maximum.
                        CheckDataSourceIndex(element, allGraphicElements);
                    }

                    targetLayers[itemLayer].Add(element);
                }
                //now add all elements in their respective layers
                foreach (var layer in targetLayers.Keys)
                {
                    // RestoreElements gets each target layer once, with all the elements pasted
                    // into it.
                    layersViewModel.RestoreElements(layer, targetLayers[layer]);
                }

                //we are setting the collection so that the newly added ones become
                //highlighted. This will only work for selectable elements
                layersViewModel.SelectedElements = cachedLayer.Elements;
            }
        }


        /// <summary>
        /// Undoes the command.
        /// </summary>
        public void Undo()
        {
            LayersViewModel layersViewModel = target as LayersViewModel;
            if (layersViewModel != null && hostLayers != null)
            {
                // Removes the pasted objects from every layer in hostLayers, so Undo needs no
                // record of which layer each element went to.
                foreach (var layer in hostLayers)
                {
                    layersViewModel.RemoveElements(layer, cachedLayer.Elements);
                }
                // The selection copied in Execute comes back.
                layersViewModel.SelectedElements = cachedSelectedElements;
            }
        }


        #endregion

        /// <summary>
        /// Remove the elements from the given collection that can't be added
        /// to the associated image view (quick live images, MDIs, etc)
        /// </summary>
        private void GetEnabledElements(GraphicElementCollection elements)
        {
            // Verify if the quick live image window is active. In this case the available 
            // graphic element list is a subset of all available graphic elements
            if (elements == null)
            {
                return;
            }

            LayersViewModel layersViewModel = target as LayersViewModel;
            if (layersViewModel == null)
            {
                return;
            }

            // Filtering applies only when the view is an Image2dViewModel; other views keep every
            // element.
            Image2dViewModel imageViewModel = layersViewModel.View as Image2dViewModel;
            if (imageViewModel == null)
            {
                return;
            }

            // The loop walks a fixed array snapshot while elements are removed from the collection
            // itself.
            GraphicElement[] graphicElements = new GraphicElement[elements.Count];
            elements.CopyTo(graphicElements, 0);
            foreach (GraphicElement currentGraphicElement in graphicElements)
            {
                // Removal is in place, so cachedLayer.Elements loses the disallowed categories for
                // this and every later Execute.
                if (!imageViewModel.CanSetModeDrawOverlay(currentGraphicElement.Category))
                {
                    elements.Remove(currentGraphicElement);
                }
            }
        }

        /// <summary>
        /// Gives a pasted time or focus label the next number for its prefix: it takes the highest
        /// numeric suffix among elements whose DataSource starts with that prefix and adds one.
        /// E.g. with ImageRelativeTime1 and ImageRelativeTime3 present, the label becomes
        /// ImageRelativeTime4 in both Name and DataSource.
        /// </summary>
        private void CheckDataSourceIndex(GraphicElement newElement, GraphicElementCollection destinationAndSourceCollection)
        {
            FrequentAnnotationsGraphics newFrequentAnnotation = newElement as FrequentAnnotationsGraphics;
            if (newFrequentAnnotation != null && newFrequentAnnotation.DataSource != null)
            {
                int descriptionIndex = 0;
                string dataSourceDescription = string.Empty;
                
                // Only these two prefixes are handled; any other DataSource leaves the element
                // unchanged.
                if(newFrequentAnnotation.DataSource.StartsWith("ImageRelativeTime", StringComparison.Ordinal))
                {
                    dataSourceDescription = "ImageRelativeTime";
                }
                else if (newFrequentAnnotation.DataSource.StartsWith("ImageRelFocusPosition", StringComparison.Ordinal))
                {
                    dataSourceDescription = "ImageRelFocusPosition";
                }

                if(!string.IsNullOrEmpty(dataSourceDescription))
                {
                    foreach (GraphicElement currentElement in destinationAndSourceCollection)
                    {
                        if (currentElement != newElement && currentElement.DataSource != null && currentElement.DataSource.StartsWith(dataSourceDescription, StringComparison.Ordinal))
                        {
                            // The text after the prefix must be an integer, since int.Parse throws
                            // on anything else; a bare prefix with no suffix is skipped.
                            string dataSourceDescriptionIndex = currentElement.DataSource.Substring(dataSourceDescription.Length);
                            if (!string.IsNullOrEmpty(dataSourceDescriptionIndex))
                            {
                                int currentDescriptionIndex = int.Parse(dataSourceDescriptionIndex, System.Globalization.CultureInfo.InvariantCulture);
                                if (currentDescriptionIndex > descriptionIndex)
                                {
                                    descriptionIndex = currentDescriptionIndex;
                                }
                            }
                        }
                    }
                    // descriptionIndex starts at 0, so when no element has a numbered suffix the
                    // label gets 1.
                    descriptionIndex++;
                    newFrequentAnnotation.Name = dataSourceDescription + descriptionIndex;
                    newFrequentAnnotation.DataSource = dataSourceDescription + descriptionIndex;

                    LayersViewModel layersViewModel = target as LayersViewModel;
                    if (layersViewModel != null)
                    {
                        // Update the base relative value
                        layersViewModel.SetBaseToRelativeDataSource(newFrequentAnnotation.DataSource);
                    }
                }
            }
        }
    }
}
