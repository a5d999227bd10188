/*
 * Copies the view model's selection, taken when the command is built, to the clipboard as XML
 * under a fixed root name. Undo does nothing because copying leaves the drawing unchanged.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class CopyGraphicElements : IUnRedoCommand
    {
        private const string OverlayXmlRootName = "GraphicElementCollection";

        private object target;
        private GraphicElementCollection cachedElements = new GraphicElementCollection();

        public CopyGraphicElements(object target)
        {
            this.target = target;
            Init();
        }

        public void Execute()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (viewModel != null)
            {
                IXStorage elementStorage = new XStorage(OverlayXmlRootName);
                elementStorage.SaveElementData(cachedElements);
                string xmlString = elementStorage.ToString();
                // The whole selection is stored as one text string, so a paste must parse this XML
                // form.
                Clipboard.SetText(xmlString);
            }
        }

        public void Undo()
        {
        }

        private void Init()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            // With no target view model or no selection, cachedElements stays empty and Execute
            // puts an empty collection on the clipboard.
            if (viewModel != null && viewModel.SelectedElements != null)
            {
                cachedElements = viewModel.SelectedElements;
            }
        }
    }
}
