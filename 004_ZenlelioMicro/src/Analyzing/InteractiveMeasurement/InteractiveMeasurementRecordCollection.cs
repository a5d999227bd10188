/*
 * Thread-safe list of measurement records, since SynchronizedCollection guards each operation with
 * a lock. It reads and writes itself as a sequence of InteractiveMeasurementRecord XML elements,
 * delegating each one to the record's own LoadFromXml and SaveToXml. Loading appends to the
 * existing contents rather than replacing them.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    [Serializable]
    public class InteractiveMeasurementRecordCollection : SynchronizedCollection<InteractiveMeasurementRecord>, IXPersistable
    {
        public void LoadFromXml(IXStorage st)
        {
            IXStorage[] measurementArray = st.GetElements("InteractiveMeasurementRecord");

            InteractiveMeasurementRecord measurement;
            foreach (IXStorage measurementStorage in measurementArray)
            {
                measurement = new InteractiveMeasurementRecord();
                measurement.LoadFromXml(measurementStorage);
                this.Add(measurement);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            lock (this.SyncRoot)
            {
                int count = this.Count;
                for (int i = 0; i < count; i++)
                {
                    st.SaveAddElementData("InteractiveMeasurementRecord", this[i]);
                }
            }
        }

        public void SaveAs(string fileName, string rootNode)
        {
            // Must describe InteractiveMeasurementRecordCollection as a root node of the XML tree.
            // because null element cannot load back.
            XPersistableExtensions.SaveToXmlFile(this, rootNode, fileName);
        }

        /// <summary>
        /// Goes through LoadFromXml, so records read from the file are added to those already held.
        /// </summary>
        public void Open(string fileName)
        {
            XPersistableExtensions.LoadFromXmlFile(this, fileName);
        }
    }
}
