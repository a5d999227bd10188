/*
 * A named hardware setting: the parameter collections of the components it sets (e.g. objective,
 * reflector, lamp intensity). Settings live in an experiment's settings pool, where blocks and
 * setups refer to them by name, and as documents of their own (".czhws") in the Hardware Settings
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Devices
{
    public partial class HardwareSetting : DocumentBase, IXPersistable, ICloneable
    {
        public static readonly string Extension = ".czhws";

        private ParameterCollectionGroup parameterCollections;

        private readonly List<ComponentId> forcedActivatedDevices = new List<ComponentId>();

        public HardwareSetting()
            : this(new ParameterCollectionGroup())
        {
        }

        public HardwareSetting(ParameterCollectionGroup parameterCollections)
            : base("HardwareSetting")
        {
            this.ParameterCollections = parameterCollections ?? new ParameterCollectionGroup();
        }

        /// <summary>
        /// The parameters the setting applies, one collection per component.
        /// </summary>
        public ParameterCollectionGroup ParameterCollections
        {
            get
            {
                return this.parameterCollections;
            }

            set
            {
                if (this.parameterCollections != value)
                {
                    if (this.parameterCollections != null)
                    {
                        this.StopListening(this.parameterCollections);
                    }

                    this.parameterCollections = value;
                    if (this.parameterCollections != null)
                    {
                        this.StartListening(this.parameterCollections);
                    }

                    this.OnRoutedPropertyChanged("ParameterCollections", this);
                }
            }
        }

        /// <summary>
        /// Devices (e.g. a laser port chosen as direct device) that applying the setting switches
        /// on even when none of their parameters change.
        /// </summary>
        public List<ComponentId> ForcedActivatedDevices
        {
            get { return this.forcedActivatedDevices; }
        }

        public ParameterCollection Find(ComponentId id)
        {
            return this.ParameterCollections.Find(id);
        }

        public Parameter Find(ComponentId id, string parameterName)
        {
            return this.ParameterCollections.Find(id, parameterName);
        }

        public bool Contains(ComponentId id)
        {
            return this.ParameterCollections.Contains(id);
        }

        public void Add(ComponentId id, Parameter parameter)
        {
            this.ParameterCollections.Add(id, parameter);
        }

        /// <summary>
        /// Adds the collection itself (the caller may go on filling it); one of the same id already
        /// in the setting takes its values instead.
        /// </summary>
        public void Add(ParameterCollection parameters)
        {
            if (this.ParameterCollections.Contains(parameters.Id))
            {
                this.ParameterCollections.Merge(parameters);
            }
            else
            {
                this.ParameterCollections.Add(parameters);
            }
        }

        /// <summary>
        /// Takes the values of <paramref name="parameters"/> into the setting, adding what it lacks.
        /// </summary>
        public void ApplyParameters(ParameterCollection parameters)
        {
            if (parameters != null)
            {
                this.ParameterCollections.Merge(parameters);
            }
        }

        /// <summary>
        /// Takes another setting into this one: with <paramref name="merge"/> its values replace
        /// those of this setting, otherwise only what this setting lacks is added. A missing setting
        /// changes nothing.
        /// </summary>
        public void Merge(HardwareSetting other, bool merge = true)
        {
            if (other == null || other.ParameterCollections == null)
            {
                return;
            }

            if (merge)
            {
                this.ParameterCollections.Merge(other.ParameterCollections);
            }
            else
            {
                this.ParameterCollections.Expand(other.ParameterCollections);
            }

            foreach (ComponentId id in other.ForcedActivatedDevices)
            {
                if (!this.forcedActivatedDevices.Contains(id))
                {
                    this.forcedActivatedDevices.Add(id);
                }
            }
        }

        /// <summary>
        /// Sends the setting's parameters to the service, which applies them without the sender waiting.
        /// </summary>
        public void ApplyToService()
        {
            DeviceManager.Instance.SendServiceRequest(new ServiceRequest("HardwareSetting", "ApplyParameterCollectionsAsync", this.ParameterCollections));
        }

        /// <summary>
        /// Sends the setting's parameters to the service, which applies them before it reports the request done;
        /// the caller waits at most <paramref name="timeout"/> ms.
        /// </summary>
        public void ApplyToServiceSync(int timeout)
        {
            var function = new HardwareFunction(new ServiceRequest("HardwareSetting", "ApplyParameterCollectionsSync", this.ParameterCollections));
            function.Timeout = timeout;
            function.Execute();
        }

        /// <summary>
        /// A copy of the setting that holds only its activated parameters; collections left empty are dropped.
        /// </summary>
        public HardwareSetting GetAsShortenedHardwareSetting()
        {
            HardwareSetting shortened = (HardwareSetting)this.Clone();
            shortened.ShortenThisInstance();
            return shortened;
        }

        /// <summary>
        /// Removes the parameters that are not activated, and the collections that this leaves empty.
        /// </summary>
        public void ShortenThisInstance()
        {
            if (this.parameterCollections == null)
            {
                return;
            }

            foreach (ParameterCollection parameters in new List<ParameterCollection>(this.parameterCollections))
            {
                foreach (Parameter parameter in new List<Parameter>(parameters))
                {
                    if (!parameter.IsActivated)
                    {
                        parameters.Remove(parameter);
                    }
                }

                if (parameters.Count == 0)
                {
                    this.parameterCollections.Remove(parameters);
                }
            }
        }

        public void Clear()
        {
            this.ParameterCollections.Clear();
            this.forcedActivatedDevices.Clear();
        }

        public object Clone()
        {
            HardwareSetting clone = new HardwareSetting(this.parameterCollections == null ? null : this.parameterCollections.Clone());
            clone.Name = this.Name;
            clone.forcedActivatedDevices.AddRange(this.forcedActivatedDevices);
            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Name = st.GetAttributeValue("Name", this.Name);
            ParameterCollectionGroup group = new ParameterCollectionGroup();
            IXStorage parameters = st.GetElement("ParameterCollections");
            if (parameters != null)
            {
                group.LoadFromXml(parameters);
            }

            this.ParameterCollections = group;
            this.forcedActivatedDevices.Clear();
            IXStorage forced = st.GetElement("ForcedActivatedDevices");
            if (forced != null)
            {
                foreach (IXStorage device in forced.GetElements("Device"))
                {
                    this.forcedActivatedDevices.Add(new ComponentId(device.GetAttributeValue("Id", string.Empty)));
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", this.Name);
            if (this.parameterCollections != null)
            {
                st.SaveElementData("ParameterCollections", this.parameterCollections);
            }

            if (this.forcedActivatedDevices.Count > 0)
            {
                IXStorage forced = st.AddElement("ForcedActivatedDevices");
                foreach (ComponentId id in this.forcedActivatedDevices)
                {
                    forced.AddElement("Device").SetAttributeValue("Id", id.Id);
                }
            }
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.LoadFromXmlFile(fileName);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("HardwareSetting", fileName);
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            return string.Equals(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
