using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App {
    [Serializable]
    public class AssemblyAttributeInformation {

        /// <summary>
        /// Also the collection key, so two entries with the same file name cannot coexist.
        /// </summary>
        string assemblyfileName;
        /// <summary>
        /// file attribute string specifying the assembly full path. This will 
        /// be stored in configuration file and thus be human readable 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string AssemblyfileName {
            get { return assemblyfileName; }
            set { assemblyfileName = value; }
        }

        // foreign key of assembly's meta-item configuration is file, but
        // we can only refer to them by unique guid, note that there is no
        // link between a guid and a file, e.g. it is perfectly OK to swap
        // the ObbevikViewer.dll for a ObbevikVision.dll and using the same
        // configuration file for the different files, assuming no changes were made
        // to the meta-item information supported by either DLL
        Guid guid;
        public Guid Guid {
            get { return guid; }
            set { guid = value; }
        }

        TypesCollection documentAttributesCollection = new TypesCollection();
        TypesCollection dataContextEntryAttributesCollection = new TypesCollection();
        TypesCollection supportsAdvancedModeAttributesCollection = new TypesCollection();
        TypesCollection supportsUsedAttributesCollection = new TypesCollection();

        public TypesCollection DocumentAttributes {
            get { return documentAttributesCollection; }
            set { documentAttributesCollection = value; }
        }

        public TypesCollection DataContextEntryAttributes {
            get { return dataContextEntryAttributesCollection; }
            set { dataContextEntryAttributesCollection = value; }
        }

        public TypesCollection SupportsAdvancedModeAttributes {
            get { return supportsAdvancedModeAttributesCollection; }
            set { supportsAdvancedModeAttributesCollection = value; }
        }

        public TypesCollection SupportsUsedAttributes {
            get { return supportsUsedAttributesCollection; }
            set { supportsUsedAttributesCollection = value; }
        }

        public AssemblyAttributeInformation() {
        }

        public AssemblyAttributeInformation(string assemblyfileName, Guid guid) {
            this.assemblyfileName = assemblyfileName;
            this.guid = guid;
        }
    }

    public class AssemblyAttributeInformationCollection : KeyedCollection<String, AssemblyAttributeInformation> {
        #region KeyedCollection abstract 

        protected override string GetKeyForItem(AssemblyAttributeInformation item) {
            // Keyed by file name; a null file name makes the entry unreachable by key, and
            // duplicates throw on Add.
            return item.AssemblyfileName;
        }
        #endregion
    }

}
