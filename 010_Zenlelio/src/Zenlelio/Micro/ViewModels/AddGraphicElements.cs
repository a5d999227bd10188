/*
 * Undoable command that adds a fixed set of graphic elements to the layer that was active when the
 * command was built. The constructor copies the elements into a cached layer carrying the active
 * layer's name and maps it to that live layer. Execute restores the cached elements into the
 * mapped layer and Undo removes them, so the two can alternate. When target is not a
 * LayersViewModel or no elements are given, nothing is cached and both calls do nothing.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// This class encapsulates adding graphc elements command
    /// Implementaion of the IUnRedoCommand interface to support undo/redo
    /// </summary>
    ///
    public class AddGraphicElements : IUnRedoCommand
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        ///
        /// <param name="target">
        /// The IsViewModel instance on which the command is to be executed on
        /// </param>
        ///
        /// <param name="elements">
        /// The elements to be added to target by Execute
        /// </param>
        ///
        public AddGraphicElements(object target, GraphicElementCollection elements)
        {
            // Kept as object; each call casts it and skips the work when it is not a
            // LayersViewModel.
            this.target = target;

            this.Init(elements);
        }

        #endregion // construction

        #region IUnRedoCommand Members

        /// <summary>
        /// ReExecute the command on same target without Init
        /// </summary>
        ///
        public void Execute()
        {
            LayersViewModel targetViewModel = target as LayersViewModel;

            if (targetViewModel != null)
            {
                // Only layers filled in Init are visited, so every lookup below has a mapping.
                foreach (var cacheLayer in this.cachedLayers)
                {
                    var targetLayer = this.layersReference[cacheLayer];
                    targetViewModel.RestoreElements(targetLayer, cacheLayer.Elements);
                }
            }
        }

        /// <summary>
        /// Erase the effect of this command on target
        /// </summary>
        ///
        public void Undo()
        {
            LayersViewModel targetViewModel = target as LayersViewModel;

            if (targetViewModel != null)
            {
                foreach (var cacheLayer in this.cachedLayers)
                {
                    var targetLayer = this.layersReference[cacheLayer];
                    targetViewModel.RemoveElements(targetLayer, cacheLayer.Elements);
                }
            }
        }

        #endregion // IUnRedoCommand Members

        #region Private methods

        private void Init(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                // Targeting LayersViewModel only
                LayersViewModel targetViewModel = target as LayersViewModel;

                if (targetViewModel != null)
                {
                    // The cached layer is keyed by the active layer's Usage. Elements are added
                    // one by one, so later changes to the passed collection do not change what
                    // Execute and Undo act on.
                    var layer = cachedLayers.EnsureLayer(targetViewModel.ActiveLayer.Usage); // create it if not exist
                    layer.Name = targetViewModel.ActiveLayer.Name;

                    foreach (var element in elements)
                    {
                        layer.Elements.Add(element);
                    }

                    // map layer -> layer
                    this.layersReference = new Dictionary<GraphicLayer, GraphicLayer> ();
                    // Links the cached layer to the live active layer, which Execute and Undo use
                    // as their destination.
                    this.layersReference.Add(layer, targetViewModel.ActiveLayer);
                }
            }
        }

        #endregion // Private methods

        #region Private data members

        private object target;

        // source layers -> target layers
        Dictionary<GraphicLayer, GraphicLayer> layersReference;

        // GraphicLayers added to this command
        // Cache is necessary for undo operation
        GraphicLayerCollection cachedLayers = new GraphicLayerCollection();

        #endregion // Private data members
    }
}
