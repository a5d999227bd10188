namespace Zenlelio.Micro.Graphics
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Graphics documents (saved sets of graphic elements, such as the bleach ROIs) that are kept as
    /// files in <see cref="Subfolder"/> of the local resources folder.
    /// </summary>
    public class GraphicsDocumentCollection : Collection<GraphicsDocument>
    {
        /// <summary>
        /// The folder below the local resources folder that holds the graphics document files.
        /// </summary>
        public const string Subfolder = "Graphics";
    }
}
