/*
 * Describes a named segmentation script whose source text creates the segmenter, along with
 * whether it needs an external mask. Property setters raise PropertyChanged and bump a
 * modification counter only when the value actually changes, so comparing ModificationCount
 * reveals edits. The object persists itself through IXPersistable, writing Name as an attribute
 * and the other values as elements. Each unknown element read on load is kept in a private storage
 * and written back on save.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Analyzing.Regions {
    /// <summary>
    /// Script description holding the segmenter source
    /// </summary>
    public class ScriptDescription : INotifyPropertyChanged, IXPersistable, IEquatable<ScriptDescription> {
        string name;
        string segmenterSource;
        bool needExternalMask;
        /// <summary>
        /// ScriptDescription constructor
        /// </summary>
        public ScriptDescription() {
        }

        /// <summary>
        /// ScriptDescription constructor
        /// </summary>
        public ScriptDescription(string name, string segmenterSource) {
            this.name = name;
            this.segmenterSource = segmenterSource;
        }

        /// <summary>
        /// Equality depends on Name alone; the script source and the mask flag are ignored.
        /// </summary>
        public bool Equals(ScriptDescription sdesc) {
            return (sdesc.Name == this.name);
        }

        int modificationCount;

        /// <summary>
        /// Get the current modification count
        /// </summary>
        public int ModificationCount { get { return modificationCount; } }

        /// <summary>
        /// Called only from setters after a real change, never during loading.
        /// </summary>
        void Touch() {
            modificationCount++;
        }

        /// <summary>
        /// Optional name of this description
        /// </summary>
        public string Name {
            get { return name; }
            set {
                if (name != value) {
                    name = value;
                    Touch();
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Python script creating the segmenter
        /// </summary>
        public string SegmenterSource {
            get { return segmenterSource; }
            set {
                if (segmenterSource != value) {
                    segmenterSource = value;
                    Touch();
                    this.OnPropertyChanged("SegmenterSource");
                }
            }
        }

        /// <summary>
        /// Set this to true when the script needs an external mask.
        /// </summary>
        public bool NeedExternalMask {
            get { return needExternalMask; }
            set {
                if (this.needExternalMask != value) {
                    this.needExternalMask = value;
                    this.Touch();
                    this.OnPropertyChanged("NeedExternalMask");
                }
            }
        }

        /// <summary>
        /// Goes through the setters, so only values that differ raise PropertyChanged and count as
        /// modifications.
        /// </summary>
        public void Copy(ScriptDescription src) {
            this.Name = src.Name;
            this.SegmenterSource = src.SegmenterSource;
            this.NeedExternalMask = src.NeedExternalMask;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        /// <summary>
        /// Collects the unknown elements yielded by GetElements(null) in LoadFromXml, and SaveToXml appends
        /// them after the known values. It is replaced on each load.
        /// </summary>
        IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// Assigns fields directly, so loading raises no PropertyChanged and leaves
        /// ModificationCount unchanged. Missing values default to an empty string and false.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st) {
            this.name = st.GetAttributeValue("Name", string.Empty);
            this.segmenterSource = st.GetElementValue("SegmenterSource", string.Empty);
            this.needExternalMask = st.GetElementValue("NeedExternalMask", false);
            storage = new XStorage("tmp");
            foreach (var xst in st.GetElements(null))
                switch (xst.Name) {
                    case "SegmenterSource":
                    case "NeedExternalMask":
                        break;
                    default:
                        storage.SetElement(xst);
                        break;
                }
        }

        /// <summary>
        /// An empty source and a false flag are omitted. LoadFromXml's defaults restore them, so a
        /// null source comes back as an empty string.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st) {
            st.SetAttributeValue("Name", this.Name);
            if (!string.IsNullOrEmpty(SegmenterSource))
                st.SetElementValue("SegmenterSource", this.SegmenterSource);
            if (this.NeedExternalMask)
                st.SetElementValue("NeedExternalMask", this.NeedExternalMask);
            foreach (var xst in storage.GetElements(null))
                st.SetElement(xst);
        }
    }
}
