/*
 * Wraps a graphic layer collection in an XML document type with its own type name and file
 * extension. A static import builds a fresh document and fills it from a file.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    public class GraphicLayerCollectionDocument : XmlSerializableDocument<GraphicLayerCollection>
    {
        public const string DocumentTypeName = "Graphic Elements";
        public const string DefaultFileExtension = ".czgel";

        public GraphicLayerCollectionDocument()
            : base(DocumentTypeName)
        {
        }

        public GraphicLayerCollectionDocument(GraphicLayerCollection graphicLayers)
            : base(DocumentTypeName, graphicLayers)
        {
        }

        public override string FileExtension
        {
            get
            {
                return DefaultFileExtension;
            }
        }

        [CanBeNull]
        public static GraphicLayerCollectionDocument Import([NotNull] string targetPath)
        {
            // Returns null rather than a partly filled document when ImportCore reports that the
            // file could not be imported.
            var result = new GraphicLayerCollectionDocument();
            if (!result.ImportCore(targetPath))
            {
                return null;
            }
            return result;
        }
    }
}
