// Stand-in for the device host's configuration of the whole microscope: the kind of stand and its beam paths by name ("TransmittedLightPath", "ReflectedLightPath", "ObservationPath").
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices
{
    public class MicroscopeConfiguration : DeviceConfiguration
    {
        public MicroscopeConfiguration()
        {
            Stand = StandCharacteristic.Standard;
            BeamPaths = new Dictionary<string, BeamPathNode>();
        }

        public StandCharacteristic Stand { get; set; }

        public Dictionary<string, BeamPathNode> BeamPaths { get; private set; }

        /// <summary>
        /// The component ids of the devices the configuration describes.
        /// </summary>
        public ObservableCollection<ComponentId> Devices { get; set; }

        /// <summary>
        /// Adds the stand and the beam paths (each a tree of component ids) to the stored description.
        /// </summary>
        public override void LoadFromXml(IXStorage st)
        {
            base.LoadFromXml(st);
            StandCharacteristic stand;
            Stand = System.Enum.TryParse(st.GetElementValue("Stand", string.Empty), out stand) ? stand : StandCharacteristic.Standard;
            BeamPaths.Clear();
            IXStorage paths = st.GetElement("BeamPaths");
            if (paths != null)
            {
                foreach (IXStorage path in paths.GetElements("BeamPath"))
                {
                    BeamPaths[path.GetAttributeValue("Name", string.Empty)] = LoadNode(path.GetElement("Node"));
                }
            }
        }

        public override void SaveToXml(IXStorage st)
        {
            base.SaveToXml(st);
            st.SetElementValue("Stand", Stand.ToString());
            IXStorage paths = st.AddElement("BeamPaths");
            foreach (KeyValuePair<string, BeamPathNode> path in BeamPaths)
            {
                IXStorage pathStorage = paths.AddElement("BeamPath");
                pathStorage.SetAttributeValue("Name", path.Key);
                if (path.Value != null)
                {
                    SaveNode(pathStorage.AddElement("Node"), path.Value);
                }
            }
        }

        private static BeamPathNode LoadNode(IXStorage st)
        {
            if (st == null)
            {
                return null;
            }

            BeamPathNode node = new BeamPathNode(st.GetAttributeValue("Name", string.Empty));
            foreach (IXStorage successor in st.GetElements("Node"))
            {
                node.Successors.Add(LoadNode(successor));
            }

            return node;
        }

        private static void SaveNode(IXStorage st, BeamPathNode node)
        {
            st.SetAttributeValue("Name", node.Name);
            foreach (BeamPathNode successor in node.Successors)
            {
                SaveNode(st.AddElement("Node"), successor);
            }
        }
    }
}
