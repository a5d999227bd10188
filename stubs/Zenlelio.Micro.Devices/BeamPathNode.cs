// Stand-in for the device host's beam path node: one component on a beam path of the microscope configuration, with the components that follow it.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class BeamPathNode
    {
        public BeamPathNode(string name)
        {
            Name = name;
            Successors = new List<BeamPathNode>();
        }

        /// <summary>
        /// Component id of the node's device.
        /// </summary>
        public string Name { get; private set; }

        public List<BeamPathNode> Successors { get; private set; }

        /// <summary>
        /// As below, for the component id written as text.
        /// </summary>
        public BeamPathNode FindSuccessor(string componentId)
        {
            return FindSuccessor(ComponentId.FromString(componentId));
        }

        /// <summary>
        /// The node of a component in this node's tree (this node included), null when the
        /// component is not on it.
        /// </summary>
        public BeamPathNode FindSuccessor(ComponentId componentId)
        {
            if (componentId == null)
            {
                return null;
            }

            if (Name == componentId.Id || Name == componentId.Primary)
            {
                return this;
            }

            foreach (BeamPathNode successor in Successors)
            {
                BeamPathNode found = successor.FindSuccessor(componentId);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// True when <paramref name="node"/> lies after this node on the path.
        /// </summary>
        public bool IsSuccessor(BeamPathNode node)
        {
            foreach (BeamPathNode successor in Successors)
            {
                if (successor == node || successor.IsSuccessor(node))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The component ids of this node and of every node after it on the path.
        /// </summary>
        public List<string> CollectSuccessors()
        {
            List<string> names = new List<string> { Name };
            foreach (BeamPathNode successor in Successors)
            {
                names.AddRange(successor.CollectSuccessors());
            }

            return names;
        }

        /// <summary>
        /// The component ids of the component's node and of every node after it on the path; empty when the
        /// component is not on it.
        /// </summary>
        public List<string> CollectSuccessors(string componentId)
        {
            BeamPathNode node = FindSuccessor(componentId);
            return node == null ? new List<string>() : node.CollectSuccessors();
        }
    }
}
