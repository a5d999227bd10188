/*
 * Represents one claim on the shared hardware and carries the device settings that belong to it.
 * Every instance registers with the HardwareAllocator when created and unregisters on Dispose. The
 * allocator flips Active through the internal setter. Going inactive takes a snapshot of device
 * parameters and camera master/slave links, subject to options. Going active applies that snapshot
 * through a service request and then drops it. An optional delegate is told about each state
 * change and decides whether this context gives up the hardware to another one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Hardware context.
    /// </summary>
    public class HardwareContext : INotifyPropertyChanged, IDisposable
    {
        private bool active;

        /// <summary>
        /// Snapshot taken at the last deactivation. It is null before the first save and after a
        /// restore has used it.
        /// </summary>
        private ParameterCollectionGroup storedParameters;

        /// <summary>
        /// Keyed by master camera ID; the value holds the slave camera's ID and whether the pair
        /// was synchronized.
        /// </summary>
        private Dictionary<ComponentId, Tuple<ComponentId, bool>> storedCameraLinks;

        /// <summary>
        /// When false, the context neither saves nor restores device parameters on state changes.
        /// </summary>
        private bool saveState;

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// May be null, in which case the context always yields and nobody is notified of state
        /// changes.
        /// </summary>
        private IHardwareContextDelegate hardwareContextDelegate;

        private ImagingDevice activeImagingDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareContext"/> class. The default save state of the device parameters is set to true.
        /// </summary>
        /// <param name="hardwareContextDelegate">Optional hardware context delegate.</param>
        public HardwareContext(IHardwareContextDelegate hardwareContextDelegate)
        {
            // An empty Id cannot be found by GetContextById until a real one is assigned.
            this.Id = string.Empty;
            this.saveState = true;
            this.hardwareContextDelegate = hardwareContextDelegate;
            // Registration happens in the constructor, so the allocator singleton keeps a
            // reference to every context until Dispose is called.
            HardwareAllocator.Instance.Register(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareContext"/> class.
        /// </summary>
        /// <param name="saveState">Specifies whether or not to save the device parameters.</param>
        /// <param name="hardwareContextDelegate">Optional hardware context delegate.</param>
        public HardwareContext(bool saveState, IHardwareContextDelegate hardwareContextDelegate)
        {
            this.Id = string.Empty;
            this.saveState = saveState;
            this.hardwareContextDelegate = hardwareContextDelegate;
            HardwareAllocator.Instance.Register(this);
        }

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets an identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets a value indicating whether the hardware context is active or not.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.active;
            }

            internal set
            {
                // Parameters are saved or restored before PropertyChanged fires, so listeners for
                // Active already see the resulting device state.
                if (this.active != value)
                {
                    this.active = value;
                    this.ActiveStateChanged();
                    this.OnPropertyChanged("Active");
                }
            }
        }

        /// <summary>
        /// Gets the stored device parameters.
        /// </summary>
        public ParameterCollectionGroup StoredParameters
        {
            get
            {
                return this.storedParameters;
            }
        }

        /// <summary>
        /// Gets or sets the active imaging device.
        /// </summary>
        public ImagingDevice ActiveImagingDevice
        {
            get
            {
                return this.activeImagingDevice;
            }

            set
            {
                if (!ReferenceEquals(this.activeImagingDevice, value))
                {
                    this.activeImagingDevice = value;
                    this.OnPropertyChanged("ActiveImagingDevice");
                }
            }
        }

        /// <summary>
        /// Retrieves stored parameters for given component.
        /// </summary>
        /// <param name="componentId">Component ID.</param>
        /// <returns>Stored parameters or null.</returns>
        public ParameterCollection GetStoredParametersForComponent(ComponentId componentId)
        {
            // Returns null while the context is active or when no snapshot exists, because
            // HasStoredParametersForComponent reports false in both cases.
            if (this.storedParameters == null || !this.HasStoredParametersForComponent(componentId))
            {
                return null;
            }
            else
            {
                return this.storedParameters.Find(componentId);
            }
        }

        /// <summary>
        /// Indicates whether stored parameters are available for given component.
        /// </summary>
        /// <param name="componentId">Component ID.</param>
        /// <returns>True if the hardware context has stored parameters for given device.</returns>
        public bool HasStoredParametersForComponent(ComponentId componentId)
        {
            // An active context reports nothing stored, even if a snapshot remains because options
            // skipped the restore; only an inactive context exposes its saved settings.
            if (this.storedParameters == null || this.Active)
            {
                return false;
            }
            else
            {
                return this.storedParameters.Contains(componentId);
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern; SuppressFinalize is called after cleanup has finished.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns if the hardware context can release to the new context.
        /// </summary>
        /// <param name="newContext">New hardware context.</param>
        /// <returns>True if the hardware context can release to the new hardware context.</returns>
        public bool CanReleaseTo(HardwareContext newContext)
        {
            // Without a delegate this always returns true, so any other context can take the
            // hardware.
            return this.hardwareContextDelegate == null || this.hardwareContextDelegate.CanReleaseTo(newContext);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">Specifies whether explicit disposing was triggered or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Unregistering happens only on an explicit Dispose, and the disposed flag ensures it
            // runs at most once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    HardwareAllocator.Instance.Unregister(this);
                }

                this.disposed = true;
            }
        }


        /// <summary>
        /// Cuts a parameter group down to what a context switch should carry: whole components such
        /// as the stage, focus, objective changer, incubation, lasers and laser shutters are
        /// dropped, so their current state survives a switch, and every other component loses its
        /// read-only parameters. The loop runs backwards so RemoveAt does not shift entries that
        /// have not been visited yet. Example: [Stage, Camera] first loses the Camera's read-only
        /// values at index 1, then the Stage at index 0.
        /// </summary>
        private static void RemoveUnwantedParameters(ParameterCollectionGroup parameterCollectionGroup)
        {
            for (var i = parameterCollectionGroup.Count - 1; i >= 0; i--)
            {
                // Remove certain devices
                if (parameterCollectionGroup[i].Id == ComponentIds.ObjectiveChanger ||
                    parameterCollectionGroup[i].Id == ComponentIds.Stage ||
                    parameterCollectionGroup[i].Id == ComponentIds.StageAxisX ||
                    parameterCollectionGroup[i].Id == ComponentIds.StageAxisY ||
                    parameterCollectionGroup[i].Id == ComponentIds.SlideScanner ||
                    parameterCollectionGroup[i].Id == ComponentIds.Focus ||
                    parameterCollectionGroup[i].Id == ComponentIds.Incubation ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationAirHeaterChannel ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationAirHeaterFan ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationCalibrationSensor ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationCO2Channel ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationCO2Fan ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationHumiditySensor ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationO2Channel ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureChannel1 ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureChannel2 ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureChannel3 ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureChannel4 ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureSwitch ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureSwitchChannel1 ||
                    parameterCollectionGroup[i].Id == ComponentIds.IncubationTemperatureSwitchChannel2 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser1 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser2 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser3 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser4 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser5 ||
                    parameterCollectionGroup[i].Id == ComponentIds.DiracLaser6 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter1 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter2 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter3 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter4 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter5 ||
                    parameterCollectionGroup[i].Id == ComponentIds.LaserShutter6)
                {
                    // The whole component entry is removed, so a later restore never sends it any
                    // values.
                    parameterCollectionGroup.RemoveAt(i);
                }
                else
                {
                    // Remove read-only parameters
                    var tmpCol = new ParameterCollection();
                    // Read-only parameters are gathered in a separate collection and removed in a
                    // second loop, so the collection is not changed while it is being enumerated.
                    foreach (var p in parameterCollectionGroup[i])
                    {
                        if (p.IsReadOnly)
                        {
                            tmpCol.Add(p);
                        }
                    }

                    foreach (var p in tmpCol)
                    {
                        parameterCollectionGroup[i].Remove(p);
                    }
                }
            }
        }

        /// <summary>
        /// Saves or restores the device parameters when the active state changes.
        /// </summary>
        private void ActiveStateChanged()
        {
            if (!this.active)
            {
                // Saving needs both the constructor flag and the IsSaveStateAllowed option, which
                // defaults to true when unset.
                if (this.saveState && Zenlelio.Micro.Options.Instance.GetValue("IsSaveStateAllowed", true))
                {
                    this.SaveParameters();
                }

                if (this.hardwareContextDelegate != null)
                {
                    // The delegate is called only after the snapshot is taken, so it sees the
                    // device state as it was when the context gave up the hardware.
                    this.hardwareContextDelegate.ActiveStateChanged(false);
                }
            }
            else
            {
                // Restoring also requires IsChannelSupportDeactivated to be false; if that option
                // blocks the restore, the snapshot stays in storedParameters.
                if (this.saveState && Zenlelio.Micro.Options.Instance.GetValue("IsSaveStateAllowed", true) && !Zenlelio.Micro.Options.Instance.GetValue("IsChannelSupportDeactivated", false))
                {
                    this.RestoreParameters();
                }

                if (this.hardwareContextDelegate != null)
                {
                    // The delegate is called after the restore request has been sent.
                    this.hardwareContextDelegate.ActiveStateChanged(true);
                }
            }
        }

        /// <summary>
        /// Stores parameters.
        /// </summary>
        private void SaveParameters()
        {
            // Each deactivation replaces the previous snapshot entirely, and the new one is
            // filtered at once.
            this.storedParameters = DeviceManager.Instance.GetActualParameterGroup();
            RemoveUnwantedParameters(this.storedParameters);

            // The dictionary is reused, and the old links are always cleared, even if no camera is
            // examined afterwards.
            if (this.storedCameraLinks == null)
            {
                this.storedCameraLinks = new Dictionary<ComponentId, Tuple<ComponentId, bool>>();
            }
            else
            {
                this.storedCameraLinks.Clear();
            }

            // Without a microscope instance no links are recorded, so the cleared dictionary stays
            // empty.
            if (Microscope.Instance != null)
            {
                foreach (var camera in AcquisitionDeviceManager.Instance.CamerasOnly)
                {
                    if (camera.SlaveCamera != null)
                    {
                        // Only cameras that have a slave are recorded; a camera without a slave
                        // leaves no entry.
                        this.storedCameraLinks[camera.ComponentId] = new Tuple<ComponentId, bool>(camera.SlaveCamera.ComponentId, camera.IsSynchronized);
                    }
                }
            }
        }

        /// <summary>
        /// Restores parameters.
        /// </summary>
        private void RestoreParameters()
        {
            // Restore camera links first - even if no device parameters are stored
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                // The whole restore is skipped until the microscope is initialized, and in that
                // case both snapshots are kept for a later activation.
                if (this.storedCameraLinks != null && this.storedCameraLinks.Count > 0)
                {
                    if (Microscope.Instance != null)
                    {
                        // First pass: this is a workaround since currently it is not possible to synchronize a camera with one of its slaves
                        // We first need to release all synchronizations before starting with the second pass
                        foreach (var camera in AcquisitionDeviceManager.Instance.CamerasOnly)
                        {
                            camera.IsSynchronized = false;
                            camera.SlaveCamera = null;
                        }

                        // Second pass: Synchronize camera with stored slave
                        foreach (var camera in AcquisitionDeviceManager.Instance.CamerasOnly)
                        {
                            // A camera with no stored link stays unlinked after the first pass,
                            // even if another context had linked it.
                            if (this.storedCameraLinks.ContainsKey(camera.ComponentId))
                            {
                                // The slave is looked up by the primary part of its stored ID; if
                                // nothing is found there or the device is not a Camera, the cast
                                // yields null and the camera keeps no slave.
                                camera.SlaveCamera = Microscope.Instance.GetDeviceByLocation(this.storedCameraLinks[camera.ComponentId].Item1.Primary) as Cameras.Camera;
                                camera.IsSynchronized = this.storedCameraLinks[camera.ComponentId].Item2;
                            }
                        }
                    }
                }

                if (this.storedParameters != null && this.storedParameters.Count > 0)
                {
                    // The field is cleared before the request is sent, so a snapshot is applied
                    // only once and the context reports no stored parameters afterwards.
                    var pcar = this.storedParameters;
                    this.storedParameters = null;

                    // The group is filtered again because StoredParameters hands out this same
                    // object, so entries may have been added since it was saved.
                    RemoveUnwantedParameters(pcar);

                    var sr = new ServiceRequest("AcquisitionAction", "ApplyParameterCollectionsSync", pcar);
                    // The stored values reach the devices only through this service request, not
                    // by being set directly.
                    DeviceManager.Instance.SendServiceRequest(sr);
                }
            }
        }

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is invoked synchronously on whichever thread changed the property.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
