namespace CyriTix
{
    public partial class ImageDocument
    {
        private CustomStorage customStorage;

        /// <summary>
        /// Gets the document's custom storage: named items (measurement records, ROI storages) kept
        /// with the image. Created on first access.
        /// </summary>
        public CustomStorage CustomStorage
        {
            get { return customStorage ?? (customStorage = new CustomStorage()); }
        }
    }
}
