/*
 * Returns selected graphic elements, either those in the current view relative to a reference
 * image document, or those of an overlay passed as a plain object.
 */
namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro.Graphics;
  using CyriTix;

  /// <summary>
  /// Gives access to the selected graphic elements of a document container.
  /// </summary>
  public interface IDocumentContainerAccessor
  {
    GraphicElementCollection GetSelectedGraphicElementsInCurrentView(ImageDocument referenceImage);

    GraphicElementCollection GetSelectedGraphicElementsFromOverlay(object overlay);
  }
}
