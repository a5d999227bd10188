/*
 * Holds a named numeric value that saves itself to XML as a Name attribute and a Value child
 * element, and reads both back with defaults.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing
{
    [Serializable]
    [DebuggerDisplay("{GetDebugText()}")]
    public class AttributeValue : IXPersistable
    {
        public AttributeValue()
        {
        }

        public string Name { get; set; }

        public double Value { get; set; }

        private string GetDebugText()
        {
            return string.Format("{0} = {1}", this.Name, this.Value);
        }

        #region IXPersistable Members

        /// <summary>
        /// Initializes the instance based on specified XML storage node.
        /// </summary>
        /// <param name="st">The XML storage node.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // A missing attribute gives an empty name, and a missing element gives 0.
            this.Name = st.GetAttributeValue<string>("Name", string.Empty);
            this.Value = st.GetElementValue<double>("Value", 0);
        }

        /// <summary>
        /// Save the instance into specified XML storage node.
        /// </summary>
        /// <param name="st">XML storage node.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", this.Name);
            st.SetElementValue("Value", this.Value);
        }

        #endregion

        public override string ToString()
        {
            // Produces the same text as the debugger display, for example "Width = 3".
            return String.Format("{0} = {1}", this.Name, this.Value);
        }

    }
}
