/*
 * Swaps one set of graphic elements for another on the view model's layers as an undoable step.
 * The constructor keeps only the real difference, so elements present in both sets are left alone.
 * Removed elements are grouped into private cache layers, each tied by a dictionary to the live
 * layer that held them. When they all come from one layer, the added elements are cached against
 * that same live layer, otherwise under the active layer's usage. Execute removes the cached old
 * elements and restores the new ones through the view model, and Undo does the reverse in mirrored
 * order.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    ///     Replaces graphic elements in a collection with others elements(like Rectagle-Rectangle, Rectangle-RichTextGraphics, etc)
    ///     It supports undo/redo operations.
    /// </summary>
    public class ReplaceGraphicElements : IUnRedoCommand
    {
        /// <summary>
        /// Only a LayersViewModel target has effect; with any other object Execute, Undo and the
        /// caching in Init do nothing.
        /// </summary>
        private object target;

        //the old graphic elements
        private GraphicElementCollection oldElements;

        //the new graphic elements
        private GraphicElementCollection newElements;

        //layer with the old graphic elements
        private GraphicLayerCollection cachedOldLayers = new GraphicLayerCollection();

        //layer with the new graphic elements
        private GraphicLayerCollection cachedNewLayers = new GraphicLayerCollection();

        /// <summary>
        /// Dictionary between the one layer from the second parameter of the constructor 
        /// and the new created layers that contains the old graphic elements
        /// </summary>
        private Dictionary<GraphicLayer, GraphicLayer> oldLayersReference = new Dictionary<GraphicLayer, GraphicLayer>();
        
        /// <summary>
        /// Dictionary between the layers that contains the old(deleted) graphic elements 
        /// and the new created layers that contains the new graphic elements
        /// </summary>
        private Dictionary<GraphicLayer, GraphicLayer> newLayersReference = new Dictionary<GraphicLayer, GraphicLayer>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceGraphicElements"/> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public ReplaceGraphicElements(object target, GraphicElementCollection oldElements, GraphicElementCollection newElements)
        {
            this.target = target;
            // Init runs in the constructor, so the layer holding each old element is read at
            // construction time, before Execute removes it.
            Init(oldElements, newElements);                
        }


        #region IUnRedoCommand Members

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute() 
        {
            // Get the viewmodel that owns the Add/Remove methods through which
            // we can access/manipulate the layers and images
            LayersViewModel layersViewModel = target as LayersViewModel;
            if (layersViewModel != null)
            {
                // Remove old elements
                foreach (GraphicLayer graphicLayer in cachedOldLayers)
                {
                    //check if the layer already exists
                    if (oldLayersReference.ContainsKey(graphicLayer))
                    {
                        // Removes from the live layer the cache layer maps to; the overload
                        // without a layer handles cache layers that have no recorded live layer.
                        layersViewModel.RemoveElements(oldLayersReference[graphicLayer], graphicLayer.Elements);
                    }
                    else
                    {
                        layersViewModel.RemoveElements(graphicLayer.Elements);
                    }
                }

                //add new elements
                foreach (GraphicLayer graphicLayer in cachedNewLayers)
                {
                    //check if the layer already exists
                    if (newLayersReference.ContainsKey(graphicLayer))
                    {
                        // New elements go into the live layer the old ones left.
                        layersViewModel.RestoreElements(newLayersReference[graphicLayer], graphicLayer.Elements);
                    }
                    else
                    {
                        // Without a mapped layer, the cache layer's usage tells the view model
                        // where to restore.
                        layersViewModel.RestoreElements(graphicLayer.Elements, graphicLayer.Usage);
                    }
                }
            }
        }
       

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public void Undo()
        {
            LayersViewModel layersViewModel = target as LayersViewModel;
            // Removes the new elements first and then restores the old ones, the reverse of
            // Execute, so each old element returns to the layer it was in before Execute.
            if (layersViewModel != null)
            {
                // Remove the new elements
                foreach (GraphicLayer graphicLayer in cachedNewLayers)
                {
                    //check if the layer already exists
                    if (newLayersReference.ContainsKey(graphicLayer))
                    {
                        layersViewModel.RemoveElements(newLayersReference[graphicLayer], graphicLayer.Elements);
                    }
                    else
                    {
                        layersViewModel.RemoveElements(graphicLayer.Elements);
                    }
                }

                // Restore the old elements
                foreach (GraphicLayer graphicLayer in cachedOldLayers)
                {
                    //check if the layer already exists
                    if (oldLayersReference.ContainsKey(graphicLayer))
                    {
                        layersViewModel.RestoreElements(oldLayersReference[graphicLayer], graphicLayer.Elements);
                    }
                    else
                    {
                        layersViewModel.RestoreElements(graphicLayer.Elements, graphicLayer.Usage);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes necessary data
        /// </summary>
        private void Init(GraphicElementCollection oldElements, GraphicElementCollection newElements)
        {
            // Fresh collections hold the difference, so the caller's collections are never
            // changed.
            this.oldElements = new GraphicElementCollection();
            this.newElements = new GraphicElementCollection();

            // Find the addedElements(present in the second argument, but not present in the first argument)
            // and removedElements(present in the first argument, buy not present in the second argument)
            // and update the collections
            if (oldElements != null)
            {
                // Difference example: old {A, B} and new {B, C} give oldElements {A} and
                // newElements {C}; B stays where it is.
                foreach (GraphicElement graphicElement in oldElements)
                {
                    // newElements can be NULL, it means that we are removing the graphic elements
                    if (newElements == null || !newElements.Contains(graphicElement))
                    {
                        this.oldElements.Add(graphicElement);
                    }
                }
            }

            if (newElements != null)
            {
                foreach (GraphicElement graphicElement in newElements)
                {
                    // oldElements can be NULL, it means that we are adding the graphic elements
                    if (oldElements == null || !oldElements.Contains(graphicElement))
                    {
                        this.newElements.Add(graphicElement);
                    }
                }
            }

            // Groups the removed elements by the live layer that holds them.
            CacheElements(this.oldElements, cachedOldLayers, oldLayersReference);
            // When all removed elements came from exactly one layer, the new elements get a cache
            // layer of that usage mapped to the same live layer, so the replacement happens in
            // place.
            if (cachedOldLayers.Count == 1)
            {
                //we will only replace in one layer but we will add graphic elements to the layers where the new graphic elements should be added
                GraphicLayer graphicLayer = cachedNewLayers.EnsureLayer(cachedOldLayers[0].Usage);
                newLayersReference.Add(graphicLayer, oldLayersReference[cachedOldLayers[0]]);
                foreach (var element in this.newElements)
                {
                    graphicLayer.Elements.Add(element);
                }
            }
            else if (target is LayersViewModel layersViewModel)
            {
                // No old elements, or old ones from several layers: the new elements get an
                // unmapped cache layer of the active layer's usage, which Execute restores by usage.
                GraphicLayer graphicLayer = cachedNewLayers.EnsureLayer(layersViewModel.ActiveLayer.Usage);
                foreach (var element in this.newElements)
                {
                    graphicLayer.Elements.Add(element);
                }
            }
        }

        /// <summary>
        /// Separate the graphic elements in layers and save them into the given dictionary
        /// </summary>
        /// <param name="elements">Graphic elements that will be stored into cachedLayers parameter</param>
        /// <param name="cachedLayers">Output parameter, graphic layers with the given graphic elements</param>
        /// <param name="layersReference">Output parameter, contains the layer as key and the all graphic layers from ViewModel as value</param>
        private void CacheElements(GraphicElementCollection elements, GraphicLayerCollection cachedLayers, Dictionary<GraphicLayer, GraphicLayer> layersReference)
        {
            // Get the viewmodel that owns the Add/Remove methods through which
            // we can access/manipulate the layers and images
            LayersViewModel layersViewModel = target as LayersViewModel;
            // Nothing is cached unless the target is a LayersViewModel and both output containers
            // exist.
            if (layersViewModel != null && cachedLayers != null && layersReference != null)
            {
                var layers = layersViewModel.Layers;

                if (elements != null && layers != null)
                {
                    for (int i = 0; i < layers.Count; ++i)
                    {
                        // Layers flagged GenerateImage are skipped, so their elements are never
                        // cached or removed by this command.
                        if ((layers[i].LayerFlags & GraphicLayerFlags.GenerateImage) == 0)
                        {
                            // Try to cache the overlay graphics element collection
                            string usage = "cachedLayer_" + i;
                            // Cache layers are named after the live layer's index: elements found
                            // in layers[2] go to "cachedLayer_2", and an element held by two
                            // layers is cached in both.
                            GraphicLayer cachedLayer = null;
                            foreach (var element in elements)
                            {
                                if (layers[i].Elements.Contains(element))
                                {
                                    // FindName returns the cache layer made for an earlier element
                                    // of this same live layer, so each live layer gets one cache
                                    // layer.
                                    cachedLayer = cachedLayers.FindName(usage);
                                    if (cachedLayer == null)
                                    {
                                        cachedLayer = new GraphicLayer(usage);
                                        cachedLayers.Add(cachedLayer);
                                    }
                                    cachedLayer.Elements.Add(element);
                                }
                            }
                            // Only live layers that held at least one element are recorded in
                            // layersReference.
                            if (cachedLayer != null)
                            {
                                layersReference.Add(cachedLayer, layers[i]);
                            }
                        }
                    }
                }
            }
        }
    }
}
