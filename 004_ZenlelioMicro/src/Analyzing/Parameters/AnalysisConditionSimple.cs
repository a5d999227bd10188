using System.Globalization;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisConditionAttribute("ConditionSimple", typeof(AnalysisConditionSimple))]
    public class AnalysisConditionSimple : AnalysisConditionBase
    {
        private double minimum;

        private double maximum;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionSimple" /> class with  a specific key.
        /// </summary>
        /// <param name="key">The key to be used.</param>
        public AnalysisConditionSimple(string key)
            : base(key, "ConditionSimple")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConditionSimple"/> class.
        /// </summary>
        public AnalysisConditionSimple()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Minimum
        {
            get
            {
                return minimum;
            }

            set
            {
                if (minimum != value)
                {
                    minimum = value;
                    Touch();
                }

                OnPropertyChanged("Minimum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Maximum
        {
            get
            {
                return maximum;
            }

            set
            {
                if (maximum != value)
                {
                    maximum = value;
                    Touch();
                }

                OnPropertyChanged("Maximum");
            }
        }

        /// <summary>
        /// Wipes out old intermediate Min and Max values; for apply, they will be recalculated from the data the condition should be applied on
        /// </summary>
        public override void Reset()
        {
            this.Minimum = -100000.0;
            this.Maximum = 100000.0;
        }

        /// <summary>
        /// Updates the min and max of all features, if the incoming regions values are less or greater than the current min or max respectivly. 
        /// This algorithm is used in the learning phase
        /// </summary>
        /// <param name="analyzerData">Data collected during analysis</param>
        /// <param name="reg">Represents the segmented object</param>
        public override bool UpdateValues(Zenlelio.Micro.Analyzing.Apl.Analyzer2dData analyzerData, Region2d reg, Imaging.ImageAccessor sub)
        {
            return true;
        }

        /// <summary>
        /// Generates a c# Code snippet.
        /// </summary>
        /// <returns>c# Code that is used in the evaluation phase.</returns>
        public override string GenerateExpression(int classId, Zenlelio.Micro.Analyzing.Regions.ConditionMode mode)
        {
            string result = string.Empty;

            string FeatureName = "AcpX";

            result = string.Format(CultureInfo.InvariantCulture, "if ({0}<=Feature.{1}() && Feature.{2}()<={3})", Minimum, FeatureName, FeatureName, Maximum);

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
        /// Copies the specified source.
        /// </summary>
        /// <param name="src">The source.</param>
        public void Copy(AnalysisConditionSimple src)
        {
            base.Copy(src);

            this.minimum = src.Minimum;
            this.maximum = src.Maximum;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The cloned new object.</returns>
        public override object Clone()
        {
            AnalysisConditionSimple ret = new AnalysisConditionSimple();
            ret.Copy(this);

            return ret;
        }

        /// <summary>
        /// Loads from XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            this.minimum = st.GetElementValue("Minimum", 0.0);
            this.maximum = st.GetElementValue("Maximum", 0.0);
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("Minimum", this.minimum);
            st.SetElementValue("Maximum", this.maximum);
        }
    }
}
