/*
 * Moves each element by its own vector on Execute and back by the negated vector on Undo. Init
 * copies the elements and movements. It also gathers the elements that sit in layers not flagged
 * NonMovable into cachedLayers by usage, and reports them to the view model. After each move,
 * NotifyPropertyChanged passes those layers back to the view model. The i-th vector belongs to the
 * i-th element, so both lists must have the same length.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class MoveGraphicElements : IUnRedoCommand
    {
        private object target;
        private VectorCollection cachedMovements;
        private GraphicElementCollection cachedElements;

        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();

        public MoveGraphicElements(object target, GraphicElementCollection elements, VectorCollection movements)
        {
            this.target = target;
            Init(elements, movements);
        }

        public void Execute()
        {
            // If either list is missing or their counts differ, nothing moves and no notification
            // is sent.
            if (cachedElements != null && cachedMovements != null && cachedElements.Count == cachedMovements.Count)
            {
                for (int i = 0; i < cachedElements.Count; i++)
                {
                    cachedElements[i].MoveElement(cachedMovements[i].X, cachedMovements[i].Y);
                }
                NotifyPropertyChanged();
            }
        }

        public void Undo()
        {
            if (cachedElements != null && cachedMovements != null && cachedElements.Count == cachedMovements.Count)
            {
                for (int i = 0; i < cachedElements.Count; i++)
                {
                    cachedElements[i].MoveElement(-cachedMovements[i].X, -cachedMovements[i].Y);
                }
                NotifyPropertyChanged();
            }
        }

        private void NotifyPropertyChanged()
        {
            // An empty element list sends no notification.
            if (cachedElements != null && cachedMovements != null && cachedElements.Count == cachedMovements.Count && cachedElements.Count > 0)
            {
                Vector v = cachedMovements[0];
                for (int i = 1; i < cachedMovements.Count; i++)
                {
                    // A Line notification is raised on the first element only when the vectors
                    // differ. For example, (5,0) and (5,0) raise none, while (5,0) and (0,3) raise
                    // one.
                    if (v != cachedMovements[i])
                    {
                        cachedElements[0].NotifyPropertyChanged(GraphicEditFlags.Line.ToString());
                        break;
                    }
                }

                LayersViewModel viewModel = target as LayersViewModel;
                if (viewModel != null)
                {
                    viewModel.HandleStateChange(cachedLayers);
                }
            }
        }

        private void Init(GraphicElementCollection elements, VectorCollection movements)
        {
            if (elements != null)
            {
                cachedElements = new GraphicElementCollection();
                foreach (var element in elements)
                {
                    cachedElements.Add(element);
                }

                LayersViewModel viewModel = target as LayersViewModel;
                if (viewModel != null)
                {
                    foreach (var layer in viewModel.Layers)
                    {
                        // NonMovable layers are only left out of the reported layers. Their
                        // elements are still moved by Execute and Undo.
                        if ((layer.LayerFlags & GraphicLayerFlags.ElementsNoMove) == GraphicLayerFlags.None)
                        {
                            foreach (var element in elements)
                            {
                                if (layer.Elements.Contains(element))
                                {
                                    GraphicLayer cachedLayer = cachedLayers.EnsureLayer(layer.Usage);
                                    cachedLayer.Elements.Add(element);
                                }
                            }
                        }
                    }
                    // The view model is told about the affected layers as soon as the command is
                    // built, before any move.
                    viewModel.HandleStateChange(cachedLayers);
                }
            }

            // Movements are copied even when elements is null, in which case Execute and Undo do
            // nothing.
            if (movements != null)
            {
                cachedMovements = new VectorCollection();
                foreach (var v in movements)
                {
                    cachedMovements.Add(v);
                }
            }
        }
    }
}
