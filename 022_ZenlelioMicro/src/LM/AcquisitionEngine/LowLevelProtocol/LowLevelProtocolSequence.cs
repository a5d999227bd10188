/*
 * Groups an ordered list of commands, nested sequences included, into one command that is saved
 * and restored recursively. Saving writes a Commandlist element with one Command child per
 * command, each filled by that command's own SaveToXml. Loading rebuilds every Command child: it
 * takes the child's Type attribute as a class name in this namespace, creates the class by
 * reflection and lets the new command load its own data.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolSequence : LowLevelProtocolCommand
    {
        #region Constructors

        public LowLevelProtocolSequence()
        : this(string.Empty, "", null)
        {
        }

        List<LowLevelProtocolCommand> commands = new List<LowLevelProtocolCommand>();
        public LowLevelProtocolSequence(string owner = "", string name = "", List<LowLevelProtocolCommand> commandList = null)
        : base(owner, name)
        {
            if (null != commandList)
            {
                // The given commands are copied into this sequence's own list, so later changes to
                // commandList are not seen here.
                Commands.AddRange(commandList);
            }
            
            // Key starts as the inherited Id and can be changed independently afterwards.
            Key = Id;
        }

        #endregion Constructors

        #region properties

        public string Key { get; set; }

        public List<LowLevelProtocolCommand> Commands
        {
            get
            {
                return this.commands;
            }
        }

        #endregion properties

        /// <summary>
        /// Recursive counting replaces each nested sequence, time series sequences included, with
        /// its own leaf count: [A, Seq[B, C], D] gives 4 recursively and 3 otherwise, and an empty
        /// nested sequence adds 0.
        /// </summary>
        public int GetCommandCount(bool recursive)
        {
            int numberOfCommands;

            if (recursive)
            {
                numberOfCommands = 0;
                foreach (LowLevelProtocolCommand initCommand in Commands)
                {
                    LowLevelProtocolSequence ssq = initCommand as LowLevelProtocolSequence;
                    if (null != ssq)
                    {
                        numberOfCommands += ssq.GetCommandCount(recursive);
                    }
                    else
                    {
                        numberOfCommands++;
                    }
                }
            }
            else
            {
                numberOfCommands = Commands.Count;
            }

            return numberOfCommands;
        }

        public override void Reset()
        {
            base.Reset();
            // A new list is assigned instead of clearing the old one, so a list fetched earlier
            // from Commands keeps its old commands.
            commands = new List<LowLevelProtocolCommand>();
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Save inherited data
            base.SaveToXmlCore(st);

            IXStorage commandList = st.AddElement("Commandlist");

            foreach (LowLevelProtocolCommand command in Commands)
            {
                IXStorage commandXml = commandList.AddElement("Command");
                command.SaveToXml(commandXml);
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Load inherited data
            base.LoadFromXmlCore(st);

            IXStorage commandListXml = st.GetElement("Commandlist");

            // Without a Commandlist element nothing is loaded, and loaded commands are appended to
            // the existing list.
            if (null != commandListXml)
            {
                foreach (IXStorage commandXml in commandListXml.GetElements("Command"))
                {
                    LowLevelProtocolCommand command = null;
                    string typeName = commandXml.GetAttributeValue("Type", string.Empty);
                    // With a null assembly name, Activator.CreateInstance searches the executing
                    // assembly and needs a public parameterless constructor, which each command
                    // class therefore declares.
                    System.Runtime.Remoting.ObjectHandle serializableObject = Activator.CreateInstance(null, this.GetType().Namespace + "." + typeName);
                    if (serializableObject != null)
                    {
                        command = serializableObject.Unwrap() as LowLevelProtocolCommand;
                        commandXml.LoadElementData(command);
                        Commands.Add(command);
                    }
                }
            }
        }
    }
}
