/*
 * Keeps a set of analysis parameters keyed by each parameter's Key, along with its own key and the
 * name of the segmentation method it belongs to. Setting Name to a registered segmenter creates
 * that segmenter and lets it fill the set through InitializeParameters. Loading from XML picks
 * each Parameter element's type by matching its Source to the registered parameter attributes;
 * unmatched elements are kept raw and their positions recorded in storagePositions. Saving
 * restores that original order unless the set's structure has changed. Property changes of the
 * items held are forwarded through ItemChanged, and ModificationCount adds the set's own counter
 * to its items'.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    public class AnalysisParameters :
        ObservableKeyedCollection<string, AnalysisParameterBase>,
        ICloneable,
        IXPersistable,
        INotifyPropertyChanged
    {
        #region private data

        /// <summary>
        /// Entry in storagePositions for a place held by a raw Parameter element whose Source
        /// matched no registered type.
        /// </summary>
        private const string UndefinedKey = "undefined";

        private string key;

        private string name;

        /// <summary>
        /// One entry per loaded Parameter element, in load order: the parameter's Key or
        /// UndefinedKey. It is null until the first load, and a cloned set starts without it.
        /// </summary>
        private List<string> storagePositions;

        /// <summary>
        /// Counts changes of the set itself; item changes are added only when ModificationCount is
        /// read.
        /// </summary>
        private int modificationCount;

        public event EventHandler<PropertyChangedEventArgs> ItemChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private IXStorage storage = new XStorage("tmp");

        #endregion

        #region ctor

        public AnalysisParameters()
        {
        }
        /// <summary>
        /// The name "Default" is mapped to "SegmenterClassBuiltinDefault" here, in the Name setter
        /// and on load, so that short form is never stored.
        /// </summary>
        public AnalysisParameters(string key, string name)
        {
            this.key = key;
            if (name == "Default")
            {
                name = "SegmenterClassBuiltinDefault";
            }
            this.name = name;
        }

        #endregion

        #region operations

        /// <summary>
        /// Ties the collection's lookup keys to each parameter's Key.
        /// </summary>
        protected override string GetKeyForItem(AnalysisParameterBase item)
        {
            return item.Key;
        }

        #endregion

        #region properties

        public string Key
        {
            get { return key; }
            set
            {
                key = value;
                OnPropertyChanged("Key");
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // tmp keeps the name as passed, so segmenter keys are compared before the
                // "Default" mapping. An unchanged name returns without Touch or notification. If
                // no segmenter types are registered, the new name is stored but nothing is raised.
                string tmp = value;
                if (value == "Default")
                {
                    value = "SegmenterClassBuiltinDefault";
                }

                if (name == value)
                    return;

                name = value;

                // im folgenden Teil wird die zu der Aenderung des Namens der Segmentationsmethode
                // passende Parametersätze gesetzt.
                if (!string.IsNullOrEmpty(name))
                {
                    TypesCollection list =
                        AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SegmenterClassAttribute));
                    if (list == null)
                        return;
                    foreach (TypeInformation info in list.Values)
                    {
                        SegmenterClassAttribute attr = info.Attribute as SegmenterClassAttribute;
                        if (tmp == attr.Key)
                        {
                            // hiermit wird eine neue Instanz des Segmentierungsalgorithmus erzeugt. 
                            SegmenterClassBase segmenter = info.CreateInstance() as SegmenterClassBase;
                            // A type that does not yield a segmenter ends the search, but the set
                            // is still touched and the name announced.
                            if (segmenter == null)
                                break;

                            // Folds the current total into the set's own counter before the
                            // segmenter changes the items: own 2 and items 3 give own 7, so the
                            // reported count does not drop if the items are replaced by fresh
                            // ones.
                            modificationCount += ModificationCount;

                            // hiermit werden die in der Klasse gespeicherten Parameter in die aktuelle 
                            // Liste der Parameter kopiert
                            segmenter.InitializeParameters(this);
                            break;
                        }
                    }
                }
                Touch();
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Nummer der Änderungen im Objekt
        /// </summary>
        internal int ModificationCount
        {
            get
            {
                // Example: own count 1 and two items at 2 and 3 give 6.
                int count = modificationCount;
                foreach (AnalysisParameterBase item in this)
                {
                    count += item.ModificationCount;
                }
                return count;
            }
        }

        #endregion

        #region interface ICloneable

        /// <summary>
        /// Kopierung der Daten der Übergabe
        /// </summary>
        /// <param name="src"></param>
        public void Copy(AnalysisParameters src)
        {
            // Clear comes first, so cloned items replace the old ones rather than joining them.
            // Name is copied into the field, which skips the segmenter lookup and Touch. Each item
            // is cloned, so the two sets share no parameter objects.
            Clear();
            Key = src.Key;
            name = src.Name;
            foreach (AnalysisParameterBase item in src)
            {
                AnalysisParameterBase newitem = item.Clone() as AnalysisParameterBase;
                Add(newitem);
            }
        }

        public object Clone()
        {
            // The new set has no load positions and no raw elements, so it saves its items in
            // collection order.
            AnalysisParameters para = new AnalysisParameters();
            para.Copy(this);
            return para;
        }

        #endregion

        #region interface IXPersistable

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Clear also detaches the change handler from every old item.
            Clear();
            storage.RemoveNodes();

            if (storagePositions == null)
            {
                storagePositions = new List<string>();
            }
            else
            {
                storagePositions.Clear();
            }
            // Missing attributes fall back to key "Segmentation" and the built-in default
            // segmenter name.
            Key = st.GetAttributeValue("Key", "Segmentation");
            name = st.GetAttributeValue("Name", "SegmenterClassBuiltinDefault");
            if (name == "Default")
            {
                name = "SegmenterClassBuiltinDefault";
            }

            IXStorage[] storages = st.GetElements("Parameter");
            if (storages.Length > 0)
            {
                // es wird die Liste mit den möglichen Analysis-Parameters abgefragt
                TypesCollection typeColl = 
                    AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisParameterAttribute));
                ICollection<TypeInformation> list = typeColl.Values;
                for (int i = 0; i < storages.Length; i++)
                {
                    IXStorage node = storages[i];
                    string source = node.GetElementValue("Source", string.Empty);
                    string pKey = node.GetAttributeValue("Key", string.Empty);
                    AnalysisParameterAttribute attribute = null;

                    bool found = false;
                    TypeInformation typeInfo = null;
                    // Searches the registered types in turn for one whose attribute key equals the
                    // element's Source. typeInfo ends on the last type even without a match, so
                    // only found decides.
                    foreach (TypeInformation type in list)
                    {
                        typeInfo = type;
                        attribute = typeInfo.Attribute as AnalysisParameterAttribute;
                        if (source == attribute.Key)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // UndefinedKey marks where the raw node sat, so a save can put it back in
                        // the same place.
                        storagePositions.Add(UndefinedKey);
                        // hiermit werden später undefinierte Analysis-Parameters recht vollständig
                        // geschrieben
                        storage.AddElement(node);
                    }
                    else
                    {
                        // The position is recorded under the same Key the collection uses; Key and
                        // Source are set on the new instance before its element data is loaded.
                        storagePositions.Add(pKey);
                        AnalysisParameterBase param = typeInfo.CreateInstance() as AnalysisParameterBase;
                        param.Key = pKey;
                        param.Source = source;
                        storages[i].LoadElementData(param);
                        Add(param);
                    }
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // RemoveNodes clears the target first, so the output holds only what is written here.
            st.RemoveNodes();
            st.SetAttributeValue("Key", Key);
            st.SetAttributeValue("Name", Name);
            bool structChanged = ParameterStructureChanged();
            // Without load positions, or once keys were added, removed or reordered, only the
            // items held are written, in collection order, and kept raw elements are dropped.
            if (storagePositions == null || structChanged)
            {
                foreach (AnalysisParameterBase item in this)
                {
                    st.SaveAddElementData("Parameter", item);
                }
            }
            else
            {
                // Otherwise the load order is replayed: a position whose key is held writes that
                // item, and every other position takes the next kept raw element in turn.
                List<IXStorage> eleList = new List<IXStorage>();
                foreach (IXStorage sto in storage.GetElements(null))
                {
                    eleList.Add(sto);
                }
                int count = 0;
                for (int i = 0; i < storagePositions.Count; i++)
                {
                    string name = storagePositions[i];
                    AnalysisParameterBase item = Contains(name) ? this[name] : null;
                    if (item != null)
                    {
                        st.SaveAddElementData("Parameter", item);
                    }
                    else
                    {
                        st.AddElement(eleList[count++]);
                    }
                }
            }
        }

        #endregion

        #region collection interface

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnItemChanged(PropertyChangedEventArgs e)
        {
            EventHandler<PropertyChangedEventArgs> handler = ItemChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Every item added gets the change handler; RemoveItem, ClearItems and SetItem detach it,
        /// so the set only listens to items it holds.
        /// </summary>
        protected override void InsertItem(int index, AnalysisParameterBase item)
        {
            base.InsertItem(index, item);

            INotifyPropertyChanged inpc = item;
            if (inpc != null)
            {
                inpc.PropertyChanged += ItemPropertyChanged;
            }
        }

        protected override void RemoveItem(int index)
        {
            AnalysisParameterBase item = this[index];
            INotifyPropertyChanged inpc = item;
            if (inpc != null)
            {
                inpc.PropertyChanged -= ItemPropertyChanged;
            }
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (AnalysisParameterBase item in this)
            {
                INotifyPropertyChanged inpc = item;
                if (inpc != null)
                {
                    inpc.PropertyChanged -= ItemPropertyChanged;
                }
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, AnalysisParameterBase item)
        {
            AnalysisParameterBase previousItem = this[index];
            INotifyPropertyChanged inpc = previousItem;
            if (inpc != null)
            {
                inpc.PropertyChanged -= ItemPropertyChanged;
            }
            inpc = item;
            if (inpc != null)
            {
                inpc.PropertyChanged += ItemPropertyChanged;
            }
            base.SetItem(index, item);
        }

        /// <summary>
        /// The listed property names are dropped; all others are forwarded under the same name with
        /// this set as sender. TableIndex is dropped because AnalysisParameterMinArea raises it
        /// together with Value, so forwarding Value alone avoids a second event for one change.
        /// </summary>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                case "Name1":
                case "Name2":
                case "Name3":
                case "Histogram":
                case "TableIndex":
                case "MustExecute":
                    break;
                default:
                    OnItemChanged(new PropertyChangedEventArgs(e.PropertyName));
                    break;
            }
        }

        #endregion

        /// <summary>
        /// True, wenn sich die Struktur der Parameter-Liste geändert hat
        /// </summary>
        /// <returns></returns>
        private bool ParameterStructureChanged()
        {
            // Compares the Keys recorded at load, skipping UndefinedKey entries, with the items
            // held in index order. Positions [A, undefined, B] match items [A, B]. Items [B, A]
            // differ at the first key, and items [A, B, C] leave kc at 2 against a count of 3, so
            // both report a change. Without load positions there is nothing to compare and false
            // is returned.
            if (storagePositions == null)
            {
                return false;
            }

            int pc = 0;
            int kc = 0;
            for (int i = 0; i < storagePositions.Count; ++i)
            {
                string pos = storagePositions[i];
                if (pos != UndefinedKey)
                {
                    if (pc >= Count)
                    {
                        return true;
                    }
                    AnalysisParameterBase key = this[pc++];
                    if (key.Key != pos)
                    {
                        return true;
                    }
                    ++kc;
                }
            }
            if (Count != kc)
            {
                return true;
            }
            return false;
        }

        protected void Touch()
        {
            // Bumps only the set's own counter; items count their own changes.
            ++modificationCount;
        }
    }
}
