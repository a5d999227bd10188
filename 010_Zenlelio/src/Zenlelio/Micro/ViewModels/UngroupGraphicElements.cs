/*
 * Clears the group id of a set of graphic elements as an undoable step. Init copies the elements
 * and snapshots each one's GroupId. When the target is a LayersViewModel, it also records the
 * first non-volatile layer holding each element. Execute writes -1 and Undo writes back the
 * snapshot. For an element with a recorded layer the write goes through SetElementProperty with
 * that layer; otherwise the property is set on the element directly.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Ungroup graphic elements. It support undo/redo.
    /// Objects that are in a group are setting the same GroupID property
    /// </summary>
    public class UngroupGraphicElements : IUnRedoCommand
    {
        private object target;
        private GraphicElementCollection cachedElements;
        /// <summary>
        /// GroupIds as they were at construction; Undo restores exactly these, whatever changed in
        /// between.
        /// </summary>
        private Dictionary<GraphicElement, int> cachedGroupIds;
        private Dictionary<GraphicElement, GraphicLayer> layersReference;  //gets the layers that might be effected by the ungroup operation

        /// <summary>
        /// Initializes a new instance of the <see cref="UngroupGraphicElements"/> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public UngroupGraphicElements(object target, GraphicElementCollection elements)
        {
            this.target = target;
            this.Init(elements);
        }

        #region IUnRedoCommand Members

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            LayersViewModel layersViewModel = target as LayersViewModel;
            if (this.cachedElements != null)
            {
                foreach (GraphicElement element in this.cachedElements)
                {
                    // Elements found only in volatile layers, and all elements when the target is
                    // not a LayersViewModel, fall to the direct assignment.
                    if (layersViewModel != null && layersReference != null && layersReference.ContainsKey(element))
                    {
                            layersViewModel.SetElementProperty(element, "GroupId", -1, layersReference[element]);
                    }
                    else
                        element.GroupId = -1;
                }
            }
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public void Undo()
        {
            LayersViewModel layersViewModel = target as LayersViewModel;
            if (this.cachedElements != null && this.cachedGroupIds != null)
            {
                foreach (GraphicElement element in this.cachedElements)
                {
                    if (layersViewModel != null && layersReference != null && layersReference.ContainsKey(element))
                    {
                        // Every cached element has a key here because Init filled both from the
                        // same loop.
                        layersViewModel.SetElementProperty(element, "GroupId", cachedGroupIds[element], layersReference[element]);
                    }
                    else
                        element.GroupId = cachedGroupIds[element];
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes necessary data
        /// </summary>
        private void Init(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                this.cachedElements = new GraphicElementCollection();
                this.cachedGroupIds = new Dictionary<GraphicElement, int>();

                // A duplicate element appears twice in cachedElements, but the indexer overwrites
                // its snapshot with the same value instead of throwing.
                foreach (GraphicElement element in elements)
                {
                    this.cachedElements.Add(element);
                    this.cachedGroupIds[element] = element.GroupId;
                }

                LayersViewModel layersViewModel = target as LayersViewModel;
                var layers = layersViewModel != null ? layersViewModel.Layers : null;

                if (layersViewModel != null && layers != null)
                {
                    layersReference = new Dictionary<GraphicElement, GraphicLayer>();

                    foreach (var element in elements)
                    {
                        for (int i = 0; i < layers.Count; ++i)
                        {
                            // Every layer is checked, but only the first match is kept, so an
                            // element in several layers is updated through the lowest-indexed
                            // non-volatile one.
                            if ((layers[i].LayerFlags & GraphicLayerFlags.Volatile) == 0 && layers[i].Elements.Contains(element))
                            {
                                if (!layersReference.ContainsKey(element))
                                    layersReference.Add(element, layers[i]);
                            }
                        }
                    }
                }
            }
        }
    }
}
