using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// A condition with list of measurement features, each having a minimum and a maximum
    /// </summary>
    [AnalysisConditionAttribute("ConditionMinMax", typeof(AnalysisConditionMinMax))]
    public class AnalysisConditionMinMax : AnalysisConditionBase
    {
        /// <summary>
        /// Collection of feature minimum/maximum pairs
        /// </summary>
        private FeatureMinMaxCollections featureMinMaxCollections;

        /// <summary>
        /// The storage for Load and Save to xml and mainly for empty lists and unknown data
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionMinMax" /> class with a specific key.
        /// </summary>
        /// <param name="key">The key to be used.</param>
        public AnalysisConditionMinMax(string key)
            : base(key, "ConditionMinMax")
        {
        }

        /// <summary>
        /// Gets a count of modifications from this object or the aggregate of modifications from contained objects
        /// </summary>
        public override int ModificationCount
        {
            get { return FeatureMinMaxCollections.ModificationCount; }
        }

        /// <summary>
        /// Gets or sets the feature min max collections.
        /// </summary>
        /// <value>
        /// The feature min max collections.
        /// </value>
        public FeatureMinMaxCollections FeatureMinMaxCollections
        {
            get
            {
                if (featureMinMaxCollections == null)
                {
                    featureMinMaxCollections = new FeatureMinMaxCollections();
                    featureMinMaxCollections.PropertyChanged += featureMinMaxCollections_PropertyChanged;
                }

                return featureMinMaxCollections;
            }

            set
            {
                if (featureMinMaxCollections != null)
                {
                    featureMinMaxCollections.PropertyChanged -= featureMinMaxCollections_PropertyChanged;
                }

                featureMinMaxCollections = value;
                if (featureMinMaxCollections != null)
                {
                    featureMinMaxCollections.PropertyChanged += featureMinMaxCollections_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a condition is valid and can be used within this class.
        /// </summary>
        public override bool IsConditionValid
        {
            get { return FeatureMinMaxCollections.IsConditionValid; }
        }

        /// <summary>
        /// Gets a value indicating whether a condition has intensity features.
        /// </summary>
        public override bool HasIntensityFeature
        {
            get { return FeatureMinMaxCollections.HasIntensityFeature; }
        }

        /// <summary>
        /// Returns an array of already used image channel names 
        /// </summary>
        public override IList<string> ImageChannelNames
        {
            get { return FeatureMinMaxCollections.ImageChannelNames; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionMinMax"/> class.
        /// This creates an empty analysis class, usually used during cloning or deserialization.
        /// </summary>
        public AnalysisConditionMinMax()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Handles the PropertyChanged event of the featureMinMaxCollections control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void featureMinMaxCollections_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != this)
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Wipes out old intermediate Min and Max values; for apply, they will be recalculated from the data the condition should be applied on
        /// </summary>
        public override void Reset()
        {
            FeatureMinMaxCollections.Reset();
        }

        /// <summary>
        /// Updates the min and max of all features, if the incoming regions values are less or greater than the current min or max respectivly. 
        /// <para>This algorithm is used in the learning phase</para>
        /// Learn as defined the possibility given to the operator to enter values for thresholding within the schape detectiom process.
        /// The operator may define one or multiple features in the Features region of the UI.
        /// The operator has the possibility to add rules to filter out regions.
        /// If feedback is provided by the user for example that he wants to have all particles smaller than 2,5μ removed from count
        /// then based on this feedback a minimum of 2,5μm can be assigned and it will be removed 
        /// </summary>
        /// <param name="analyzerData">Data collected during analysis</param>
        /// <param name="reg">Represents the segmented object</param>
        public override bool UpdateValues(Zenlelio.Micro.Analyzing.Apl.Analyzer2dData analyzerData, Region2d reg, Imaging.ImageAccessor sub)
        {
            ImageAnalysisSetting cSetting = analyzerData.ImageAnalysisSetting;
            if (cSetting == null)
            {
                return false;
            }

            RegionClass cClass = cSetting.SelectedRegionClass;
            if (cClass == null)
            {
                return false;
            }

            FeatureMinMaxCollections fmmc = null;
            
            foreach (AnalysisConditionBase cItem in cClass.Conditions)
            {
                AnalysisConditionMinMax mm = cItem as AnalysisConditionMinMax;
                if (mm != null)
                {
                    fmmc = mm.FeatureMinMaxCollections;
                }
            }

            if (fmmc == null)
            {
                return false;
            }

            CollectionView cv = CollectionViewSource.GetDefaultView(fmmc.Collection) as CollectionView;
            if (cv == null)
            {
                return false;
            }


            FeatureMinMaxCollection item = cv.CurrentItem as FeatureMinMaxCollection;
            if (item == null)
            {
                return false;
            }

            Zenlelio.Micro.Analyzing.Apl.Functions2dRegionsToData Evaluation = new Functions2dRegionsToData(analyzerData);
            string MeasureExpression = item.GenerateMeasureExpression();
            double[] Values = Evaluation.MeasureValues(reg, MeasureExpression);

            item.SetValues(Values);

            return true;
        }

        /// <summary>
        /// Generates a c# Code snippet from a FeatureMinMaxCollection. This
        /// will be used in the post condition phase
        /// </summary>
        /// <returns>c# Code that is used in the evaluation phase.</returns>
        public override string GenerateExpression(int classId, Zenlelio.Micro.Analyzing.Regions.ConditionMode mode)
        {
            return FeatureMinMaxCollections.GenerateExpression(classId, mode);
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="src">The source <see cref="AnalysisConditionMinMax"/>.</param>
        public void Copy(AnalysisConditionMinMax src)
        {
            this.FeatureMinMaxCollections = src.FeatureMinMaxCollections.CloneViaXml();

            base.Copy(src);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The cloned objects.</returns>
        public override object Clone()
        {
            AnalysisConditionMinMax ret = new AnalysisConditionMinMax();
            ret.Copy(this);

            return ret;
        }

        /// <summary>
        /// Saves to XML core function.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            foreach (var item in storage.GetElements(null))
            {
                st.SetElement(item);
            }

            if (FeatureMinMaxCollections.Collection.Count != 0)
            {
                st.SaveAddElementData("FeatureMinMaxCollections", FeatureMinMaxCollections);
            }
        }

        /// <summary>
        /// Loads from XML core function.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            foreach (var item in st.GetElements(null))
            {
                switch (item.Name)
                {
                    case "Name":
                    case "Source":
                        continue;

                    case "FeatureMinMaxCollections":
                        st.LoadElementData("FeatureMinMaxCollections", FeatureMinMaxCollections);
                        break;

                    default:
                        // put unknown elements in the storage node
                        storage.SetElement(item);
                        break;
                }
            } 
        }
    }
}
