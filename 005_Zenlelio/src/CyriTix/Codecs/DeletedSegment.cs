/*
 * A segment made of a header alone with the deleted id; reading and writing touch only the 32
 * header bytes.
 */
namespace CyriTix.Codecs
{
    public class DeletedSegment : ZisRawSegment
    {
        public DeletedSegment() : base(SegmentType.Deleted)
        {
            
        }

        public void WriteToStream(System.IO.Stream stream)
        {
            WriteHeader(stream);
        }

        public void ReadFromStream(System.IO.Stream stream)
        {
            ReadHeader(stream);
        }
    }
}
