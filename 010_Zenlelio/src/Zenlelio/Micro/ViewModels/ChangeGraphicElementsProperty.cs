/*
 * Sets one named property on a fixed set of graphic elements and puts the earlier values back on
 * undo. The constructor copies the elements, reads each element's current value by reflection, and
 * links each element to a layer. Execute and Undo then send every change through the view model's
 * SetElementProperty with that layer. Both skip elements the view model refuses and end by
 * reselecting the cached elements. Nothing happens unless the target is a LayersViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class ChangeGraphicElementsProperty : IUnRedoCommand
    {
        private object target;
        private string propertyName;
        private object newValue;

        /// <summary>
        /// Holds one value for each element, in element order, with null where the element lacks
        /// the property. Undo pairs oldValues[i] with cachedElements[i].
        /// </summary>
        private Collection<object> oldValues;
        /// <summary>
        /// Maps each element to the first layer without the Duplicate flag that contains it.
        /// Elements with no entry are changed with a null layer.
        /// </summary>
        private Dictionary<GraphicElement, GraphicLayer> layersReference;

        private GraphicElementCollection cachedElements = new GraphicElementCollection();
        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();

        public ChangeGraphicElementsProperty(object target, GraphicElementCollection elements, string propertyName, object newValue)
        {
            this.target = target;
            this.propertyName = propertyName;
            this.newValue = newValue;

            Init(elements);
        }

        public void Execute()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null)
            {
                for (int i = 0; i < cachedElements.Count; i++)
                {
                    GraphicElement element = cachedElements[i];
                    // Elements the view model will not let change keep their current value, both
                    // here and in Undo.
                    if (viewModel.CanElementAttributeChange(element))
                    {
                        // A null layer here means the element was found in no layer without the
                        // Duplicate flag.
                        GraphicLayer layerReference = layersReference != null && layersReference.ContainsKey(element) ? layersReference[element] : null;
                        viewModel.SetElementProperty(element, propertyName, newValue, layerReference);
                    }
                }
                viewModel.SelectedElements = cachedElements;
            }
        }

        public void Undo()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null)
            {
                for (int i = 0; i < cachedElements.Count; i++)
                {
                    GraphicElement element = cachedElements[i];
                    if (viewModel.CanElementAttributeChange(element))
                    {
                        GraphicLayer layerReference = layersReference != null && layersReference.ContainsKey(element) ? layersReference[element] : null;
                        viewModel.SetElementProperty(element, propertyName, oldValues[i], layerReference);
                    }
                }
                // Assigning null first means the next assignment is a different value, even when
                // SelectedElements already holds this same collection.
                viewModel.SelectedElements = null;
                viewModel.SelectedElements = cachedElements;
            }
        }

        private void Init(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                oldValues = new Collection<object>();
                foreach (var element in elements)
                {
                    cachedElements.Add(element);
                    // Looks the property up on the element's runtime type, so subclasses can
                    // expose properties the base type lacks.
                    PropertyInfo propertyInfo = element.GetType().GetProperty(propertyName);
                    oldValues.Add(propertyInfo != null ? propertyInfo.GetValue(element, null) : null);
                }

                LayersViewModel viewModel = target as LayersViewModel;
                layersReference = new Dictionary<GraphicElement, GraphicLayer>();
                GraphicLayerCollection layers = viewModel != null ? viewModel.Layers : null;
                if (viewModel != null && layers != null)
                {
                    foreach (var element in elements)
                    {
                        for (int i = 0; i < layers.Count; i++)
                        {
                            // Duplicate layers are skipped, and ContainsKey keeps the first match.
                            // For example, an element held by layer 0 (Duplicate), layer 2 and
                            // layer 3 maps to layer 2.
                            if ((layers[i].LayerFlags & GraphicLayerFlags.Duplicate) == GraphicLayerFlags.None
                                && layers[i].Elements.Contains(element)
                                && !layersReference.ContainsKey(element))
                            {
                                layersReference.Add(element, layers[i]);
                            }
                        }
                    }
                }
            }
        }
    }
}
