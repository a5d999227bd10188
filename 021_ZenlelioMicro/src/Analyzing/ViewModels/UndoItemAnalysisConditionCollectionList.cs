/*
 * Captures the analysis conditions of every region class as one XML string and later writes them
 * back onto a region class hierarchy. The private Persister list gathers the condition collections
 * in the order GetRegionClassList returns them and serializes them as child elements. Restore
 * rebuilds the list from the string and assigns its entries to region classes by position.
 * Equality and hashing depend only on that string, so two snapshots of identical conditions
 * compare equal.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System;
    using System.Collections.Generic;

    using Zenlelio.Micro.Analyzing.Parameters;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Represents an undo item for analysis conditions.
    /// </summary>
    internal sealed class UndoItemAnalysisConditionCollectionList : IEquatable<UndoItemAnalysisConditionCollectionList>
    {
        [NotNull]
        private readonly string xml;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoItemAnalysisConditionCollectionList"/> class.
        /// </summary>
        public UndoItemAnalysisConditionCollectionList()
        {
            // An empty snapshot makes Restore do nothing.
            this.xml = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoItemAnalysisConditionCollectionList"/> class.
        /// </summary>
        public UndoItemAnalysisConditionCollectionList(ImageAnalysisSetting rch)
        {
            var persister = new Persister();
            // Restore relies on this same call returning the classes in the same order, since
            // entries are matched by index alone.
            foreach (RegionClass regionClass in rch.GetRegionClassList(true, true))
            {
                persister.Add(regionClass.Conditions);
            }

            // UndoItem is the root element name of the stored XML.
            this.xml = persister.GetXmlString("UndoItem");
        }

        /// <summary>
        /// Restores the conditions for the given region class hierarchy
        /// </summary>
        public void Restore(ImageAnalysisSetting rch)
        {
            if (string.IsNullOrEmpty(this.xml))
            {
                return;
            }

            var persister = new Persister();
            persister.LoadFromXmlString(this.xml);
            IList<RegionClass> regionClassList = rch.GetRegionClassList(true, true);
            // Loops over the saved count, so region classes beyond it keep their current
            // conditions, and the hierarchy must have at least as many classes as were saved.
            for (int i = 0; i < persister.Count; i++)
            {
                RegionClass regionClass = regionClassList[i];
                AnalysisConditionCollection cc = persister[i];
                regionClass.Conditions = cc;
            }
        }

        #region IEquatable<UndoItemAnalysisConditionCollectionList> Members

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(UndoItemAnalysisConditionCollectionList other)
        {
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            // Ordinal comparison treats two snapshots as equal only when their XML text matches
            // character for character.
            return this.xml.Equals(other.xml, StringComparison.Ordinal);
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            // The as cast yields null for other types, which the typed Equals turns into false.
            return this.Equals(obj as UndoItemAnalysisConditionCollectionList);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        public override int GetHashCode()
        {
            const int Prime1 = 56175121;
            const int Prime2 = 37;
            int result = Prime1;
            // Built only from the XML hash, so items that are equal under Equals share a hash
            // code.
            result = (Prime2 * result) + this.xml.GetHashCode();
            return result;
        }

        #endregion

        /// <summary>
        /// Returns a string that represents the current object. 
        /// </summary>
        public override string ToString()
        {
            return this.xml;
        }

        /// <summary>
        /// analysis condition collection persister container class
        /// </summary>
        private sealed class Persister : List<AnalysisConditionCollection>, IXPersistable
        {
           public void LoadFromXml(IXStorage st)
           {
               // Clearing first makes a load replace the contents rather than add to them.
               this.Clear();
               IXStorage[] arr = st.GetElements(null);
               this.Capacity = arr.Length;
               for (int i = 0; i < arr.Length; i++)
               {
                   IXStorage st1 = arr[i];
                   var cc = new AnalysisConditionCollection();
                   // Each child element of the storage becomes one condition collection, in
                   // document order.
                   cc.LoadFromXml(st1);
                   this.Add(cc);
               }
           }

           public void SaveToXml(IXStorage st)
           {
               // Removing the existing nodes keeps a repeated save from duplicating elements.
               st.RemoveNodes();
               foreach (AnalysisConditionCollection cc in this)
               {
                   st.SaveAddElementData("AnalysisConditionCollectionList", cc);
               }
           }
        }
    }
}
