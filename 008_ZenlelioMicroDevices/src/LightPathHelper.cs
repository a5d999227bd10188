/*
 * Routes the light to a device: walks from the device back along each of its light paths and,
 * wherever a changer feeds more than one following device (a camera port or side port changer),
 * moves that changer to the element that leads on towards the device. The n-th successor of a
 * changer is reached through its n-th element (ordered by position). With a parameter group the
 * positions are collected into it, for the caller to apply; without one they are applied at once.
 */
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices
{
    public static class LightPathHelper
    {
        private static readonly LightPathType[] Paths = { LightPathType.Observation, LightPathType.Reflected, LightPathType.Transmitted, LightPathType.Oblique };

        /// <summary>
        /// Sets the light path up to <paramref name="device"/>. <paramref name="successorId"/> is the
        /// id of the device after <paramref name="device"/> that the light is to reach (empty: the
        /// device itself is the target).
        /// </summary>
        public static void RecursiveLightPathSetter(LightPathDevice device, string successorId, ParameterCollectionGroup parameters)
        {
            if (device == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(successorId))
            {
                SelectSuccessor(device as Changer, successorId, parameters);
            }

            foreach (LightPathType path in Paths)
            {
                LightPathDevice predecessor = device.GetLightPath(path).Predecessor;
                if (predecessor != null && predecessor != device && device.ComponentId != null)
                {
                    RecursiveLightPathSetter(predecessor, device.ComponentId.Id, parameters);
                }
            }
        }

        private static void SelectSuccessor(Changer changer, string successorId, ParameterCollectionGroup parameters)
        {
            if (changer == null || changer.Configuration == null)
            {
                return;
            }

            foreach (LightPathType path in Paths)
            {
                var successors = changer.GetLightPath(path).Successors;
                if (successors.Count < 2)
                {
                    continue;
                }

                int index = successors.ToList().FindIndex(s => s.ComponentId != null && string.Equals(s.ComponentId.Id, successorId, StringComparison.Ordinal));
                var elements = changer.Configuration.ChangerElements.OrderBy(e => e.Position).ToList();
                if (index < 0 || index >= elements.Count)
                {
                    continue;
                }

                int position = elements[index].Position;
                if (parameters != null)
                {
                    parameters.OpenById(changer.ComponentId).Open("Position").SetValue(position.ToString(CultureInfo.InvariantCulture));
                }
                else if (changer.ActualPosition != position)
                {
                    changer.Position = position;
                    changer.Apply();
                }

                return;
            }
        }
    }
}
