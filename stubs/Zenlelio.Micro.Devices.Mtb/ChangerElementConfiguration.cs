// Stand-in for the device host's description of one changer element (an objective, a filter cube...): its position on the changer and its names.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ChangerElementConfiguration
    {
        public ChangerElementConfiguration()
        {
            Name = string.Empty;
            UniqueName = string.Empty;
            Uid = string.Empty;
            IsMounted = true;
        }

        public ChangerElementConfiguration(int position, string uniqueName, string name)
        {
            Position = position;
            UniqueName = uniqueName;
            Name = name;
            Uid = string.Empty;
            IsMounted = true;
        }

        /// <summary>
        /// Position on the changer, counted from 1.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Name that identifies the element; the changer's position name.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Name shown to the user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Catalog identifier of the element's kind, e.g. "Objective." and the order number.
        /// </summary>
        public string Uid { get; set; }

        public ChangerElementType Type { get; set; }

        /// <summary>
        /// False for a position that carries no element.
        /// </summary>
        public bool IsMounted { get; set; }
    }
}
