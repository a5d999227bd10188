/*
 * Holds one weighted connection from SourcePixel to DestPixel; a new Link has no destination, so
 * IsValid stays false until DestPixel is set.
 */
namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class Link
    {
        public Link()
        {
        }

        public LinkedPixel SourcePixel { get; set; }

        public LinkedPixel DestPixel { get; set; }

        public double Cost { get; set; }

        public bool IsValid
        {
            get
            {
                return null != DestPixel;
            }
        }
    }
}
