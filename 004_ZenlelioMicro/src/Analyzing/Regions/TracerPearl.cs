/*
 * Arc end node: Next links the ring of open arcs and Compl points to the other end of the same
 * chain; the node also holds child labels and cracks.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerPearl
    {
        public TracerPearl Next
        {
            get;
            set;
        }

        public TracerPearl Compl
        {
            get;
            set;
        }

        public TracerChild Children
        {
            get;
            set;
        }

        public TracerCrack Cracks
        {
            get;
            set;
        }
    }
}
