/*
 * Holds one reflected type as a value plus its type name and assembly name as strings, in a form
 * XmlSerializer can write and read, with a collection keyed by the type name.
 */
using System;



namespace Zenlelio.Micro.App
{
    [Serializable]
    public class TypeInformation
    {
        object value = null;
        string type = null;
        string assembly = null;

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public string StringValue
        {
            get { return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToString(this.value, ""); }
            // Stores the string itself, so a Value set as a bool holds a string after this setter
            // runs.
            set { this.value = value; }
        }

        /// <summary>
        /// Written as an XML attribute, while the other public properties become elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public string Assembly
        {
            get { return this.assembly; }
            set { this.assembly = value; }
        }

        /// <summary>
        /// Needed by XmlSerializer to create instances while reading the cache.
        /// </summary>
        public TypeInformation()
        {
        }

        public TypeInformation(bool value, Type type, string assembly)
        {
            this.value = value;
            this.type = type.ToString();

            this.assembly = assembly;
        }

        public TypeInformation(String value, Type type, string assembly)
        {
            this.value = value;
            this.type = type.ToString();

            this.assembly = assembly;
        }
    }

    public class TypesCollection : System.Collections.ObjectModel.KeyedCollection<string, TypeInformation>
    {
        protected override string GetKeyForItem(TypeInformation item)
        {
            // The key is the stored type name, so adding an item whose Type is null throws.
            return item.Type.ToString();
        }
    }
}
