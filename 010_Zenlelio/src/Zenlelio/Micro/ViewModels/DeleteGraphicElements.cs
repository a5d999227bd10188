/*
 * Deletes elements from their unlocked host layers and restores them on undo. Init sorts the
 * elements into one temporary layer per host layer and records which real layer each temporary one
 * stands for. Execute removes each group from its host with view-model events frozen, then selects
 * nextSelection. Undo restores each group and reselects the group that belongs to the active
 * layer.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class DeleteGraphicElements : IUnRedoCommand
    {
        private const string OverlayXmlRootName = "GraphicElementCollection";

        private object target;
        /// <summary>
        /// Key is a temporary cached layer and the value is the real host layer its elements came
        /// from.
        /// </summary>
        private Dictionary<GraphicLayer, GraphicLayer> layersReference;
        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();
        /// <summary>
        /// Starts empty, so the shorter constructor leaves nothing selected after the delete.
        /// </summary>
        private GraphicElementCollection nextSelection = new GraphicElementCollection();

        public DeleteGraphicElements(object target, GraphicElementCollection elementsToBeDeleted)
        {
            this.target = target;

            Init(elementsToBeDeleted);
        }

        public DeleteGraphicElements(object target, GraphicElementCollection elementsToBeDeleted, GraphicElementCollection nextSelectedElements)
        {
            this.target = target;

            Init(elementsToBeDeleted);
            // Assigned after Init and taken as given, so a null argument makes Execute set a null
            // selection.
            this.nextSelection = nextSelectedElements;
        }

        public void Execute()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null)
            {
                foreach (GraphicLayer layer in cachedLayers)
                {
                    GraphicLayer hostLayer = layersReference[layer];
                    if (hostLayer != null && layer.Elements != null)
                    {
                        // Events stay frozen only for the span of one removal and are released
                        // after each host layer.
                        viewModel.FreezeEvents(true);
                        viewModel.RemoveElements(hostLayer, layer.Elements);
                        viewModel.FreezeEvents(false);
                    }
                }
                viewModel.SelectedElements = nextSelection;
            }
        }

        public void Undo()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null)
            {
                foreach (GraphicLayer cachedLayer in cachedLayers)
                {
                    GraphicLayer hostLayer = layersReference[cachedLayer];
                    viewModel.RestoreElements(hostLayer, cachedLayer.Elements);
                    // Only elements that came from the active layer become the selection, and the
                    // change is announced explicitly.
                    if (hostLayer == viewModel.ActiveLayer)
                    {
                        viewModel.SelectedElements = cachedLayer.Elements;
                        viewModel.RaisePropertyChanged("SelectedElements");
                    }
                }
            }
        }

        private void Init(GraphicLayerCollection hostLayers, GraphicElementCollection elementsToBeDeleted)
        {
            LayersViewModel viewModel = target as LayersViewModel;
            layersReference = new Dictionary<GraphicLayer, GraphicLayer>();

            if (viewModel != null && hostLayers != null && elementsToBeDeleted != null)
            {
                for (int i = 0; i < hostLayers.Count; i++)
                {
                    // Layers flagged Locked are skipped, so their elements are neither deleted nor
                    // restored.
                    if ((hostLayers[i].LayerFlags & GraphicLayerFlags.Locked) == GraphicLayerFlags.None)
                    {
                        // The name is built from the host index so each host layer gets its own
                        // cached layer. For example, elements A and B in layer 2 both go into
                        // "cachedLayer_2".
                        string cachedLayerName = "cachedLayer_" + i;
                        GraphicLayer cachedLayer = null;
                        foreach (GraphicElement element in elementsToBeDeleted)
                        {
                            if (hostLayers[i].Elements.Contains(element))
                            {
                                cachedLayer = cachedLayers.FindName(cachedLayerName);
                                if (cachedLayer == null)
                                {
                                    cachedLayer = new GraphicLayer(cachedLayerName);
                                    cachedLayers.Add(cachedLayer);
                                }
                                cachedLayer.Elements.Add(element);
                            }
                        }

                        // Host layers holding none of the elements get no cached layer and no
                        // mapping.
                        if (cachedLayer != null)
                        {
                            layersReference.Add(cachedLayer, hostLayers[i]);
                        }
                    }
                }
            }
        }

        private void Init(GraphicElementCollection elementsToBeDeleted)
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null && elementsToBeDeleted != null)
            {
                Init(viewModel.Layers, elementsToBeDeleted);
            }
        }
    }
}
