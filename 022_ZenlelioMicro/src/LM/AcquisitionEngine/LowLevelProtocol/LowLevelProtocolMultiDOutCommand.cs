/*
 * Switches several digital outputs in one step, using one list of port keys to turn on and one to
 * turn off. Both lists are saved as child elements through DataContainerElement. Loading still
 * accepts an older form in which each list was a semicolon-separated attribute. The properties
 * never return null, because they create an empty list whenever the field is null, so Reset and
 * other callers can use them directly.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public partial class LowLevelProtocolMultiDOutCommand : LowLevelProtocolCommand
    {
        public LowLevelProtocolMultiDOutCommand()
        : this(string.Empty, "", null, null)
        {
        }

        /// <summary>
        /// Field initializers give a new command two empty lists; the four-argument constructor
        /// then replaces them with whatever it is passed, including null.
        /// </summary>
        private List<string> portKeysToSwitchOn = new List<string>();
        private List<string> portKeysToSwitchOff = new List<string>();
        public LowLevelProtocolMultiDOutCommand(string owner, string name, List<string> portKeysToSwitchOn, List<string> portKeysToSwitchOff)
            : base(owner, name)
        {
            // The caller's lists are kept by reference, not copied, so a change made through
            // either side is seen by both.
            this.portKeysToSwitchOn = portKeysToSwitchOn;
            this.portKeysToSwitchOff = portKeysToSwitchOff;
        }

        #region Properties

        /// <summary>
        /// gets the key/name of the IOPort where the command targets. 
        /// </summary>
        public List<string> PortKeysToSwitchOn
        {
            get
            {
                // A null field, which the constructor can leave behind, is replaced here, so
                // callers never receive null.
                if (null == this.portKeysToSwitchOn)
                {
                    this.portKeysToSwitchOn = new List<string>();
                }

                return this.portKeysToSwitchOn;
            }
        }

        /// <summary>
        /// gets the key/name of the IOPort where the command targets. 
        /// </summary>
        public List<string> PortKeysToSwitchOff
        {
            get
            {
                if (null == this.portKeysToSwitchOff)
                {
                    this.portKeysToSwitchOff = new List<string>();
                }

                return this.portKeysToSwitchOff;
            }
        }

        #endregion Properties

        public override void Reset()
        {
            base.Reset();
            // Because this goes through the properties, a null field becomes an empty list instead
            // of throwing.
            PortKeysToSwitchOn.Clear();
            PortKeysToSwitchOff.Clear();
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage sw = st.AddElement("IOPortsToSwitchOn");
            if (null != sw)
            {
                Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(sw, this.portKeysToSwitchOn);
            }
            sw = st.AddElement("IOPortsToSwitchOff");
            if (null != sw)
            {
                Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(sw, this.portKeysToSwitchOff);
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // load attributes
            if (st.HasAttribute("IOPortsToSwitchOn"))
            {
                // old style
                string tmpP = st.GetAttributeValue("IOPortsToSwitchOn", string.Empty);
                // Split keeps empty entries: "A;B" gives two keys, while a missing or empty
                // attribute gives a list holding one empty string.
                this.portKeysToSwitchOn = new List<string>(tmpP.Split(';'));
                tmpP = st.GetAttributeValue("IOPortsToSwitchOff", string.Empty);
                this.portKeysToSwitchOff = new List<string>(tmpP.Split(';'));
            }
            else
            {
                // new style
                IXStorage sw = st.GetElement("IOPortsToSwitchOn");
                object keysOn;
                if (null != sw && Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(sw, out keysOn))
                {
                    // Only a deserialized List<string> replaces the field; a missing element or a
                    // value of another type leaves the current list, which is not cleared
                    // beforehand.
                    if (keysOn is List<string>)
                    {
                        this.portKeysToSwitchOn = keysOn as List<string>;
                    }
                }
                sw = st.GetElement("IOPortsToSwitchOff");
                object keysOff;
                if (null != sw && Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(sw, out keysOff))
                {
                    if (keysOff is List<string>)
                    {
                        this.portKeysToSwitchOff = keysOff as List<string>;
                    }
                }
            }
        }

    }
}
