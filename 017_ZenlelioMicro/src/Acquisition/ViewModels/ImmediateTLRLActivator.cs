/*
 * Finds the available light sources on the microscope and sorts them into reflected and
 * transmitted lists. For each light path it walks the path from the specimen device to choose the
 * source or sources that these switches drive. This setup runs in the constructor if the lamps are
 * already initialized, and otherwise when the lamp helper reports that they are. Setting
 * IsTransmittedLightOn or IsReflectedLightOn activates or deactivates the chosen sources. When
 * those sources raise ActivationChanged, the backing fields are written directly rather than
 * through the setters, so following the hardware never switches it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Acquisition.ViewModels
{    
    public class ImmediateTLRLActivator : BindableObject
    {
        #region construction
        public ImmediateTLRLActivator()
        {
            Devices.LampHelper.Instance.AllLampInitializationsCompleted += LampHelper_AllLampInitializationsCompleted;
            // Subscribing before checking the flag means setup still happens if initialization
            // completes between the two steps. In that case setup may run twice, which the
            // clearing and handler resubscription in setup allow.
            if (Devices.LampHelper.Instance.AllLampsInitialized) InitializeDevicesForLightSetter();
        }
        #endregion

        #region TL RL light switches
        private List<Devices.ILightSource> allReflectedLightSources = new List<Devices.ILightSource>();
        private List<Devices.ILightSource> allTransmittedLightSources = new List<Devices.ILightSource>();

        /// <summary>
        /// These lists hold only the sources that the switches act on. The "all" lists are kept for
        /// AddDependentLightSource and the Colibri lookup.
        /// </summary>
        private List<Devices.ILightSource> activeReflectedLightSources = new List<Devices.ILightSource>();
        private List<Devices.ILightSource> activeTransmittedLightSources = new List<Devices.ILightSource>();

        private bool isTransmittedLightOn = false;
        public bool IsTransmittedLightOn
        {
            get { return this.isTransmittedLightOn; }
            set
            {
                if (this.isTransmittedLightOn != value)
                {
                    // The field is stored before the devices are switched, so the new value is
                    // already visible while the sources change state.
                    this.isTransmittedLightOn = value;
                    SetTransmittedLight(this.isTransmittedLightOn);
                    OnPropertyChanged("IsTransmittedLightOn");
                }
            }
        }

        /// <summary>
        /// False until setup has found a transmitted source on the specimen's path. Its change
        /// notification is raised only at the end of setup.
        /// </summary>
        public bool IsTransmittedLightControllable { get { return activeTransmittedLightSources.Count > 0; } }

        private bool isReflectedLightOn = false;
        public bool IsReflectedLightOn
        {
            get { return this.isReflectedLightOn; }
            set
            {
                if (this.isReflectedLightOn != value)
                {
                    this.isReflectedLightOn = value;
                    SetReflectedLight(this.isReflectedLightOn);
                    OnPropertyChanged("IsReflectedLightOn");
                }
            }
        }

        public bool IsReflectedLightControllable { get { return activeReflectedLightSources.Count > 0; } }

        /// <summary>
        /// Does not update IsTransmittedLightOn itself; that flag follows only if the sources raise
        /// ActivationChanged.
        /// </summary>
        public void SetTransmittedLight(bool on)
        {
            SetTransmittedReflectedLight(on, Devices.LightPathType.Transmitted);
        }

        public void SetReflectedLight(bool on)
        {
            SetTransmittedReflectedLight(on, Devices.LightPathType.Reflected);
        }

        private void LampHelper_AllLampInitializationsCompleted(object sender, EventArgs e)
        {
            Devices.LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;
            InitializeDevicesForLightSetter();
        }

        /// <summary>
        /// Searches depth-first from rootdevice along the successors of the given path type. It
        /// returns rootdevice itself when rootdevice is one of lightSources; otherwise it returns
        /// the first match found in successor order. It returns null when rootdevice is null, the
        /// list is null or empty, or no successor chain reaches a listed source.
        /// </summary>
        private Zenlelio.Micro.Devices.ILightSource FirstLightSource(List<Devices.ILightSource> lightSources, Devices.LightPathType type, Zenlelio.Micro.Devices.LightPathDevice rootdevice)
        {
            //find the light source that connectes to specimen with the shortest path
            if (rootdevice == null || lightSources == null || lightSources.Count == 0) return null;
            Devices.ILightSource ls = rootdevice as Devices.ILightSource;
            if (ls != null && lightSources.Contains(ls)) return ls;
            Devices.ILightSource firstLS = null;

            ObservableCollection<Devices.LightPathDevice> successors = rootdevice.GetLightPath(type).Successors;
            foreach (Zenlelio.Micro.Devices.LightPathDevice succ in successors)
            {
                firstLS = FirstLightSource(lightSources, type, succ);
                if (firstLS != null) break;
            }
            return firstLS;
        }
        /// <summary>
        /// Matches by == on ComponentId. It returns false for a null list or a null id.
        /// </summary>
        private bool ContainsLightSource(List<Devices.ILightSource> lightSources, ComponentId deviceId)
        {
            if (lightSources == null || deviceId == null) return false;
            foreach (Devices.ILightSource ls in lightSources)
            {
                if (ls.ComponentId == deviceId) return true;
            }
            return false;
        }

        private void InitializeDevicesForLightSetter()
        {
            // Clearing all four lists lets a second call rebuild them instead of appending
            // duplicates.
            allReflectedLightSources.Clear();
            allTransmittedLightSources.Clear();
            activeReflectedLightSources.Clear();
            activeTransmittedLightSources.Clear();

            foreach (ComponentId deviceId in Zenlelio.Micro.Devices.Microscope.Instance.DeviceIds)
            {
                Devices.ILightSource ls = Zenlelio.Micro.Devices.Microscope.Instance.GetDeviceById(deviceId) as Devices.ILightSource;
                // Unavailable sources, and sources whose path type is neither reflected nor
                // transmitted, never enter any list.
                if (ls != null && ls.IsAvailable())
                {
                    Devices.LightPathType lpType = ls.GetLightPathType();
                    if (lpType == Zenlelio.Micro.Devices.LightPathType.Reflected)
                    {
                        allReflectedLightSources.Add(ls);
                    }
                    else if (lpType == Zenlelio.Micro.Devices.LightPathType.Transmitted)
                    {
                        allTransmittedLightSources.Add(ls);
                    }
                }
            }

            //transmitted lightsource
            Devices.ILightSource lightSource = FirstLightSource(allTransmittedLightSources, Devices.LightPathType.Transmitted, Zenlelio.Micro.Devices.Microscope.Instance.GetDeviceById(Devices.ComponentIds.Specimen) as Zenlelio.Micro.Devices.LightPathDevice);
            // At most one transmitted source becomes active. If none is reachable from the
            // specimen, the list stays empty and the transmitted switch has nothing to control.
            if (lightSource != null)
            {
                activeTransmittedLightSources.Add(lightSource);
                lightSource.AddDependentLightSource(allTransmittedLightSources);
            }

            foreach (Devices.ILightSource ls_tl in activeTransmittedLightSources)
            {
                // Removing the handler before adding it prevents duplicate handlers when setup
                // runs again on the same sources.
                ls_tl.ActivationChanged -= LightSource_ActivationChanged;
                ls_tl.ActivationChanged += LightSource_ActivationChanged;
            }

            bool isTLLightSourceOn = false;
            // The path counts as on when any active source reports IsActive. For example, with two
            // active sources where only the second is active, the loop ends true.
            foreach (Devices.ILightSource ls_tl in activeTransmittedLightSources)
            {
                isTLLightSourceOn = ls_tl.IsActive();
                if (isTLLightSourceOn == true) break;
            }
            // Writing the field rather than the property reports the current hardware state
            // without switching any device, so the notification is raised explicitly.
            isTransmittedLightOn = isTLLightSourceOn;
            OnPropertyChanged("IsTransmittedLightOn");

            //reflected lightsource
            lightSource = FirstLightSource(allReflectedLightSources, Devices.LightPathType.Reflected, Zenlelio.Micro.Devices.Microscope.Instance.GetDeviceById(Devices.ComponentIds.Specimen) as Zenlelio.Micro.Devices.LightPathDevice);
            if (lightSource != null)
            {
                activeReflectedLightSources.Add(lightSource);
                lightSource.AddDependentLightSource(allReflectedLightSources);
            }

            // When the reflected source nearest the specimen is RLShutter, the microscope has a
            // Colibri, and the lamp helper reports IsHXP120ShutterAfterColibri, the Colibri is
            // added as a second active reflected source. The reflected switch then drives both,
            // and either one being active makes the reflected path count as on.
            if (lightSource != null && lightSource.ComponentId == Devices.ComponentIds.RLShutter)
            {
                if (Zenlelio.Micro.Devices.Microscope.Instance.DeviceIds.Contains(Devices.ComponentIds.Colibri))
                {
                    if (Devices.LampHelper.Instance.IsHXP120ShutterAfterColibri)
                    {
                        foreach (Devices.ILightSource ls_rl in allReflectedLightSources)
                        {
                            if (ls_rl.ComponentId == Devices.ComponentIds.Colibri)
                            {
                                activeReflectedLightSources.Add(ls_rl);
                                ls_rl.AddDependentLightSource(allReflectedLightSources);
                                break;
                            }
                        }
                    }                    
                }
            }

            foreach (Devices.ILightSource ls_rl in activeReflectedLightSources)
            {
                ls_rl.ActivationChanged -= LightSource_ActivationChanged;
                ls_rl.ActivationChanged += LightSource_ActivationChanged;
            }

            bool isRLLightSourceOn = false;
            foreach (Devices.ILightSource ls_rl in activeReflectedLightSources)
            {
                isRLLightSourceOn = ls_rl.IsActive();
                if (isRLLightSourceOn == true) break;
            }
            isReflectedLightOn = isRLLightSourceOn;
            OnPropertyChanged("IsReflectedLightOn");

            // Both active lists may have changed, so bindings re-read whether each switch can do
            // anything.
            OnPropertyChanged("IsTransmittedLightControllable");
            OnPropertyChanged("IsReflectedLightControllable");
        }

        private void LightSource_ActivationChanged(object sender, EventArgs e)
        {
            Devices.ILightSource ls = sender as Devices.ILightSource;
            // Only the path of the source that raised the event is recomputed. That source's path
            // type selects which active list is rescanned.
            if (ls.GetLightPathType() == Devices.LightPathType.Reflected)
            {
                //Mtb 20100 FCTLS-1010:Fluoreszenzoptionen werden doppelt markiert
                bool isRLLightOn = false;
                foreach (Devices.ILightSource rl_light_source in activeReflectedLightSources)
                {
                    isRLLightOn = rl_light_source.IsActive();
                    if (isRLLightOn == true) break;
                }
                // Assigning the field instead of IsReflectedLightOn keeps the setter from calling
                // back into the devices from inside their own event.
                isReflectedLightOn = isRLLightOn;
                OnPropertyChanged("IsReflectedLightOn");
            }
            else if (ls.GetLightPathType() == Devices.LightPathType.Transmitted)
            {
                bool isTLLightOn = false;
                foreach (Devices.ILightSource tl_light_source in activeTransmittedLightSources)
                {
                    isTLLightOn = tl_light_source.IsActive();
                    if (isTLLightOn == true) break;
                }
                isTransmittedLightOn = isTLLightOn;
                OnPropertyChanged("IsTransmittedLightOn");
            }
        }

        private void SetTransmittedReflectedLight(bool on, Devices.LightPathType lightPathType)
        {
            List<Zenlelio.Micro.Devices.ILightSource> lightSources = null;
            // A path type other than reflected or transmitted leaves lightSources null, so the
            // call does nothing.
            if (lightPathType == Devices.LightPathType.Reflected) lightSources = activeReflectedLightSources;
            else if (lightPathType == Devices.LightPathType.Transmitted) lightSources = activeTransmittedLightSources;

            if (lightSources != null)
            {
                // Every active source of the path is switched the same way. In the Colibri case,
                // on=true calls Activate on both RLShutter and Colibri. With an empty list nothing
                // is switched, yet the setter's flag still changes.
                foreach (Zenlelio.Micro.Devices.ILightSource ls in lightSources)
                {
                    if (on == false) ls.Deactivate();
                    else ls.Activate();
                }
            }
        }
        #endregion
    }
}
