using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// Defines a text condition.
    /// </summary>
    [AnalysisConditionAttribute("ConditionText", typeof(AnalysisConditionText))]
    public class AnalysisConditionText : AnalysisConditionBase
    {
        /// <summary>
        /// Default C# Segmentor Code as Template
        /// </summary>
        private const string DefaultConditionText = @"isRegionValid = true;";

        /// <summary>
        /// C# Help Code as Template
        /// </summary>
        private const string howto = @"Edit the condition (C#). The variable 'isRegionValid' is of type bool and preset with 'true'. 
Examples:

isRegionValid = true; 

// or 

double acpx = Feature.AcpX();
double acpy = Feature.AcpY();
isRegionValid = acpx+acpy>500; 

// or

isRegionValid = Feature.IntensityMean(""$Channel$Fluo1"")>100;
";

        /// <summary>
        /// Feature Measurement expression
        /// </summary>
        private string text;

        /// <summary>
        /// Name of the currently calculated feature
        /// </summary>
        private string currentFeatureName;

        /// <summary>
        /// Value of the currently calculated feature as a string
        /// </summary>
        private string currentFeatureValue;

        /// <summary>
        /// Short info of the measurement feature info used for autogeneration of the expression 
        /// </summary>
        private MeasurementFeatureInfo measurementFeatureInfo;

        /// <summary>
        /// The storage for Load and Save to xml and mainly for empty lists and unknown data
        /// </summary>
        private IXStorage storage = new XStorage("tmp");
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionText" /> class with a specific key.
        /// </summary>
        /// <param name="key">The key to be used.</param>
        public AnalysisConditionText(string key)
            : base(key, "ConditionText")
        {
            this.text = DefaultConditionText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionText"/> class.
        /// </summary>
        public AnalysisConditionText()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Gets or sets the measurement expression.
        /// </summary>
        /// <value>
        /// The measurement expression.
        /// </value>
        public string Text
        {
            get { return text; }
            set 
            {
                if (text != value)
                {
                    text = value;
                    Touch();
                }
            }
        }

        /// <summary>
        /// Gets or sets how to use information.
        /// </summary>
        /// <value>
        /// The how to.
        /// </value>
        public string HowTo
        {
            get 
            {
                return howto;
            }
        }

        /// <summary>
        /// Gets or sets the name of the current measurement feature object.
        /// </summary>
        /// <value>
        /// The name of the measurement feature object.
        /// </value>
        public string CurrentFeatureName
        {
            get 
            {
                return this.currentFeatureName;
            }

            internal set
            {
                if (currentFeatureName != value)
                {
                    currentFeatureName = value;
                    OnPropertyChanged("CurrentFeatureName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the the current value of the measurement feature object.
        /// </summary>
        /// <value>
        /// The value of the measurement feature object.
        /// </value>
        public string CurrentFeatureValue
        {
            get 
            {
                return currentFeatureValue;
            }

            internal set
            {
                if (currentFeatureValue != value)
                {
                    currentFeatureValue = value;
                    OnPropertyChanged("CurrentFeatureValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the measurement feature information. 
        /// </summary>
        /// <value>
        /// The measurement feature information.
        /// </value>
        public MeasurementFeatureInfo MeasurementFeatureInfo
        {
            get
            {
                return measurementFeatureInfo;
            }

            set
            {
                measurementFeatureInfo = value;
                if (measurementFeatureInfo != null)
                {
                    this.CurrentFeatureName = measurementFeatureInfo.GetFullName();
                }
                else
                {
                    this.CurrentFeatureName = string.Empty;
                }

                this.CurrentFeatureValue = string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a condition is valid and can be used within this class.
        /// </summary>
        public override bool IsConditionValid
        {
            get { return !string.IsNullOrEmpty(this.text); }
        }

        /// <summary>
        /// Gets a value indicating whether a condition has intensity features.
        /// </summary>
        public override bool HasIntensityFeature
        {
            get { return false; }
        }

        /// <summary>
        /// Returns an array of already used image channel names 
        /// </summary>
        public override System.Collections.Generic.IList<string> ImageChannelNames
        {
            get 
            {
                return new System.Collections.Generic.List<string>();
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the featureMinMaxCollections control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void featureMinMaxCollections_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender != this)
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Sets the defaults to the current measurement expression.
        /// </summary>
        public override void Reset()
        {
            this.Text = @"isRegionValid = true;";
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Applies the current measurement expressions.
        /// </summary>
        public void Apply()
        {
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Measures the selected feature of the region and shows its value.
        /// This algorithm is used in the learning phase
        /// </summary>
        /// <param name="analyzerData">Data collected during analysis</param>
        /// <param name="reg">Represents the segmented object</param>
        /// <param name="sub">The underlying image</param>
        public override bool UpdateValues(Zenlelio.Micro.Analyzing.Apl.Analyzer2dData analyzerData, Region2d reg, Imaging.ImageAccessor sub)
        {
            if (this.MeasurementFeatureInfo == null)
            {
                this.CurrentFeatureValue = string.Empty;
                return false;
            }

            Zenlelio.Micro.Analyzing.Apl.Functions2dRegionsToData Evaluation = new Functions2dRegionsToData(analyzerData);
            string name = this.MeasurementFeatureInfo.GetFullName();
            string MeasureExpression = string.Format("Values[0] = {0};\r\n", name);

            string ImageName = MeasurementFeatureInfo.GetImageName(this.MeasurementFeatureInfo.ImageChannelName, this.MeasurementFeatureInfo.ImageComponent);
            
            if (!analyzerData.Images.Contains(ImageName))
            {
                if (analyzerData.Images.Count <= 0)
                {
                    analyzerData.SetImageSize(sub, 0);
                }

                analyzerData.AddImage(ImageName, sub, ImageComponentHelper.GetImageComponent(this.MeasurementFeatureInfo.ImageComponent));
            }

            Zenlelio.Micro.Analyzing.Measurement.Measure2dIntensityCollection MeasureIntensityCollection = analyzerData.Measure.IntensityCollection;
            MeasureIntensityCollection.AddIntensityModule(ImageName, analyzerData.Images[ImageName]);

            double[] Values = Evaluation.MeasureValues(reg, MeasureExpression);

            CurrentFeatureValue = Values[0].ToString();

            return true;
        }

        /// <summary>
        /// Generates a c# Code snippet from a settings parameter.
        /// </summary>
        /// <returns>c# Code that is used in the evaluation phase.</returns>
        public override string GenerateExpression(int classId, Zenlelio.Micro.Analyzing.Regions.ConditionMode mode)
        {
            string result = string.Empty;

            result += string.Format("bool isRegionValid = true;\r\n");

            var condition = this.Text;
            if (string.IsNullOrEmpty(text))
            {
                condition = AnalysisConditionText.DefaultConditionText;
            }

            result += condition;

            result += string.Format("if (isRegionValid)\r\n");
            switch (mode)
            {
                case ConditionMode.Apply:
                    result += string.Format("    return 1;\r\n");
                    result += string.Format("else\r\n");
                    result += string.Format("    return 0;\r\n");
                    break;
                case ConditionMode.Teach:
                    result += string.Format("    reg.Class = {0};\r\n", classId);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies from the source serializable analysiscondition.
        /// </summary>
        /// <param name="src">The source serializable analysiscondition.</param>
        public void Copy(AnalysisConditionText src)
        {
            base.Copy(src);

            this.text = src.Text;

            foreach (var item in src.storage.GetElements(null))
            {
                storage.SetElement(item);
            }
        }

        /// <summary>
        /// Clones the source serializable analysiscondition and create a new analysiscondition
        /// </summary>
        /// <returns>The cloned new serializable analysiscondition.</returns>
        public override object Clone()
        {
            AnalysisConditionText ret = new AnalysisConditionText();
            ret.Copy(this);

            return ret;
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The IXStorage st.</param>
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
                    case "Text":
                        text = st.GetElementValue("Text", @"return 1;");
                        continue;
                    default:
                        break;
	            }

                // put unknown elements in the storage node
                storage.SetElement(item);
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The IXStorage st.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            
            st.SetElementValue("Text", this.Text);
            
            foreach (var item in storage.GetElements(null))
            {
                st.SetElement(item);
            }
        }
    }
}
