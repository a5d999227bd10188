// Stand-in for the device host's DeviceFactory: builds a new client device object for a component id - through the parts' IDeviceFactoryExtension plug-ins first, else as the device class named after the component's kind (its id without the "MTB" prefix and the number, e.g. MTBLaserBeamCombiner2: LaserBeamCombiner, else the longest class name it ends with: BeamCombiner), else of the class of the microscope's device at that place.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices
{
    public static class DeviceFactory
    {
        private static Dictionary<string, Type> deviceTypesByName;

        /// <summary>
        /// A new, not yet connected device for the component; null when no class is known for it
        /// or an extension prohibits its creation.
        /// </summary>
        public static Device CreateInstance(ComponentId componentId)
        {
            if (componentId == null)
            {
                return null;
            }

            var extensions = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(IDeviceFactoryExtension));
            if (extensions != null)
            {
                foreach (TypeInformation information in extensions.Values)
                {
                    var extension = information.CreateInstance() as IDeviceFactoryExtension;
                    if (extension == null)
                    {
                        continue;
                    }

                    if (extension.IsCreationProhibited(componentId))
                    {
                        return null;
                    }

                    Device device = extension.CreateInstance(componentId);
                    if (device != null)
                    {
                        return device;
                    }
                }
            }

            string primary = componentId.Primary ?? string.Empty;
            Type type = FindDeviceType(primary.StartsWith("MTB", StringComparison.Ordinal) ? primary.Substring(3) : primary);
            if (type == null)
            {
                Device existing = Microscope.Instance.GetDeviceByLocation(primary);
                type = existing != null ? existing.GetType() : null;
            }

            return type == null ? null : Create(type, componentId);
        }

        /// <summary>
        /// The class named as the component, or as its kind without the number, or else the class
        /// with the longest name that the kind ends with; null when there is none.
        /// </summary>
        private static Type FindDeviceType(string name)
        {
            Dictionary<string, Type> types = GetDeviceTypesByName();
            Type type;
            if (types.TryGetValue(name, out type))
            {
                return type;
            }

            // The host's short names of the reflected/transmitted light path (RLShutter, RLExtFilterChanger, TL...)
            // name the classes in full (ReflectedLightShutter, ReflectedLightExternalFilterChanger, TransmittedLight...).
            // The VivaTome's own devices (ElnerioSD62FilterChanger...) name the VivaTome classes (VivaTomeFilterChanger...).
            string full = name.StartsWith("RL", StringComparison.Ordinal) ? "ReflectedLight" + name.Substring(2)
                : name.StartsWith("TL", StringComparison.Ordinal) ? "TransmittedLight" + name.Substring(2)
                : name.StartsWith("ElnerioSD62", StringComparison.Ordinal) ? "VivaTome" + name.Substring("ElnerioSD62".Length) : name;
            if (full.StartsWith("ReflectedLightExt", StringComparison.Ordinal) && !full.StartsWith("ReflectedLightExternal", StringComparison.Ordinal))
            {
                full = "ReflectedLightExternal" + full.Substring("ReflectedLightExt".Length);
            }

            if (full != name && types.TryGetValue(full, out type))
            {
                return type;
            }

            string kind = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (types.TryGetValue(kind, out type))
            {
                return type;
            }

            string suffix = types.Keys.Where(k => kind.Length > k.Length && kind.EndsWith(k, StringComparison.Ordinal)).OrderByDescending(k => k.Length).FirstOrDefault();
            return suffix != null ? types[suffix] : null;
        }

        /// <summary>
        /// The types of the device assembly that load; where the runtime lacks an assembly that
        /// some types need (WPF on Mono), the others.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return typeof(Device).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }

        private static bool IsDeviceClass(Type type)
        {
            try
            {
                return !type.IsAbstract && typeof(Device).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static Device Create(Type type, ComponentId componentId)
        {
            if (type.GetConstructor(new[] { typeof(ComponentId) }) != null)
            {
                return (Device)Activator.CreateInstance(type, componentId);
            }

            return type.GetConstructor(Type.EmptyTypes) != null ? (Device)Activator.CreateInstance(type) : null;
        }

        private static Dictionary<string, Type> GetDeviceTypesByName()
        {
            if (deviceTypesByName == null)
            {
                var types = new Dictionary<string, Type>(StringComparer.Ordinal);
                // Where two namespaces hold a class of the same name, the stand's (Mtb) and the
                // compound devices' come first.
                string[] order = { "Zenlelio.Micro.Devices.Mtb", "Zenlelio.Micro.Devices.Compounds", "Zenlelio.Micro.Devices" };
                foreach (Type type in LoadableTypes()
                    .Where(t => t.Namespace != null && t.Namespace.StartsWith("Zenlelio.Micro.Devices", StringComparison.Ordinal) && IsDeviceClass(t))
                    .OrderBy(t => Array.IndexOf(order, t.Namespace) < 0 ? order.Length : Array.IndexOf(order, t.Namespace)))
                {
                    if (!types.ContainsKey(type.Name))
                    {
                        types.Add(type.Name, type);
                    }
                }

                deviceTypesByName = types;
            }

            return deviceTypesByName;
        }
    }
}
