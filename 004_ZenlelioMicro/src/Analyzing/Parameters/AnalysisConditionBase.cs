using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// Base class for AnalysisCondition models, like AnalysisConditionMinMax and AnalysisConditionSimple.
    /// A condition model is normally shared with other colleagues, like serializable, external dependency free.
    /// </summary>
    public abstract class AnalysisConditionBase : INotifyPropertyChanged, ICloneable, IXPersistable
    {
        /// <summary>
        /// Explicitly given name; used in StrProviderExtension markup expression (marked with '@' as first char)
        /// </summary>
        private string name;

        /// <summary>
        /// Key linking this condition to this class of conditions, like AnalysisConditionMinMax with Key "ConditionMinMax"
        /// </summary>
        private string key;

        /// <summary>
        /// Source of Key (with 1:1 relation to Key); will be superseed in new version
        /// </summary>
        private string source;

        /// <summary>
        /// Counts modifications
        /// </summary>
        private int modificationCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionBase"/> class. A derived class can be instantiated with a specific key.
        /// </summary>
        /// <param name="key">Key given by derived class.</param>
        internal AnalysisConditionBase(string key, string source)
        {
            Key = key;
            Source = source;
        }

        /// <summary>
        /// From interface INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a count of modifications from this object or the aggregate of modifications from contained objects
        /// </summary>
        public virtual int ModificationCount
        {
            get { return modificationCount; }
        }

        /// <summary>
        /// Gets or sets the Key of a condition, like AnalysisConditionMinMax with Key "ConditionMinMax"
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// Gets or sets the Source of a condition (with a 1:1 relation to its Key)
        /// </summary>
        /// <value>A string identifying the source of the condition.</value>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Gets or sets an explicit name, which might be provided by the user.
        /// If name starts with '@', it will be interpretated as something to be localized and will be dynamically converted to the localized string
        /// Localization uses the Localizer class.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(name) && name.StartsWith("@"))
                {
                    string localizeName = name.Substring(1);
                    int i = localizeName.LastIndexOf('_');
                    string category = localizeName;
                    if (i >= 0)
                    {
                        // localize String.IDs are separated by catgeory and localize String.ID (since unique IDs are sometimes hard to obtain by developer)
                        category = localizeName.Substring(i + 1);
                    }

                    return Localizer.Instance.GetString(localizeName, category);
                }

                return name;
            }

            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets a value indicating whether a condition is valid and can be used in the analysis or if it is still incomplete and should not be used.
        /// </summary>
        public virtual bool IsConditionValid
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether a condition has intensity features.
        /// </summary>
        public virtual bool HasIntensityFeature
        {
            get { return false; }
        }

        /// <summary>
        /// Returns an array of already used image channel names 
        /// </summary>
        public virtual IList<string> ImageChannelNames
        {
            get { return null; }
        }

        /// <summary>
        /// Wipes out old intermediate Min and Max values; for apply, they will be recalculated from the data the condition should be applied on
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Updates the min and max of all features, if the incoming regions values are less or greater than the current min or max respectivly. 
        /// <para>This algorithm is used in the learning phase</para>
        /// </summary>
        /// <param name="AnalyzerData">Data collected during analysis</param>
        /// <param name="reg">Represents the segmented object</param>
        /// <param name="sub"> the underlying image </param>
        public virtual bool UpdateValues(Zenlelio.Micro.Analyzing.Apl.Analyzer2dData AnalyzerData, Zenlelio.Micro.Analyzing.Regions.Region2d reg, Imaging.ImageAccessor sub)
        {
            return false;
        }

        /// <summary>
        /// Generates a c# Code snippet from a FeatureMinMaxCollection. This
        /// will be used in the post condition phase
        /// </summary>
        /// <returns>c# Code that is used in the evaluation phase.</returns>
        public virtual string GenerateExpression(int classId, Zenlelio.Micro.Analyzing.Regions.ConditionMode mode)
        {
            return string.Empty;
        }

        /// <summary>
        /// Copy from a source analysis region to this target instance of analysis region
        /// </summary>
        /// <param name="src">Source analysis region</param>
        public virtual void Copy(AnalysisConditionBase src)
        {
            Key = src.Key;
            name = src.name;
            Source = src.Source;
        }

        /// <summary>
        /// Clones current analysis region to a new one; new one can be modified independently from current one (deep copy).
        /// </summary>
        /// <returns>A deep copy of the current analysis region</returns>
        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        /// <param name="st">The st.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Key = st.GetAttributeValue("Key", string.Empty);
            Name = st.GetElementValue("Name", string.Empty);
            Source = st.GetElementValue("Source", string.Empty);

            LoadFromXmlCore(st);
        }

        /// <summary>
        /// Saves to xml.
        /// </summary>
        /// <param name="st">The st.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Key", Key);
            if (!(string.IsNullOrEmpty(name)))
            {
                st.SetElementValue("Name", name);
            }

            st.SetElementValue("Source", Source);

            SaveToXmlCore(st);
        }

        /// <summary>
        /// Loads from XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Increments the modification count,
        /// </summary>
        protected void Touch()
        {
            modificationCount++;
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="name">The name.</param>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
