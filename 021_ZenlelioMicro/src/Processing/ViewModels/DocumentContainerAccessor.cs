/*
 * Finds the viewer that shows a given image and returns the graphic elements selected in that
 * viewer's overlay. GetSelectedGraphicElementsInCurrentView matches the image against the open
 * document containers by name and takes the viewer of that container's current view item. It
 * fetches the viewer's overlay by reflection, either through a GetOverlay method called with true
 * or through an Overlay property. The overlay then goes to GetSelectedGraphicElementsFromOverlay,
 * which reads its SelectedElements property by reflection. Any step that finds nothing ends in
 * null rather than an exception.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// Provides access to the graphic elements selected in the viewers of open documents.
	/// </summary>
	public class DocumentContainerAccessor : IDocumentContainerAccessor
	{
		/// <inheritDoc/>
		public GraphicElementCollection GetSelectedGraphicElementsInCurrentView (ImageDocument referenceImage)
		{
            // Return if  ApplicationContext is not available
            if (ApplicationContext.Current == null)
            {
                // This check comes before the argument check, so with no application context a
                // null image returns null instead of throwing.
                return null;
            }

            // Argument checks
			if (referenceImage == null) {
				throw new ArgumentNullException ("referenceImage");
			}

            // Get document container with the same image in it
            DocumentContainer referenceContainer = null;
            foreach(DocumentContainer container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                // Matching is by document name, not by reference, and the first container whose
                // document has the same name wins.
                if (referenceImage.Name == container.Document.Name)
                {
                    referenceContainer = container;
                    break;
                }
            }

            // Get current view
            ViewerBase currentViewer = null;
            // Only the viewer of the container's current view item is used; other views of the
            // same document are ignored.
            if(null != referenceContainer)   currentViewer = referenceContainer.ViewInfos.CurrentItem.Viewer;
            if (currentViewer == null) {
				return null;
			}

            // Get overlay from viewer
            Object currentOverlay = null;
            // The viewer type is only known at run time, so the overlay is looked up by
            // reflection, and a GetOverlay method takes precedence over an Overlay property.
            MethodInfo methodGetOverlay = currentViewer.GetType().GetMethod("GetOverlay");
            if (methodGetOverlay != null)
            {
                currentOverlay = methodGetOverlay.Invoke(currentViewer, new Object[] { true });
            }
            else
            {
                PropertyInfo propOverlay = currentViewer.GetType().GetProperty("Overlay");
                if (propOverlay != null)
                {
                    currentOverlay = propOverlay.GetValue(currentViewer, null);
                }
            }

            // Return graphic elements
            return this.GetSelectedGraphicElementsFromOverlay(currentOverlay);
		}

        /// <inheritDoc/>
        public GraphicElementCollection GetSelectedGraphicElementsFromOverlay(Object overlay)
        {
            // Argument checks
            if (null != overlay)
            {
                // Get graphic elements from overlay object
                PropertyInfo propertyGraphicElements = overlay.GetType().GetProperty("SelectedElements");
                if (propertyGraphicElements != null)
                {
                    // Returns null when the property value is not a GraphicElementCollection.
                    return propertyGraphicElements.GetValue(overlay, null) as GraphicElementCollection;
                }
            }

            return null;
        }
	}
}
