/*
 * A pixel node holding its coordinates, an accumulated TotalCost, a UsedAsMin flag, a DownLink and
 * one outgoing Link per neighbour slot.
 */
namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class LinkedPixel
    {
        public const int NEIGHBORHOOD = 8;
        private Link[] links;
        public const double M2D3PI = 0.21220658719539642;

        public LinkedPixel()
        {
        }

        public LinkedPixel(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public double TotalCost { get; set; }

        public bool UsedAsMin { get; set; }

        public Link[] Links
        {
            get
            {
                // Built on first read as eight links, each sourced from this pixel with no
                // destination, so all start invalid; Links[i] in the loop re-enters this getter,
                // which returns the field at once because it is already assigned.
                if (links == null)
                {
                    links = new Link[NEIGHBORHOOD];
                    for (int i = 0; i < links.Length; i++)
                    {
                        links[i] = new Link();
                        Links[i].SourcePixel = this;
                    }
                }
                return links;
            }
        }

        public Link DownLink { get; set; }
    }
}
