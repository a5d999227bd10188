using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// List of analysis conditions; usually part of an analysis class
    /// </summary>
    /// <seealso cref="System.Collections.ObjectModel.ObservableCollection{AnalysisConditionBase}" />
    /// <seealso cref="System.ICloneable" />
    /// <seealso cref="Zenlelio.Micro.IXPersistable" />
    public class AnalysisConditionCollection : ObservableCollection<AnalysisConditionBase>, ICloneable, IXPersistable
    {
        /// <summary>
        /// The storage for Load and Save to xml and mainly for empty lists and unknown data
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// Occurs when [item changed].
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ItemChanged;

        /// <summary>
        /// Gets the count of changes of any properties of all class supported propeties.
        /// </summary>
        /// <value>
        /// The count of modifications.
        /// </value>
        public int ModificationCount
        {
            get
            {
                int result = 0;
                foreach (AnalysisConditionBase cAnalysisCondition in this)
                {
                    result += cAnalysisCondition.ModificationCount;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a condition of this collection has intensity features.
        /// </summary>
        public bool HasIntensityFeature
        {
            get
            {
                foreach (AnalysisConditionBase cAnalysisCondition in this)
                {
                    if (cAnalysisCondition.HasIntensityFeature)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns an array of already used image channel names 
        /// </summary>
        public IList<string> ImageChannelNames
        {
            get
            {
                HashSet<string> results = new HashSet<string>();

                IList<string> channels;

                foreach (var item in this)
                {
                    if (item.HasIntensityFeature)
                    {
                        channels = item.ImageChannelNames;
                        results.UnionWith(channels);
                    }
                }

                List<string> ret = new List<string>();

                foreach (var item in results)
                {
                    ret.Add(item);
                }

                return ret;
            }
        }

        /// <summary>
        /// Copies all conditions from the source
        /// </summary>
        /// <param name="src">the source Condition collection</param>
        public void Copy(AnalysisConditionCollection src)
        {
            AnalysisConditionBase clone;

            foreach (var condition in src)
            {
                clone = (condition.Clone() as AnalysisConditionBase);
                this.Add(clone);
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>.</returns>
        public object Clone()
        {
            AnalysisConditionCollection ret = new AnalysisConditionCollection();
            ret.Copy(this);

            return ret;
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The st.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.Clear();

            IXStorage[] xsts = st.GetElements("Condition");

            if (xsts.Length > 0)
            {
                var ts = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisConditionAttribute)).Values;
                for (int i = 0; i < xsts.Length; i++)
                {
                    IXStorage xst = xsts[i];
                    string key = xst.GetAttributeValue("Key", string.Empty);
                    string source = xst.GetElementValue("Source", string.Empty);
                    AnalysisConditionAttribute cAttribute = null;
                    bool found = false;
                    TypeInformation ti = null;
                    foreach (TypeInformation typeInfo in ts)
                    {
                        ti = typeInfo;
                        cAttribute = (AnalysisConditionAttribute)ti.Attribute;
                        if (cAttribute != null && source == cAttribute.Key)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        AnalysisConditionBase condition = (AnalysisConditionBase)ti.CreateInstance();
                        condition.Key = key;
                        condition.Source = source;
                        xsts[i].LoadElementData(condition);
                        this.Add(condition);
                    }
                }
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The st.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (AnalysisConditionBase condition in this)
            {
                st.SaveAddElementData("Condition", condition);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnItemChanged(PropertyChangedEventArgs e)
        {
            var mEventList = this.ItemChanged;
            if (mEventList != null)
            {
                mEventList(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemPropertyChanged" /> event.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnItemPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            var mEventList = this.ItemChanged;
            if (mEventList != null)
            {
                mEventList(item, e);
            }
        }

        /// <summary>
        /// Inserts the item.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, AnalysisConditionBase item)
        {
            base.InsertItem(index, item);

            var iNotifyPropertyChanged = item as INotifyPropertyChanged;
            if (iNotifyPropertyChanged != null)
            {
                iNotifyPropertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.ItemPropertyChanged);
            }
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        protected override void RemoveItem(int index)
        {
            AnalysisConditionBase item = base[index];
            var iNotifyPropertyChanged = item as INotifyPropertyChanged;
            if (iNotifyPropertyChanged != null)
            {
                iNotifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.ItemPropertyChanged);
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                var iNotifyPropertyChanged = item as INotifyPropertyChanged;
                if (iNotifyPropertyChanged != null)
                {
                    iNotifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.ItemPropertyChanged);
                }
            }

            base.ClearItems();
        }

        /// <summary>
        /// Sets the item.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="item">The item.</param>
        protected override void SetItem(int index, AnalysisConditionBase item)
        {
            AnalysisConditionBase cItemToRemove = base[index];

            var iNotifyPropertyChangedOld = cItemToRemove as INotifyPropertyChanged;
            if (iNotifyPropertyChangedOld != null)
            {
                iNotifyPropertyChangedOld.PropertyChanged -= new PropertyChangedEventHandler(this.ItemPropertyChanged);
            }

            var iNotifyPropertyChangedNew = item as INotifyPropertyChanged;
            if (iNotifyPropertyChangedNew != null)
            {
                iNotifyPropertyChangedNew.PropertyChanged += new PropertyChangedEventHandler(this.ItemPropertyChanged);
            }

            base.SetItem(index, item);
        }

        /// <summary>
        /// Items the property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name1":
                case "Name2":
                case "Name3":
                case "Histogram":
                case "TableIndex":
                case "MustExecute":
                    return;
            }
            
            this.OnItemPropertyChanged(sender, new PropertyChangedEventArgs(e.PropertyName));
        }
    }
}
