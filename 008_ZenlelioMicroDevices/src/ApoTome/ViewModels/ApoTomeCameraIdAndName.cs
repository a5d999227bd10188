/*
 * Pairs a camera's component id with its display name; the processing view model lists these pairs
 * and matches the selection by id.
 */
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Devices.ApoTome.ViewModels
{
    public struct ApoTomeCameraIdAndName
    {
        public ApoTomeCameraIdAndName(string id, string name)
            : this()
        {
            ComponentId = id;
            Name = name;
        }

        public string Name { get; private set; }
        public string ComponentId { get; private set; }
    }
}
