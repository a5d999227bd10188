/*
 * Writes each row as an XElement appended to a caller's collection, with one attribute per written
 * column, named after that column's feature descriptor.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterX : FeatureWriterBase
    {
        private Collection<XElement> xElements;
        private FeatureDescriptorCollection featureDescriptors;
        private int irow;
        private bool newLine;
        private XElement newElement;

        /// <summary>
        /// With no collection, Write discards every value.
        /// </summary>
        public FeatureWriterX()
        {
            this.irow = 0;
            this.newLine = true;
        }


        public FeatureWriterX(Collection<XElement> xElements, FeatureDescriptorCollection featureDescriptors)
        {
            this.xElements = xElements;
            this.featureDescriptors = featureDescriptors;
            this.irow = 0;
            this.newLine = true;
        }

        public override void Close()
        {
            this.irow = 0;
            this.newLine = true;
        }

        /// <summary>
        /// The element is created and added on the first Write of a row and named R plus the
        /// 1-based row number (R1, R2 and so on); later writes add attributes to it. icolumn
        /// indexes featureDescriptors directly. Writing the same column twice in one row repeats an
        /// attribute name, which XElement rejects with an exception.
        /// </summary>
        public override void Write(int icolumn, object val)
        {
            // var-Wert: Kopie anlegen
            object value;
            if (val is Double)
            {
                value = Math.Round((Double)val, 5);
            }
            else
            {
                value = val;
            }

            if (xElements != null)
            {
                if (newLine)
                    newElement = new XElement("R" + (irow + 1));
                newElement.Add(new XAttribute(featureDescriptors[icolumn].Name, value));
                if (newLine)
                {
                    newLine = false;
                    xElements.Add(newElement);
                }
            }
        }

        public override void NextRow()
        {
            irow++;
            newLine = true;
        }
    }
}
