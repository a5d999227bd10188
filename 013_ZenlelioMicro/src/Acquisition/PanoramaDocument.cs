/*
 * An image document typed and named "Panorama" that tracks no modifications and can never be
 * saved, because both save checks return false.
 */
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    public class PanoramaDocument : ImageDocument
    {
        public PanoramaDocument()
            : base()
        {
            SetDocumentType("Panorama");
            IsModifiedHandlingEnabled = false;
            Name = "Panorama";
        }

        protected override bool CanSaveCore()
        {
            return false;
        }

        protected override bool CanSaveAsyncCore()
        {
            return false;
        }
    }
}
