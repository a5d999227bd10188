/*
 * Holds a list of raw XML fragments as sub-commands and writes them back unchanged as child
 * elements, without interpreting their content. A fragment can be added as XML text, which is
 * handed to XStorage.Load, or as an existing storage node. A load appends every child element it
 * finds to the current list.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolRtIoSetValueCommand : LowLevelProtocolCommand
    {
        public LowLevelProtocolRtIoSetValueCommand()
                : this(string.Empty, "", "")
        {
        }
        /// <summary>
        /// Field initializers run before any constructor body, so the Reset call below already
        /// finds this list.
        /// </summary>
        private List<IXStorage> subCommands = new List<IXStorage>();
        public LowLevelProtocolRtIoSetValueCommand(string owner = "", string name = "", string subCommand = "")
            : base(owner, name)
        {
            Reset();
            // An empty or null string adds nothing, so the parameterless constructor yields a
            // command with no sub-commands.
            AddSubCommandFromXml(subCommand);
        }

        public override void Reset()
        {
            base.Reset();
            subCommands.Clear();
        }

        public void AddSubCommandFromXml(string subCommandAsXmlString)
        {
            if (!string.IsNullOrEmpty(subCommandAsXmlString))
            {
                IXStorage xml = new XStorage();
                xml.Load(subCommandAsXmlString);
                AddSubCommandFromXml(xml);
            }
        }
        public void AddSubCommandFromXml(IXStorage st)
        {
            // The node is stored by reference, so later edits to it change what gets saved.
            subCommands.Add(st);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            foreach (var subCom in subCommands)
            {
                st.AddElement(subCom);
            }
        }
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage[] commands = st.GetElements(null);
            foreach (IXStorage func in commands)
            {
                AddSubCommandFromXml(func);
            }
        }
    }

}
