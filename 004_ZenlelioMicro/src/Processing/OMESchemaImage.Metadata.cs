/*
 * Fills the OME Image node from the document's metadata: the acquisition date is written only
 * together with its Specified flag, so that the serializer emits it.
 */
namespace Zenlelio.Micro.Processing
{
    internal partial class OMESchemaImage
    {
        public void SetAcquiredDate(System.DateTime acquiredDate)
        {
            this.AcquiredDate = acquiredDate;
            this.AcquiredDateSpecified = true;
        }
    }
}
