/*
 * Collects status messages for one hardware component, reports them as a combined level, code and
 * text, and saves and loads them through IXStorage. The list always holds at least one entry:
 * Clear leaves a default-constructed one. Each addition first drops every Info-level entry, so
 * warnings and errors accumulate while a new Info message replaces earlier ones. Messages from
 * another component are merged unchanged when id and name match; otherwise the other component's
 * id is prefixed to each description.
 */
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro;
using System.Collections.Generic;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class LowLevelProtocolComponentInformation : ILowLevelProtocolInformation, IXPersistable
    {
        // Fields & constructors

        private List<LowLevelProtocolInformation> informations = new List<LowLevelProtocolInformation>();

        /// <summary>
        /// With the defaults, the list holds one Info entry reading "Full success", which the next
        /// addition removes because it is Info-level.
        /// </summary>
        public LowLevelProtocolComponentInformation(
          string componentId = "",
          string componentName = "",
          UserInformationType level = UserInformationType.Info, 
          string description = "Full success")
        {
            this.ComponentId = componentId;
            this.ComponentName = componentName;
            Clear();
            AddInformation(level, description);
        }
        
        public LowLevelProtocolComponentInformation(string componentId, string componentName, LowLevelProtocolInformation information)
        {
            this.ComponentId = componentId;
            this.ComponentName = componentName;
            Clear();
            AddInformation(information);
        }

        // Properties

        public string ComponentId { get; set; } // isn't an int

        public string ComponentName { get; set; }

        public virtual UserInformationType Level
        {
            get
            {
                // The result is the highest level in enum order and never below Info; for example,
                // entries Info and Error give Error.
                UserInformationType maxLevel = UserInformationType.Info;
                foreach (LowLevelProtocolInformation info in this.informations)
                {
                    if (info.Level > maxLevel)
                    {
                        maxLevel = info.Level;
                    }
                }
                return maxLevel;
            }
        }

        public virtual string Description
        {
            get
            {
                return ToString();
            }
        }

        // Methods

        public virtual long GetCode(UserInformationType level)
        {
            // Returns the first code above -1 in list order, or -1 when no entry has a code for
            // this level.
            foreach (LowLevelProtocolInformation info in this.informations)
            {
                long code = info.GetCode(level);
                if (code > -1)
                {
                    return code;
                }
            }
            return -1;
        }

        public virtual string GetDescription(UserInformationType level)
        {
            string description = string.Format("Component: {0}\n", this.ComponentName);
            foreach (LowLevelProtocolInformation info in this.informations)
            {
                // Only entries at or above the given level are listed, whereas ToString and
                // Description list every entry.
                if (info.Level >= level)
                {
                    description += string.Format("   {0}\n", info);
                }
            }
            return description;
        }

        public void Clear()
        {
            this.informations.Clear();
            this.informations.Add(new LowLevelProtocolInformation());
        }

        public void AddInformation(LowLevelProtocolInformation information)
        {
            // Example: [Warning b] plus Error c gives [Warning b, Error c]; adding Info d instead
            // gives [Warning b, Info d], and a later Error e drops d.
            this.informations.RemoveAll(delegate(LowLevelProtocolInformation info) {
                return (info.Level == UserInformationType.Info);
            });
            this.informations.Add(information);
        }

        public void AddInformation(UserInformationType level, string description)
        {
            AddInformation(new LowLevelProtocolInformation(level, description));
        }

        public bool AddInformation(LowLevelProtocolComponentInformation information)
        {
            // Merging an instance into itself is skipped, which also avoids changing the list
            // while enumerating it; the method returns true in every case.
            if (information != this)
            {
                if ((string.Compare(information.ComponentId, this.ComponentId) == 0) && (string.Compare(information.ComponentName, this.ComponentName) == 0))
                {
                    // Copied entries pass through AddInformation one by one, so an Info entry from
                    // the source survives only if nothing is added after it.
                    foreach (var info in information.informations)
                    {
                        AddInformation(info);
                    }
                    return true;
                }
                foreach (var info in information.informations)
                {   
                    // Example: a message "timeout" from component id "Stage" is stored as "Stage:
                    // timeout".
                    AddInformation(new LowLevelProtocolInformation(info.Level, information.ComponentId + ": " + info.Description));
                }
                return true;
            }
            return true;
        }

        public override string ToString()
        {
            string info = "Component: " + this.ComponentName + "\n";
            foreach (LowLevelProtocolInformation inf in this.informations)
            {
                info += string.Format("   {0}\n", inf);
            }
            return info;
        }

        // IXPersistable methods

        public void SaveToXml(IXStorage st)
        {
            try
            {
                // Existing child nodes are removed first, so saving into the same storage again
                // does not duplicate Information elements.
                st.RemoveNodes();

                st.SetAttributeValue("ComponentId", this.ComponentId);
                st.SetAttributeValue("ComponentName", this.ComponentName);
                
                foreach (var info in this.informations)
                {
                    st.SaveAddElementData("Information", info);
                }

                SaveToXmlCore(st);
            }
            catch (System.Exception exc)
            {
                // Save and load errors are logged through the service manager rather than
                // rethrown.
                ServiceManager.Instance.LogException(exc, null);
            }
        }
        
        public void LoadFromXml(IXStorage st)
        {
            try
            {
                // Missing attributes fall back to the current values.
                this.ComponentId = st.GetAttributeValue("ComponentId", this.ComponentId);
                this.ComponentName = st.GetAttributeValue("ComponentName", this.ComponentName);

                this.informations.Clear();
                foreach (IXStorage eleSt in st.GetElements("Information"))
                {
                    var info = new LowLevelProtocolInformation();
                    eleSt.LoadElementData(info);
                    // Loaded entries replace the previous list and are appended directly, bypassing
                    // AddInformation, so no Info entries are dropped.
                    this.informations.Add(info);
                }

                LoadFromXmlCore(st);
            }
            catch (System.Exception exc)
            {
                ServiceManager.Instance.LogException(exc, null);
            }
        }
        
        /// <summary>
        /// Hook for subclasses, called after the base attributes and entries have been written.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {

        }
        
        /// <summary>
        /// Hook for subclasses, called after the base attributes and entries have been read.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {

        }
    }
}
