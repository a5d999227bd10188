/*
 * Builds, once at construction, the laser-module devices and a MicroscopeConfiguration that
 * describes them. First it creates a laser and a beam combiner for each laser line found on either
 * AOTF and gives each a generated configuration. Then it takes the shutter, filter changer, AOTFs
 * and AOTF laser lines from the running microscope. The component ids of these devices drive the
 * reflected and observation beam-path trees. Finally the ids and paths are packed into a new
 * configuration together with the identity fields of the current microscope configuration. Nothing
 * is rebuilt afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    /// <summary>
    ///   Device manager class that provides microscope configuration and devices that are part of the current
    ///   light path. The microscope configuration can be used to create a microscope renderer to get a visual
    ///   representation for the current instrument setup. The device list is needed to create device view models
    ///   required by all UI.
    /// </summary>
    public class LaserModuleDeviceManager
    {
        private List<LightPathDevice> devices;
        /// <summary>
        /// Component ids of devices, in the same order. The beam-path builders test membership in
        /// it, and the same collection object becomes the configuration's Devices.
        /// </summary>
        private ObservableCollection<ComponentId> deviceIds;
        private BeamPathNode transmittedLightPath;
        private BeamPathNode reflectedLightPath;
        private BeamPathNode observationPath;
        private MicroscopeConfiguration microscopeConfiguration;

        public LaserModuleDeviceManager()
        {
            devices = InitDevices();

            deviceIds = new ObservableCollection<ComponentId>();
            foreach (var device in devices)
            {
                deviceIds.Add(device.ComponentId);
            }

            // The path builders read the deviceIds field, so it must be filled before they run.
            transmittedLightPath = InitTransmittedLightPath();
            reflectedLightPath = InitReflectedLightPath();
            observationPath = InitObservationLightPath();

            // Runs last because it needs the ids and all three paths.
            microscopeConfiguration = InitMicroscopeConfiguration(deviceIds, transmittedLightPath,
                reflectedLightPath, observationPath);
        }

        public MicroscopeConfiguration MicroscopeConfiguration
        {
            get { return microscopeConfiguration; }
        }

        public List<LightPathDevice> Devices
        {
            get { return devices; }
        }

        private List<LightPathDevice> InitDevices()
        {
            List<LightPathDevice> newList = new List<LightPathDevice>();

            // Without a running microscope the list stays empty. Both built paths then hold only
            // the shutter node, and the configuration carries no identity fields.
            if (Microscope.Instance == null)
            {
                return newList;
            }

            // Laser lines 1-6 + beam combiner
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine1, ComponentIds.AOTF2LaserLine1,
                ComponentIds.Laser1, ComponentIds.LaserBeamCombiner1, newList);
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine2, ComponentIds.AOTF2LaserLine2,
                ComponentIds.Laser2, ComponentIds.LaserBeamCombiner2, newList);
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine3, ComponentIds.AOTF2LaserLine3,
                ComponentIds.Laser3, ComponentIds.LaserBeamCombiner3, newList);
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine4, ComponentIds.AOTF2LaserLine4,
                ComponentIds.Laser4, ComponentIds.LaserBeamCombiner4, newList);
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine5, ComponentIds.AOTF2LaserLine5,
                ComponentIds.Laser5, ComponentIds.LaserBeamCombiner5, newList);
            InitLaserAndBeamCombiner(ComponentIds.AOTF1LaserLine6, ComponentIds.AOTF2LaserLine6,
                ComponentIds.Laser6, ComponentIds.LaserBeamCombiner6, newList);

            // Shutter, filter changer, AOTF
            List<ComponentId> otherDeviceIds = new List<ComponentId> {
                ComponentIds.LaserModuleShutter,
                ComponentIds.LaserModuleFilterChanger,
                ComponentIds.AOTF1, ComponentIds.AOTF2,
                ComponentIds.AOTF1LaserLine1, ComponentIds.AOTF1LaserLine2, ComponentIds.AOTF1LaserLine3, ComponentIds.AOTF1LaserLine4, ComponentIds.AOTF1LaserLine5, ComponentIds.AOTF1LaserLine6,
                ComponentIds.AOTF2LaserLine1, ComponentIds.AOTF2LaserLine2, ComponentIds.AOTF2LaserLine3, ComponentIds.AOTF2LaserLine4, ComponentIds.AOTF2LaserLine5, ComponentIds.AOTF2LaserLine6,
            };
            // Ids that the microscope does not resolve to a LightPathDevice are skipped, so the
            // list holds only devices that exist.
            foreach (var otherId in otherDeviceIds)
            {
                LightPathDevice otherDevice = Microscope.Instance.GetDeviceByLocation(otherId.Primary) as LightPathDevice;
                if (otherDevice != null)
                {
                    newList.Add(otherDevice);
                }
            }

            return newList;
        }

        private void InitLaserAndBeamCombiner(ComponentId aotf1LaserLineId, ComponentId aotf2LaserLineId,
            ComponentId laserId, ComponentId combinerId, List<LightPathDevice> devices)
        {
            var aotf1LaserLine = Microscope.Instance.GetDeviceByLocation(aotf1LaserLineId.Primary) as LaserLine;
            var aotf2LaserLine = Microscope.Instance.GetDeviceByLocation(aotf2LaserLineId.Primary) as LaserLine;

            // A laser slot is used only if at least one AOTF carries that line. Otherwise neither
            // a laser nor a combiner is created for it.
            if (aotf1LaserLine == null && aotf2LaserLine == null)
            {
                return;
            }

            double wavelength;
            // AOTF1's line wins when both exist. For example, with AOTF1 lacking the line and
            // AOTF2's line at 488, the laser gets 488.
            if (aotf1LaserLine != null)
            {
                wavelength = aotf1LaserLine.Configuration.Wavelength;
            }
            else
            {
                wavelength = aotf2LaserLine.Configuration.Wavelength;
            }

            // The laser and combiner are added independently. If the factory returns no Laser, the
            // combiner is still listed, but the reflected path looks only for the laser id and
            // leaves that combiner out.
            Laser laser = DeviceFactory.CreateInstance(laserId) as Laser;
            if (laser != null)
            {
                InitFakeLaserConfiguration(laser, wavelength);
                devices.Add(laser);
            }

            BeamCombiner beamCombiner = DeviceFactory.CreateInstance(combinerId) as BeamCombiner;
            if (beamCombiner != null)
            {
                InitFakeBeamCombinerConfiguration(beamCombiner);
                devices.Add(beamCombiner);
            }
        }

        private BeamPathNode InitTransmittedLightPath()
        {
            // Laser Module doesn't have a transmitted light path
            return null;
        }

        /// <summary>
        /// Builds a chain from the shutter through the combiners of lasers 6 down to 1, where each
        /// combiner also holds its laser as a side successor. With only lasers 2 and 5 present, the
        /// chain is shutter, then combiner 5 (with laser 5), then combiner 2 (with laser 2).
        /// </summary>
        private BeamPathNode InitReflectedLightPath()
        {
            BeamPathNode current;
            BeamPathNode start = new BeamPathNode(ComponentIds.LaserModuleShutter.Id);
            current = start;

            // This path is only the worst case (all lasers are in the path)
            // Power distribution between lasers and first beam combiner are not taken into account
            if (deviceIds.Contains(ComponentIds.Laser6))
            {
                BeamPathNode bc6 = new BeamPathNode(ComponentIds.LaserBeamCombiner6.Id);
                current.Successors.Add(bc6);
                // current moves to the combiner and not to the laser, so the next combiner is
                // chained behind this one.
                current = bc6;
                BeamPathNode laser6 = new BeamPathNode(ComponentIds.Laser6.Id);
                current.Successors.Add(laser6);
            }
            if (deviceIds.Contains(ComponentIds.Laser5))
            {
                BeamPathNode bc5 = new BeamPathNode(ComponentIds.LaserBeamCombiner5.Id);
                current.Successors.Add(bc5);
                current = bc5;
                BeamPathNode laser5 = new BeamPathNode(ComponentIds.Laser5.Id);
                current.Successors.Add(laser5);
            }
            if (deviceIds.Contains(ComponentIds.Laser4))
            {
                BeamPathNode bc4 = new BeamPathNode(ComponentIds.LaserBeamCombiner4.Id);
                current.Successors.Add(bc4);
                current = bc4;
                BeamPathNode laser4 = new BeamPathNode(ComponentIds.Laser4.Id);
                current.Successors.Add(laser4);
            }
            if (deviceIds.Contains(ComponentIds.Laser3))
            {
                BeamPathNode bc3 = new BeamPathNode(ComponentIds.LaserBeamCombiner3.Id);
                current.Successors.Add(bc3);
                current = bc3;
                BeamPathNode laser3 = new BeamPathNode(ComponentIds.Laser3.Id);
                current.Successors.Add(laser3);
            }
            if (deviceIds.Contains(ComponentIds.Laser2))
            {
                BeamPathNode bc2 = new BeamPathNode(ComponentIds.LaserBeamCombiner2.Id);
                current.Successors.Add(bc2);
                current = bc2;
                BeamPathNode laser2 = new BeamPathNode(ComponentIds.Laser2.Id);
                current.Successors.Add(laser2);
            }
            if (deviceIds.Contains(ComponentIds.Laser1))
            {
                BeamPathNode bc1 = new BeamPathNode(ComponentIds.LaserBeamCombiner1.Id);
                current.Successors.Add(bc1);
                current = bc1;
                BeamPathNode laser1 = new BeamPathNode(ComponentIds.Laser1.Id);
                current.Successors.Add(laser1);
            }

            return start;
        }

        private BeamPathNode InitObservationLightPath()
        {
            BeamPathNode current;
            // The path starts at the shutter and goes through the filter changer if present. Both
            // AOTFs attach as siblings to that last node, because current is not advanced after
            // them.
            BeamPathNode start = new BeamPathNode(ComponentIds.LaserModuleShutter.Id);
            current = start;

            if (deviceIds.Contains(ComponentIds.LaserModuleFilterChanger))
            {
                BeamPathNode filterChanger = new BeamPathNode(ComponentIds.LaserModuleFilterChanger.Id);
                current.Successors.Add(filterChanger);
                current = filterChanger;
            }

            if (deviceIds.Contains(ComponentIds.AOTF1))
            {
                BeamPathNode aotf1 = new BeamPathNode(ComponentIds.AOTF1.Id);
                current.Successors.Add(aotf1);
            }

            if (deviceIds.Contains(ComponentIds.AOTF2))
            {
                BeamPathNode aotf2 = new BeamPathNode(ComponentIds.AOTF2.Id);
                current.Successors.Add(aotf2);
            }

            return start;
        }

        /// <summary>
        /// Copies identity and status fields from the running microscope's configuration when there
        /// is one. It then installs the given ids and the three beam paths, with the transmitted
        /// path stored as null.
        /// </summary>
        private MicroscopeConfiguration InitMicroscopeConfiguration(ObservableCollection<ComponentId> devices,
            BeamPathNode transmittedLightPath, BeamPathNode reflectedLightPath,
            BeamPathNode observationPath)
        {
            MicroscopeConfiguration oldConfig = null;

            if (Microscope.Instance != null)
            {
                oldConfig = Microscope.Instance.Configuration;
            }

            MicroscopeConfiguration configuration = new MicroscopeConfiguration();
            if (oldConfig != null)
            {
                configuration.Id = oldConfig.Id;
                configuration.Name = oldConfig.Name;
                configuration.UniqueName = oldConfig.UniqueName;
                configuration.Model = oldConfig.Model;
                configuration.IsAvailable = oldConfig.IsAvailable;
                configuration.IsBroken = oldConfig.IsBroken;
                configuration.IsBrokenReason = oldConfig.IsBrokenReason;
                configuration.Motorization = oldConfig.Motorization;
                configuration.Stand = oldConfig.Stand;
            }
            // Assigns the collection itself, so the configuration and deviceIds share one object.
            configuration.Devices = devices;
            configuration.BeamPaths.Add(LightPathId.TransmittedLightPath, transmittedLightPath);
            configuration.BeamPaths.Add(LightPathId.ReflectedLightPath, reflectedLightPath);
            configuration.BeamPaths.Add(LightPathId.ObservationPath, observationPath);

            return configuration;
        }

        /// <summary>
        /// Fills the device's existing configuration object in place. The id comes from the
        /// component id, and both names from the component name. The model and reason are left
        /// empty, and the device is marked available, not broken and motorized.
        /// </summary>
        private void InitFakeDeviceConfiguration(LightPathDevice device)
        {
            DeviceConfiguration laserConfiguration = device.Configuration;
            laserConfiguration.Id = device.ComponentId.Id;
            laserConfiguration.Name = device.ComponentName;
            laserConfiguration.UniqueName = device.ComponentName;
            laserConfiguration.Model = string.Empty;
            laserConfiguration.IsAvailable = true;
            laserConfiguration.IsBroken = false;
            laserConfiguration.IsBrokenReason = string.Empty;
            laserConfiguration.Motorization = DeviceConfiguration.MotorizationMode.Motorized;
        }

        private void InitFakeBeamCombinerConfiguration(BeamCombiner beamCombiner)
        {
            InitFakeDeviceConfiguration(beamCombiner);
        }

        private void InitFakeLaserConfiguration(Laser laser, double wavelength)
        {
            InitFakeDeviceConfiguration(laser);

            // The wavelength is set after the shared fields, and the laser view model's header and
            // tooltip read it.
            laser.Configuration.Wavelength = wavelength;
        }
    }
}
