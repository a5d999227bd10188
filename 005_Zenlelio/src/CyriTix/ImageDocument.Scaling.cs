using Zenlelio.Micro.Document;

namespace CyriTix
{
    public partial class ImageDocument
    {
        /// <summary>
        /// Gets the scaling (pixel sizes per dimension) kept in the document metadata.
        /// </summary>
        public Scaling GetScaling()
        {
            return this.Metadata.Scaling;
        }
    }
}
