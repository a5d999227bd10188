// Stand-in for the device host's named set of sharpness measures that the software autofocus rates its images with.
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Devices.Compounds
{
    /// <summary>
    /// A named list of sharpness measures; the software autofocus combines their scores, each
    /// with its decision weight.
    /// </summary>
    public class AutofocusSharpnessMeasureSet : IXPersistable, ICloneable
    {
        private readonly List<SharpnessMeasure> sharpnessMeasureList = new List<SharpnessMeasure>();

        public AutofocusSharpnessMeasureSet()
        {
        }

        public AutofocusSharpnessMeasureSet(string name, params SharpnessMeasure[] measures)
        {
            Name = name;
            sharpnessMeasureList.AddRange(measures);
        }

        public string Name { get; set; }

        /// <summary>
        /// The measures of this set; the list is kept for the set's lifetime, loading refills it.
        /// </summary>
        public IList<SharpnessMeasure> SharpnessMeasureList
        {
            get { return sharpnessMeasureList; }
        }

        /// <summary>
        /// A copy with the same name and copies of the measures.
        /// </summary>
        public object Clone()
        {
            AutofocusSharpnessMeasureSet result = new AutofocusSharpnessMeasureSet { Name = Name };
            foreach (SharpnessMeasure measure in sharpnessMeasureList)
            {
                result.sharpnessMeasureList.Add((SharpnessMeasure)measure.Clone());
            }
            return result;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Name = st.GetAttributeValue("Name", Name);
            IXStorage measures = st.GetElement("SharpnessMeasures");
            if (measures != null)
            {
                sharpnessMeasureList.Clear();
                foreach (IXStorage element in measures.GetElements("SharpnessMeasure"))
                {
                    SharpnessMeasure measure = new SharpnessMeasure();
                    ((IXPersistable)measure).LoadFromXml(element);
                    sharpnessMeasureList.Add(measure);
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            if (Name != null)
            {
                st.SetAttributeValue("Name", Name);
            }
            IXStorage measures = st.AddElement("SharpnessMeasures");
            foreach (SharpnessMeasure measure in sharpnessMeasureList)
            {
                ((IXPersistable)measure).SaveToXml(measures.AddElement("SharpnessMeasure"));
            }
        }
    }
}
