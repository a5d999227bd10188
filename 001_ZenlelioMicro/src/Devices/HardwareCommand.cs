/*
 * The data of the "ExecuteCommand" request: a command (e.g. "Snap", "StartLive", "Stop") for the
 * hardware component with the given id, with its parameters. A command without a component
 * (e.g. "StopByExperiment") goes to every component that is told it.
 */
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Holds a command name, the component it targets and optional parameters, and saves them to
    /// XML storage as two attributes plus an optional Parameters element, which LoadFromXml reads
    /// back.
    /// </summary>
    public class HardwareCommand : IXPersistable
    {
        public HardwareCommand()
            : this(string.Empty)
        {
        }

        public HardwareCommand(string id)
            : this(id, new ComponentId(string.Empty), null)
        {
        }

        public HardwareCommand(string id, ComponentId componentId)
            : this(id, componentId, null)
        {
        }

        public HardwareCommand(string id, ComponentId componentId, ParameterCollection parameters)
        {
            // A null id or component becomes an empty one, so both are non-null after
            // construction, while Parameters may stay null.
            this.Id = id ?? string.Empty;
            this.ComponentId = componentId ?? new ComponentId(string.Empty);
            this.Parameters = parameters;
        }

        public string Id { get; set; }

        public ComponentId ComponentId { get; set; }

        public ParameterCollection Parameters { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.Id = st.GetAttributeValue("Id", string.Empty);
            this.ComponentId = new ComponentId(st.GetAttributeValue("ComponentId", string.Empty));
            // Parameters is reset first so that reloading from storage without a Parameters
            // element drops earlier ones; the new collection takes the ComponentId read just
            // above.
            this.Parameters = null;
            if (st.HasElement("Parameters"))
            {
                this.Parameters = new ParameterCollection(this.ComponentId);
                st.LoadElementData("Parameters", this.Parameters);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // The setters accept null, so a null Id or ComponentId is written as an empty string.
            st.SetAttributeValue("Id", this.Id ?? string.Empty);
            st.SetAttributeValue("ComponentId", this.ComponentId == null ? string.Empty : this.ComponentId.Id);
            // The element is left out when Parameters is null, which LoadFromXml reads back as
            // null.
            if (this.Parameters != null)
            {
                st.SaveElementData("Parameters", this.Parameters);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Id, this.ComponentId);
        }
    }
}
