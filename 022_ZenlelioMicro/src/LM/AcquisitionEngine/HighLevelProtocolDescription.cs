/*
 * Collects the parameter sets and hardware component ids that a high-level protocol uses, together
 * with named protocol lists such as "Main" and "Tiles". RegisterParameters removes duplicate
 * parameter sets and returns each set's index, which GetParametersById turns back into the set. It
 * also records the owning component id. SaveToXml writes each setting with its index as Id, then
 * each named protocol; loading throws. Reset clears everything and leaves a new empty protocol
 * dictionary.
 */
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public partial class HighLevelProtocolDescription : AcquisitionBlockContextEntry, IXPersistable
    {
        public const string TilesSubProtocolName = "Tiles";
        public const string MainProtocolName = "Main";

        private readonly List<ParameterCollection> parameters = new List<ParameterCollection>();
        private readonly List<string> componentIds = new List<string>();

        public HighLevelProtocolDescription(AcquisitionBlockContext context)
            : base(context)
        {
            // Created here as well as in Initialize, so Protocols can be used before Initialize is
            // called.
            this.Protocols = new Dictionary<string, HighLevelProtocolList>();
        }

        public Dictionary<string, HighLevelProtocolList> Protocols { get; set; }

        public List<ParameterCollection> Parameters
        {
            get  { return this.parameters; }
        }

        public List<string> HardwareComponentIds
        {
            get  { return this.componentIds; }
        }

        public override void Initialize()
        {
            this.Protocols = new Dictionary<string, HighLevelProtocolList>();
        }

        public override void Uninitialize()
        {
            this.parameters.Clear();
            this.componentIds.Clear();
            // Protocols stays null until Initialize runs again; SaveToXml checks for this.
            this.Protocols.Clear(); this.Protocols = null;
        }

        public void Reset()
        {
            this.Uninitialize();
            this.Initialize();
        }

        /// <summary>
        /// A set counts as registered only if it is both IsEqual and has the same Id. Example:
        /// three distinct sets get 0, 1 and 2, and registering an equal copy of the second returns
        /// 1 and adds nothing.
        /// </summary>
        public int RegisterParameters(ParameterCollection parameters, params object[] data)
        {
            for (int i = 0; i < this.parameters.Count; i++)
            {
                if (this.parameters[i].IsEqual(parameters) && this.parameters[i].Id == parameters.Id)
                {
                    return i;
                }
            }

            // The component is recorded only for a new set; RegisterComponent ignores ids already
            // in the list.
            this.RegisterComponent(parameters.Id.Id);
            this.parameters.Add(parameters);
            return (this.parameters.Count - 1);
        }

        public void RegisterComponent(string componentId)
        {
            if (!this.componentIds.Contains(componentId))
            {
                this.componentIds.Add(componentId);
            }
        }

        public ParameterCollection GetParametersById(int id)
        {
            // Negative or out-of-range ids return null instead of throwing.
            if (id >= 0 && id < this.parameters.Count)
            {
                return this.parameters[id];
            }

            return null;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            throw new System.NotSupportedException();
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Clearing first means repeated saves replace the earlier content rather than
            // appending to it.
            st.RemoveNodes();

            var settingsSt = st.AddElement("Settings");
            for (int i = 0; i < this.parameters.Count; i++)
            {
                IXStorage settingSt = settingsSt.AddElement("Setting");
                // Id is the list index, the same number RegisterParameters returned, so entries
                // that refer to settings by index match.
                settingSt.SetAttributeValue("Id", i.ToString());
                settingSt.SaveAddElementData("Component", this.parameters[i]);
            }

            var protocolsSt = st.AddElement("Protocols");
            if (this.Protocols != null)
            {
                foreach (var kvp in this.Protocols)
                {
                    IXStorage protocolSt = protocolsSt.AddElement("Protocol");
                    protocolSt.SetAttributeValue("Name", kvp.Key);
                    kvp.Value.SaveToXml(protocolSt);
                }
            }
        }
    }
}
