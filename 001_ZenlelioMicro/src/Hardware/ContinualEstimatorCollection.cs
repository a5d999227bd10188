/*
 * Keeps one ContinualEstimator per mode string and reads and writes the set through IXStorage.
 * TravelTimeEstimator saves this collection as a child element and adds estimators to it when they
 * are first needed.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using System.Net.Mime;

namespace Zenlelio.Micro.Hardware
{
    #region Utilities

    // Collection
    internal class ContinualEstimatorCollection : KeyedCollection<string, ContinualEstimator>, IXPersistable
    {
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }

            // Only children named ContinualEstimator are read, and other names are skipped.
            // Loading appends to the current items, so a mode that already exists, or that appears
            // twice in the file, makes Add throw because keys must be unique.
            foreach (IXStorage n in st.GetElements(null))
            {
                switch (n.Name)
                {
                    case "ContinualEstimator":
                        {
                            ContinualEstimator estimator = new ContinualEstimator(string.Empty);
                            n.LoadElementData(estimator);
                            this.Add(estimator);
                            break;
                        }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }
            
            // Clearing the children first makes each save replace the earlier content instead of
            // adding to it.
            st.RemoveNodes();
            foreach (ContinualEstimator estimator in this)
            {
                st.SaveAddElementData("ContinualEstimator", estimator);
            }
        }

        protected override string GetKeyForItem(ContinualEstimator item)
        {
            if (item == null)
            {
                throw new NullReferenceException();
            }
            // The key is the mode alone, so the collection can never hold two estimators with the
            // same mode.
            return item.Mode;
        }
    }
    #endregion	
}
