/*
 * Shows analysis images in the application's document area and closes them again, matching each
 * image to an ImageDocument by name in the "Image" category. ShowImage reuses or creates that
 * document, sizes it to the image, copies the pixels in, makes its container current and signals
 * the change. The remove methods close the documents that have the same names.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Analyzing
{
	public static class AnalyzerDataHelper
	{
        public static void ShowImage(CyriTix.Primitives.Image2d image)
        {
            // A null image does nothing.
            if (image == null)
                return;

            string name;
            DocumentContainerArea area;
            ImageDocument imageDoc;
            ImageAccessorCollection collX;

            name = image.Name;

            area = DocumentContainerArea.Instance;
            imageDoc = area.TryFindItemByName("Image", name) as ImageDocument;
            // A name with no open document gets a new one, so showing the same name twice updates
            // one document instead of opening a second.
            if (imageDoc == null)
            {
                imageDoc = new ImageDocument();
                imageDoc.Name = name;
                area.Add(imageDoc);
            }
            // The document is reinitialized on every call, so a reused one takes the new pixel
            // type and size, for example 512x512 replacing 256x256.
            imageDoc.Initialize(image.PixelType, new SubsetBounds(image.Width, image.Height));


            collX = imageDoc.CreateAccessor().Split2d();
            // If the split yields no plane, the method returns before making the document current
            // or raising its change event.
            if (collX.Count < 1)
                return;

            ImageAccessor accessor;

            accessor = collX[0];
            image.CopyPixelsTo(accessor);

            
            area.CurrentDocumentContainer = area.ContainerFromDocument(imageDoc);


            // Raised last, after the pixels are copied, so views redraw with the new content.
            imageDoc.RaiseDataChanged();
        }

        public static void RemoveShownImage(CyriTix.Primitives.Image2d image)
        {
            DocumentContainerArea area;

            area = DocumentContainerArea.Instance;

            ImageDocument imageDoc;
            imageDoc = area.TryFindItemByName("Image", image.Name) as ImageDocument;
            if (imageDoc != null)
                area.CloseItem(imageDoc);
        }

        public static void RemoveShownImages(AnalysisImage2dCollection images)
        {
            DocumentContainerArea area;

            area = DocumentContainerArea.Instance;

            ImageDocument imageDoc;
            // Images that have no open document are skipped.
            foreach (var imagex in images)
            {
                imageDoc = area.TryFindItemByName("Image", imagex.Name) as ImageDocument;
                if (imageDoc != null)
                    area.CloseItem(imageDoc);
            }
        }
	}
}
