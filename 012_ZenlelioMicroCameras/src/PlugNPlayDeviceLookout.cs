/*
 * Reports imaging devices being plugged in or out by watching WMI for Win32_PnPEntity instance
 * operations, polled at the given interval. The single instance is created on first access with a
 * 5-second interval, and it starts watching immediately. Each event is kept only if it is a
 * creation or deletion and the device's ClassGuid is in deviceClassesInterestedIn. That list holds
 * only imageDeviceClass. The device's name, class, description, id, manufacturer and hardware ids
 * are then copied into PlugNPlayEventArgs and passed to DeviceConnectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Zenlelio.Micro.Cameras
{
    public class PlugNPlayEventArgs : EventArgs
    {
        public PlugNPlayEventArgs(PlugNPlayEventTypes eventType, string name, string classGuid, string description, string deviceId, string manufacturer, string[] hardwareId)
        {
            EventType = eventType;
            Name = name;
            // Guid.Parse throws on a null or malformed string; the event handler checks for a null
            // ClassGuid before this runs.
            ClassGuid = Guid.Parse(classGuid);
            Description = description;
            DeviceId = deviceId;
            Manufacturer = manufacturer;
            // The hardware ids are copied into a new list, so the arguments don't share the WMI
            // array.
            HardwareId = new List<string>(hardwareId);
        }

        public PlugNPlayEventTypes EventType { get; private set; }
        public string Name { get; private set; }
        public Guid ClassGuid { get; private set; }
        public string Description { get; private set; }
        public string DeviceId { get; private set; }
        public string Manufacturer { get; private set; }
        public List<string> HardwareId { get; private set; }
    }

    public sealed class PlugNPlayDeviceLookout
    {
        #region Singleton

        public static PlugNPlayDeviceLookout Instance
        {
            get
            {
                // ReSharper disable InconsistentlySynchronizedField
                if (instance == null) // no object is been allocate yet
                    lock (syncRoot)
                        if (instance == null) // second check is needed to check if some other thread had create an object
                            instance = new PlugNPlayDeviceLookout(TimeSpan.FromSeconds(5));

                return instance;
                // ReSharper restore InconsistentlySynchronizedField
            }
        }

        private static object syncRoot = new object();

        #endregion

        private readonly Guid imageDeviceClass = Guid.Parse("6bdd1fc6-810f-11d0-bec7-08002be2092f");
        private readonly ManagementEventWatcher watcher;
        private readonly Dictionary<string, PlugNPlayEventTypes> eventClassToPnPEventMapping;
        private readonly List<Guid> deviceClassesInterestedIn;
        private static volatile PlugNPlayDeviceLookout instance;

        private PlugNPlayDeviceLookout()
        {  }

        /// <summary>
        /// Because startWatch defaults to true and Instance passes only the interval, the watcher
        /// is running by the time Instance first returns.
        /// </summary>
        private PlugNPlayDeviceLookout(TimeSpan pollingInterval, bool startWatch = true)
        {
            deviceClassesInterestedIn = new List<Guid> { imageDeviceClass };
            eventClassToPnPEventMapping = new Dictionary<string, PlugNPlayEventTypes>
            {
                {"__InstanceCreationEvent", PlugNPlayEventTypes.DevicePluggedIn},
                {"__InstanceDeletionEvent", PlugNPlayEventTypes.DevicePluggedOut}
            };

            // WMI events exist on Windows only (elsewhere the watcher throws NotImplementedException,
            // from its finalizer too, which ends the process): there no plug-and-play event comes.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }

            watcher = new ManagementEventWatcher();
            // __InstanceOperationEvent also covers modification events; WITHIN makes WMI poll for
            // changes at pollingInterval, so a plug or unplug can be reported up to that long
            // after it happens.
            var q = new WqlEventQuery
            {
                EventClassName = "__InstanceOperationEvent",
                WithinInterval = pollingInterval,
                Condition = @"TargetInstance ISA 'Win32_PnPEntity'"
            };

            watcher.EventArrived += OnInstanceOperationEvent;
            watcher.Query = q;
            if (startWatch) StartWatch();
        }

        public event EventHandler<PlugNPlayEventArgs> DeviceConnectionChanged;

        public void StartWatch()
        {
            watcher?.Start();
        }

        public void StopWatch()
        {
            watcher?.Stop();
        }

        private void OnInstanceOperationEvent(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject targetInstance = null;
            
            // Only the creation and deletion class names are in the mapping, so modification
            // events stop here.
            if (!eventClassToPnPEventMapping.ContainsKey(e.NewEvent.ClassPath.ClassName)) return;

            // Extracting the target instance which contains the device meta data.
            try
            {
                // Single throws InvalidOperationException when there are zero or several
                // TargetInstance properties, and the catch drops such an event.
                targetInstance = e.NewEvent.Properties
                    .Cast<PropertyData>().Where(prop => prop.Name == "TargetInstance")
                    .Select(prop => prop.Value as ManagementBaseObject).Single();
            }
            catch (InvalidOperationException)
            { return; }
            
            // Check if the device plugged belongs to the device classes that are interested in
            if (targetInstance["ClassGuid"] == null || !deviceClassesInterestedIn.Contains(Guid.Parse(targetInstance["ClassGuid"] as string))) return;

            // Preparing the event instance.
            var handler = new PlugNPlayEventArgs(
                eventClassToPnPEventMapping[e.NewEvent.ClassPath.ClassName],
                targetInstance["Name"] as string,
                targetInstance["ClassGuid"] as string,
                targetInstance["Description"] as string,
                targetInstance["DeviceID"] as string,
                targetInstance["Manufacturer"] as string,
                targetInstance["HardwareID"] as string[] ?? new string[0]
                );

            // Invoking the event handlers about the new message
            if (DeviceConnectionChanged != null) DeviceConnectionChanged(this, handler);
        }
    }
}
