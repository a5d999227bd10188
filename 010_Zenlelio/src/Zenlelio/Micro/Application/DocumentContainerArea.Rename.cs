/*
 * Renaming of a document that is open in a container (its file cannot be copied while it is open).
 */
namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainerArea
    {
        /// <summary>
        /// Saves the container's open document under <paramref name="newFileName"/>; from then on the
        /// document stands for that file.
        /// </summary>
        public static void RenameOpenDocument(DocumentContainer container, string newFileName)
        {
            container.Document.SaveAs(newFileName);
        }
    }
}
