// Stand-in for the device host's microscope: the one stand with its devices, found by location (the primary component id). It starts as a plain motorized stand (stage, focus, objective turret, reflector and optovar changers) linked along the observation path; Register adds further devices.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices
{
    public sealed class Microscope : IDeviceManager, INotifyPropertyChanged
    {
        private static readonly object InstanceLock = new object();
        private static Microscope instance;
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>(StringComparer.Ordinal);

        private Microscope()
        {
            Configuration = new MicroscopeConfiguration { Name = "Microscope", UniqueName = "Microscope", Model = "Simulated stand" };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static Microscope Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (instance == null)
                    {
                        instance = CreateStand();
                    }

                    return instance;
                }
            }
        }

        public MicroscopeConfiguration Configuration { get; private set; }

        /// <summary>
        /// The stand's name as configured.
        /// </summary>
        public string Name
        {
            get { return Configuration.Name ?? string.Empty; }
        }

        /// <summary>
        /// The stand's own component id (its unique name); a stop of it stops all its devices.
        /// </summary>
        public ComponentId ComponentId
        {
            get { return new ComponentId(Configuration.UniqueName); }
        }

        /// <summary>
        /// The stand answers: at least one of its devices is alive.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                lock (devices)
                {
                    return devices.Values.Any(d => d.IsAlive);
                }
            }
        }

        /// <summary>
        /// Component ids of all devices of the stand.
        /// </summary>
        public IEnumerable<ComponentId> DeviceIds
        {
            get
            {
                lock (devices)
                {
                    return devices.Values.Select(d => d.ComponentId).ToList();
                }
            }
        }

        /// <summary>
        /// Adds a device at the location of its component id, or replaces the one there, and
        /// connects it to the microscope.
        /// </summary>
        public void Register(Device device)
        {
            lock (devices)
            {
                devices[device.ComponentId.Primary] = device;
            }

            device.Connect(this);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceIds"));
        }

        public bool HasDevice(string location)
        {
            return GetDeviceByLocation(location) != null;
        }

        public bool HasDevice(ComponentId componentId)
        {
            return componentId != null && HasDevice(componentId.Primary);
        }

        public bool HasDevice(Type deviceType)
        {
            return deviceType != null && GetDeviceByType(deviceType) != null;
        }

        /// <summary>
        /// The device at the location; callers also name a device by its kind without the host's "MTB"
        /// prefix (VivaTome, ApoTome, IOCard, CSUControl...), as DeviceFactory reads component ids.
        /// </summary>
        public Device GetDeviceByLocation(string location)
        {
            lock (devices)
            {
                Device device;
                return location != null && (devices.TryGetValue(location, out device)
                    || (!location.StartsWith("MTB", StringComparison.Ordinal) && devices.TryGetValue("MTB" + location, out device))) ? device : null;
            }
        }

        public Device GetDeviceById(ComponentId componentId)
        {
            return componentId == null ? null : GetDeviceByLocation(componentId.Primary);
        }

        /// <summary>
        /// The first device of the given type (or derived from it), null when the stand has none.
        /// </summary>
        public Device GetDeviceByType(Type deviceType)
        {
            lock (devices)
            {
                return devices.Values.FirstOrDefault(d => deviceType.IsInstanceOfType(d));
            }
        }

        public Device FindDevice(ComponentId componentId)
        {
            return GetDeviceById(componentId);
        }

        /// <summary>
        /// The devices on the beam paths of <paramref name="configuration"/> from the node of
        /// <paramref name="rootId"/> on (all nodes when it is null), keyed by component id. A
        /// component the stand has no device for comes as a generic device.
        /// </summary>
        public static Dictionary<ComponentId, Device> GetAllDevices(MicroscopeConfiguration configuration, ComponentId rootId)
        {
            var result = new Dictionary<ComponentId, Device>();
            if (configuration == null)
            {
                return result;
            }

            var names = new List<string>();
            foreach (BeamPathNode path in configuration.BeamPaths.Values)
            {
                BeamPathNode root = path == null ? null : rootId == null ? path : path.FindSuccessor(rootId);
                CollectNames(root, names);
            }

            foreach (string name in names)
            {
                Device device = Instance.GetDeviceByLocation(name) ?? new GenericDevice(new ComponentId(name));
                result[device.ComponentId] = device;
            }

            return result;
        }

        private static void CollectNames(BeamPathNode node, List<string> names)
        {
            if (node == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(node.Name) && !names.Contains(node.Name))
            {
                names.Add(node.Name);
            }

            foreach (BeamPathNode successor in node.Successors)
            {
                CollectNames(successor, names);
            }
        }

        private static Microscope CreateStand()
        {
            var microscope = new Microscope();
            var stage = new Stage(ComponentIds.Stage) { Name = "Stage" };
            var focus = new Focus(ComponentIds.Focus) { Name = "Focus" };
            var objectives = CreateChanger(new ObjectiveChanger(ComponentIds.ObjectiveChanger), "Objective", 6);
            var reflectors = CreateChanger(new Changer(ComponentIds.ReflectorChanger), "Reflector", 6);
            var optovars = CreateChanger(new Changer(ComponentIds.OptovarChanger), "Optovar", 3);
            objectives.AddSuccessor(LightPathType.Observation, reflectors);
            reflectors.AddSuccessor(LightPathType.Observation, optovars);
            foreach (Device device in new Device[] { stage, focus, objectives, reflectors, optovars })
            {
                device.Configuration.UniqueName = device.ComponentId.Primary;
                microscope.Register(device);
            }

            return microscope;
        }

        private static T CreateChanger<T>(T changer, string elementName, int count) where T : Changer
        {
            changer.Name = elementName + " Changer";
            for (int position = 1; position <= count; position++)
            {
                changer.Configuration.ChangerElements.Add(new ChangerElementConfiguration(position, elementName + position, elementName + " " + position));
            }

            // A turret always stands at one of its elements.
            changer.Position = 1;
            changer.Apply();

            return changer;
        }
    }
}
