/*
 * Adds a new element of a given category to the active layer on Execute and removes it again on
 * Undo. Every Execute builds a fresh instance, and cachedElement always holds the most recent one.
 */
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class CreateGraphicElement : IUnRedoCommand
    {
        private object target;
        private string category;

        private GraphicElement cachedElement;

        public CreateGraphicElement(object target, string category)
        {
            this.target = target;
            this.category = category;
        }

        public void Execute()
        {
            Create();
        }

        public void Undo()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Searches every layer because the active layer may have changed since Execute. Only
            // the first layer holding the element loses it.
            foreach (GraphicLayer layer in viewModel.Layers)
            {
                if (layer.Elements.Contains(cachedElement))
                {
                    layer.Elements.Remove(cachedElement);
                    break;
                }
            }
        }

        private void Create()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            // A null or empty category, or a factory returning null, adds nothing and leaves
            // cachedElement unchanged.
            if (viewModel != null && !string.IsNullOrEmpty(category))
            {
                GraphicElement element = GraphicElementManager.CreateInstance(category);
                if (element != null)
                {
                    cachedElement = element;
                    viewModel.ActiveLayer.Elements.Add(element);
                }
            }
        }
    }
}
