/*
 * Describes computed features by name, localized name, expression and unit, and stores a list of
 * them in XML with one child element per descriptor. Each child element is named after the
 * descriptor's Name, and loading reads every child whatever its name, so the two methods fit
 * together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing
{
    [Serializable]
    [DebuggerDisplay("FeatureDescriptor: NameLocalized={NameLocalized}, Name={Name}, Expression={Expression}, Unit={Unit}, ReturnType={ReturnType}")]
    public class FeatureDescriptor : IXPersistable
    {
        public string NameLocalized { get; set; }
        public string Name { get; set; }
        public string Expression { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Neither written by SaveToXml nor read by LoadFromXml, so it is null after loading.
        /// </summary>
        public Type ReturnType { get; set;  }

        #region IXPersistable Members

        /// <summary>
        /// Initializes the instance based on specified XML storage node.
        /// </summary>
        /// <param name="st">The XML storage node.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Missing attributes or elements give empty strings.
            this.NameLocalized = st.GetAttributeValue<string>("NameLocalized", string.Empty);
            this.Name = st.GetAttributeValue<string>("Name", string.Empty);
            this.Expression = st.GetElementValue<string>("Expression", string.Empty);
            this.Unit = st.GetElementValue<string>("Unit", string.Empty); ;
        }

        /// <summary>
        /// Save the instance into specified XML storage node.
        /// </summary>
        /// <param name="st">XML storage node.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("NameLocalized", this.NameLocalized);
            st.SetAttributeValue("Name", this.Name);
            st.SetElementValue("Expression", this.Expression);
            st.SetElementValue("Unit", this.Unit);
        }

        #endregion

    }

    [Serializable]
    public class FeatureDescriptorCollection : List<FeatureDescriptor>, IXPersistable
    {
        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // Replaces the whole list; each child element of st becomes one descriptor, in
            // document order.
            this.Clear();
            IXStorage[] items = st.GetElements();
            foreach (IXStorage itemnode in items)
            {
                FeatureDescriptor item = new FeatureDescriptor();
                item.LoadFromXml(itemnode);
                this.Add(item);
            }
        }


        /// <summary>
        /// Save the instance into specified XML storage node.
        /// </summary>
        /// <param name="st">XML storage node.</param>
        public void SaveToXml(IXStorage st)
        {
            // Remove all children elements of the current XML element represented by st parameter.
            st.RemoveNodes();

            foreach (var item in this)
                st.SaveAddElementData(item.Name, item);

        }

        #endregion

    }
}
