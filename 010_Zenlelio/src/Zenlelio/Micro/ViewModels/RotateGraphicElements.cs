/*
 * Sets the rotation of a fixed group of graphic elements to one of two stored angles as an
 * undoable step. Init copies the elements and files those held by layers without creation flags
 * into cache layers by usage. Execute writes newAngle and Undo writes oldAngle to every element.
 * Both then pass the cache layers to the view model's HandleStateChange and raise a change notice
 * for SelectedElements.
 */
using System.Windows;
using System.Windows.Controls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Undo/redo  support for rotate graphic elements
    /// </summary>
    public class RotateGraphicElements : IUnRedoCommand
    {
        private object target;
        /// <summary>
        /// Own copy of the elements, so later changes to the caller's collection do not change what
        /// is rotated.
        /// </summary>
        private GraphicElementCollection cachedElements;
        /// <summary>
        /// One value for all elements: Undo gives every element this angle, even if their angles
        /// differed before the rotation.
        /// </summary>
        private double oldAngle;
        private double newAngle;
        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();

        public RotateGraphicElements(object target, GraphicElementCollection elements, double oldAngle, double newAngle)
        {
            this.target = target;
            this.oldAngle = oldAngle;
            this.newAngle = newAngle;
            
            Init(elements);
        }

        #region IUnRedoCommand Members

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute() 
        {
            if (cachedElements != null )
            {
                GraphicElementCollection currentScalerCollection = new GraphicElementCollection();
                foreach (GraphicElement element in cachedElements)
                {
                    // Absolute angles rather than a delta, so running Execute twice gives the same
                    // result.
                    element.Rotation = newAngle;
                }

                var layersViewModel = target as LayersViewModel;
                if (layersViewModel != null)
                {
                    // Only elements from layers without creation flags are in cachedLayers; other
                    // elements are rotated but not passed here.
                    layersViewModel.HandleStateChange(cachedLayers);
                    layersViewModel.RaisePropertyChanged("SelectedElements");
                }
            }
        }

        
        /// <summary>
        /// Undoes the command.
        /// </summary>
        public void Undo() 
        {
            if (cachedElements != null)
            {
                foreach (GraphicElement element in cachedElements)
                {
                    element.Rotation = oldAngle;
                }

                var layersViewModel = target as LayersViewModel;
                if (layersViewModel != null)
                {
                    layersViewModel.HandleStateChange(cachedLayers);
                    layersViewModel.RaisePropertyChanged("SelectedElements");
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes necessary data
        /// </summary>
        private void Init(GraphicElementCollection elements)
        {
            // With null elements cachedElements stays null, and Execute and Undo do nothing.
            if (elements != null)
            {
                cachedElements = new GraphicElementCollection();
                foreach (GraphicElement element in elements)
                {
                    cachedElements.Add(element);
                }

                // Try to store the current graphic elements in separated layers
                LayersViewModel layersViewModel = target as LayersViewModel;
                if (layersViewModel != null)
                {
                    // Cache the all graphic elements excepting the overlay and the generate-image graphic elements
                    foreach (var cachedLayer in layersViewModel.Layers)
                    {
                        // Layers with any CreationMask flag are skipped; EnsureLayer puts elements
                        // from live layers of equal usage into one cache layer.
                        if ((cachedLayer.LayerFlags & GraphicLayerFlags.CreationMask) == 0)
                        {
                            foreach (GraphicElement element in elements)
                            {
                                if (cachedLayer.Elements.Contains(element))
                                {
                                    GraphicLayer graphicLayer = cachedLayers.EnsureLayer(cachedLayer.Usage);
                                    graphicLayer.Elements.Add(element);
                                }
                            }
                        }
                    }
                }
            }
        }
       
    }
}
