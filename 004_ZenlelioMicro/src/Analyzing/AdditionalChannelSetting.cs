/*
 * Bundles a template set of analysis parameters with the collection of additional channels,
 * creating each on first access so callers never see null. Its change count is the sum of the
 * counts of both parts. Copy, Clone and the XML methods act on both parts, while the selected UI
 * index is neither copied nor saved.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.Parameters;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing
{
    public class AdditionalChannelSetting : IXPersistable, INotifyPropertyChanged, ICloneable
    {
        #region Member variables

        /// <summary>
        /// Backing field for AnalysisParametersCollectionTemplate; it stays null until that
        /// property is read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AnalysisParametersCollection analysisParametersCollectionTemplate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AdditionalChannelCollection additionalChannelCollection;
        /// <summary>
        /// Plain value with no change counting and no event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int selectedIndex;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called when some Additional Channel property has been changed.
        /// </summary>
        /// <param name="name">The property name.</param>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public AdditionalChannelSetting()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the modification count.
        /// </summary>
        /// <value>
        /// The modification count.
        /// </value>
        public int ModificationCount
        {
            get 
            {
                // Reading the two properties creates any missing collection, so the sum can be
                // taken on a fresh setting.
                int nValue = 0;
                nValue += this.AnalysisParametersCollectionTemplate.ModificationCount;
                nValue += this.AdditionalChannelCollection.ModificationCount;
                return nValue;
            }
        }

        /// <summary>
        /// Gets the analysis parameters collection template.
        /// </summary>
        /// <value>
        /// The analysis parameters collection template.
        /// </value>
        public AnalysisParametersCollection AnalysisParametersCollectionTemplate
        {
            get 
            {
                if (this.analysisParametersCollectionTemplate == null)
                    this.analysisParametersCollectionTemplate = new AnalysisParametersCollection();
                return this.analysisParametersCollectionTemplate;
            }
        }

        /// <summary>
        /// Gets the additional channels collection.
        /// </summary>
        /// <value>
        /// The additional channels collection.
        /// </value>
        public AdditionalChannelCollection AdditionalChannelCollection
        {
            get 
            {
                if (this.additionalChannelCollection == null)
                    this.additionalChannelCollection = new AdditionalChannelCollection();
                return this.additionalChannelCollection;
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected step in the UI.
        /// </summary>
        /// <value>
        /// The index of the selected.
        /// </value>
        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                this.selectedIndex = value;
            }
        }
        #endregion

        #region Clone, Copy, etc.

        public void Copy(AdditionalChannelSetting src)
        {
            // Both parts are copied into existing or newly created collections, and SelectedIndex
            // keeps its own value.
            this.AnalysisParametersCollectionTemplate.Copy(src.AnalysisParametersCollectionTemplate);
            this.AdditionalChannelCollection.Copy(src.AdditionalChannelCollection);
        }

        public virtual object Clone()
        {
            // The new instance is filled through Copy.
            AdditionalChannelSetting aset = new AdditionalChannelSetting();
            aset.Copy(this);
            return aset;
        }
        #endregion

        #region IXPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // These element names must match those written by SaveToXml.
            st.LoadElementData("ParametersCollection", this.AnalysisParametersCollectionTemplate);
            st.LoadElementData("AdditionalChannels", this.AdditionalChannelCollection);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Empty collections are not written at all.
            if (this.AnalysisParametersCollectionTemplate.Count != 0)
                st.SaveAddElementData("ParametersCollection", this.AnalysisParametersCollectionTemplate);
            if (this.AdditionalChannelCollection != null && this.AdditionalChannelCollection.Count != 0)
                st.SaveAddElementData("AdditionalChannels", this.AdditionalChannelCollection);
        }
        #endregion
    }
}
