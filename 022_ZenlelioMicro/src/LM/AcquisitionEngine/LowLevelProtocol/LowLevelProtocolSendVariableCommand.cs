/*
 * A step that sends a list of named variables to a recipient under a data key. The list can be
 * given either as a List<string> or as one semicolon-separated string. It is saved as a child
 * element through DataContainerElement, and loading still reads an older form that held the list
 * in a semicolon-separated attribute.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolSendVariableCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// Five strings select the string-splitting constructor, so a command built this way holds
        /// one empty variable name, because "".Split(';') yields one empty entry.
        /// </summary>
        public LowLevelProtocolSendVariableCommand()
               : this(string.Empty, "", "", "", "")
        {
        }

        List<string> variablesToSend = new List<string>();

        public LowLevelProtocolSendVariableCommand(string owner, string name, string recipient, string dataKey, List<string> variables)
            : base(owner, name)
        {
            Recipient = recipient;
            DataKey = dataKey;
            // The caller's list is stored by reference, not copied.
            VariablesToSend = variables;
        }
        /// <summary>
        /// variables must not be null, because Split is called on it; for example, "x;y;z" becomes
        /// the three names x, y and z.
        /// </summary>
        public LowLevelProtocolSendVariableCommand(string owner, string name = "", string recipient = "", string dataKey = "", string variables = "")
            :this(owner,name,recipient,dataKey, new List<string>(variables.Split(';')))
        {
        }

        #region Properties

        public string Recipient { get; set; }

        public string DataKey { get; set; }

        public List<string> VariablesToSend
        {
            get
            {
                // A null field, which appears when null is passed to the list constructor, is
                // swapped for an empty list.
                if (null == this.variablesToSend)
                {
                    this.variablesToSend = new List<string>();
                }

                return this.variablesToSend;
            }
            private set
            {
                this.variablesToSend = value;
            }
        }

        #endregion Properties

        public override void Reset()
        {
            base.Reset();
            VariablesToSend.Clear();
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Recipient", Recipient);
            st.SetAttributeValue("DataKey", DataKey);

            IXStorage sw = st.AddElement("VariablesToSend");
            if (null != sw)
            {
                Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(sw, this.variablesToSend);
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            Recipient = st.GetAttributeValue("Recipient", string.Empty);
            DataKey = st.GetAttributeValue("DataKey", string.Empty);

            // When the attribute exists, the element is ignored; splitting keeps empty entries, so
            // "a;;b" gives a, an empty name and b.
            if (st.HasAttribute("VariablesToSend"))
            {
                // old style
                string tmpP = st.GetAttributeValue("VariablesToSend", string.Empty);
                this.variablesToSend = new List<string>(tmpP.Split(';'));
            }
            else
            {
                // new style
                IXStorage sw = st.GetElement("VariablesToSend");
                object lstVars;
                if (null != sw && Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(sw, out lstVars))
                {
                    // Only a List<string> replaces the field; otherwise the previous list stays,
                    // possibly the single empty name set at construction.
                    if (lstVars is List<string>)
                    {
                        this.variablesToSend = lstVars as List<string>;
                    }
                }
            }
        }
    }
}
