/*
 * Builds two lookup tables on first request that turn the text names of microbeam manipulation
 * types into 64-bit flag numbers for the XML reader. Each table is cached in its own field, so
 * later reads return the same instance.
 */
namespace Zenlelio.Micro.Processing.OMESerialization
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections;

    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader
    {

        /// <summary>
        /// Each value is a distinct power of two, so several names can be merged by bitwise OR; for
        /// example, FRAP and Uncaging combine to 1 | 32 = 33.
        /// </summary>
        internal System.Collections.Hashtable MicrobeamManipulationTypeValues
        {
            get
            {
                if ((this._MicrobeamManipulationTypeValues == null))
                {
                    // Keys use the default comparer, so matching is case-sensitive and "frap"
                    // finds no entry.
                    System.Collections.Hashtable h = new System.Collections.Hashtable();
                    h.Add("FRAP", ((System.Int64)(1)));
                    h.Add("FLIP", ((System.Int64)(2)));
                    h.Add("InverseFRAP", ((System.Int64)(4)));
                    h.Add("Photoablation", ((System.Int64)(8)));
                    h.Add("Photoactivation", ((System.Int64)(16)));
                    h.Add("Uncaging", ((System.Int64)(32)));
                    h.Add("OpticalTrapping", ((System.Int64)(64)));
                    h.Add("Other", ((System.Int64)(128)));
                    // The field is assigned only after all eight entries are added, so it never
                    // holds a partly filled table.
                    this._MicrobeamManipulationTypeValues = h;
                }
                return this._MicrobeamManipulationTypeValues;
            }
        }

        /// <summary>
        /// Holds the same eight name-to-flag pairs as the table above, but in a separate cache
        /// field, so the two tables are independent instances.
        /// </summary>
        internal System.Collections.Hashtable MicrobeamManipulationTypeValues1
        {
            get
            {
                if ((this._MicrobeamManipulationTypeValues1 == null))
                {
                    System.Collections.Hashtable h = new System.Collections.Hashtable();
                    h.Add("FRAP", ((System.Int64)(1)));
                    h.Add("FLIP", ((System.Int64)(2)));
                    h.Add("InverseFRAP", ((System.Int64)(4)));
                    h.Add("Photoablation", ((System.Int64)(8)));
                    h.Add("Photoactivation", ((System.Int64)(16)));
                    h.Add("Uncaging", ((System.Int64)(32)));
                    h.Add("OpticalTrapping", ((System.Int64)(64)));
                    h.Add("Other", ((System.Int64)(128)));
                    this._MicrobeamManipulationTypeValues1 = h;
                }
                return this._MicrobeamManipulationTypeValues1;
            }
        }
    }
}
