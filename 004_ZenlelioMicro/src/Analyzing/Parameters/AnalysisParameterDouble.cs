/*
 * Holds a floating-point analysis parameter with a value, a range given by Minimum and Maximum,
 * and step sizes for small and large changes. Setting either bound clamps it against the other,
 * while Value itself is never clamped. The parameter is stored in XML, with unknown elements kept
 * and written back, and can be exported as C# or Python code that rebuilds it.
 */
using System;
using System.Globalization;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameterAttribute("Double", typeof(AnalysisParameterDouble))]
    public class AnalysisParameterDouble : AnalysisParameterBase
    {
        #region Constructors
        /// <summary>
        /// Both short constructors use the range 1 to 100, value 1 and step 1.
        /// </summary>
        public AnalysisParameterDouble() : this(string.Empty, 1d, 100d, 1d, 1d) { }
        public AnalysisParameterDouble(string key) : this(key, 1d, 100d, 1d, 1d) { }

        /// <summary>
        /// Bounds and value are stored as given, without the clamping the property setters apply.
        /// SmallChange goes through its setter so that LargeChange is derived.
        /// </summary>
        public AnalysisParameterDouble(string key, double minimum, double maximum, double value, double smallChange) : base(key, "Double")
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.value = value;
            SmallChange = smallChange;
        }

        /// <summary>
        /// Lets a derived type choose its own source tag while keeping the default range 1 to 100,
        /// value 1 and step 1.
        /// </summary>
        protected AnalysisParameterDouble(string key, string source) : base(key, source)
        {
            minimum = 1d;
            value = 1d;
            maximum = 100d;
            SmallChange = 1d;
        }
        #endregion

        #region Properties

        private double minimum;
        public double Value
        {
            get { return value; }
            set
            {
                // Only a real change calls Touch; the TableIndex and Value notices are raised on
                // every set.
                if (this.value != value)
                {
                    this.value = value;
                    Touch();
                }
                OnPropertyChanged("TableIndex");
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Minimum-part of the value-range.
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
            set
            {
                // A minimum above the current maximum is cut down to it: with Maximum 100, setting
                // 150 stores 100.
                minimum = Math.Min(value, Maximum);
                OnPropertyChanged("Minimum");
            }
        }

        private double maximum;
        /// <summary>
        /// Maximum-part of the value-range.
        /// </summary>
        public double Maximum
        {
            get { return maximum; }
            set
            {
                // A maximum below the current minimum is raised to it: with Minimum 1, setting 0
                // stores 1.
                maximum = Math.Max(value, Minimum);
                OnPropertyChanged("Maximum");
            }
        }

        private double value;

        private double smallChange;
        /// <summary>
        /// Change rate for small changes.
        /// </summary>
        public double SmallChange
        {
            get { return smallChange; }
            set
            {
                smallChange = value;
                // LargeChange is always ten times the small step, so 0.5 gives 5.
                largeChange = 10d * value;
                OnPropertyChanged("SmallChange");
                OnPropertyChanged("LargeChange");
            }
        }

        private double largeChange;

        /// <summary>
        /// Change rate for large changes.
        /// </summary>
        public double LargeChange
        {
            get { return largeChange; }
        }

        /// <summary>
        /// True only for the range [1, 1].
        /// </summary>
        internal bool IsEqualOne
        {
            get
            {
                return Minimum == 1d && Maximum == 1d;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Emits Minimum, Value and Maximum in that order, then Minimum again so the range is rebuilt
        /// whatever the default bounds, SmallChange only when it is not 1, and
        /// IsInteractive only when true. The line adding p1 to rc.Parameters comes last.
        /// </summary>
        public override string GenerateCSharpCode()
	    {
            var code = string.Format("AnalysisParameterDouble p1=new AnalysisParameterDouble(\"{0}\");\r\n", Key);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Minimum = {0};\r\n", Minimum);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Value = {0};\r\n", Value);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Maximum = {0};\r\n", Maximum);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Minimum = {0};\r\n", Minimum);
            if (SmallChange != 1d)
		        code += string.Format(CultureInfo.InvariantCulture, "p1.SmallChange = {0};\r\n", SmallChange);
            if (IsInteractive)
                code += string.Format("p1.IsInteractive = true;\r\n");

	        var code2 = string.Format("rc.Parameters.Add(p1);\r\n");
	        return code + code2;
	    }

        /// <summary>
        /// Python form of the same snippet, with True for the interactive flag.
        /// </summary>
        public override string GeneratePythonCode()
        {
            var code = string.Format("p1=AnalysisParameterDouble(\"{0}\")\r\n", Key);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Minimum = {0}\r\n", Minimum);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Value = {0}\r\n", Value);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Maximum = {0}\r\n", Maximum);
            code += string.Format(CultureInfo.InvariantCulture, "p1.Minimum = {0}\r\n", Minimum);
            if (SmallChange != 1d)
                code += string.Format(CultureInfo.InvariantCulture, "p1.SmallChange = {0}\r\n", SmallChange);
            if (IsInteractive)
                code += string.Format("p1.IsInteractive = True\r\n");

            var code2 = string.Format("rc.Parameters.Add(p1)\r\n");
            return code + code2;
        }

        /// <summary>
        /// Shows an interval when the bounds differ, for example 'Interval: [1 - 100] (5)', and
        /// otherwise 'Value: [1] (5)'.
        /// </summary>
        public override string ToString()
        {
            string text;
            if (Minimum != Maximum)
                text = string.Format("Interval: [{0} - {1}] ({2})", Minimum, Maximum, Value);
            else
                text = string.Format("Value: [{0}] ({1})", Minimum, Value);
            return text;
        }

        /// <summary>
        /// Copies the bounds and value straight into the fields, so they are not clamped against
        /// each other. SmallChange goes through its setter to recompute LargeChange.
        /// </summary>
        public void Copy(AnalysisParameterDouble src)
        {
            base.Copy(src);
            minimum = src.Minimum;
            maximum = src.Maximum;
            value = src.Value;
            SmallChange = src.SmallChange;
            foreach (var el in src.storage.GetElements())
                storage.SetElement(el);
        }

        public override object Clone()
        {
            var x = new AnalysisParameterDouble();
            x.Copy(this);
            return x;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Keeps the XML elements this class does not know, for SaveToXmlCore to write back.
        /// </summary>
        IXStorage storage = new XStorage("tmp");
        /// <summary>
        /// Missing bounds and value read as 0 and a missing step as 1. smallChange is set on the
        /// field and LargeChange is recomputed from it after the loop. Base element names are
        /// skipped so they are not stashed.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            minimum = 0;
            value = 0;
            maximum = 0;
            smallChange = 1;
            foreach (var el in st.GetElements())
            {
                switch (el.Name)
                {
                    case "Name":
                        break;
                    case "Source":
                        break;
                    case "MustExecute":
                        break;
                    case "IsInteractive":
                        break;
                    case "Minimum":
                        minimum = st.GetElementValue("Minimum", 0d);
                        break;
                    case "Value":
                        value = st.GetElementValue("Value", 0d);
                        break;
                    case "Maximum":
                        maximum = st.GetElementValue("Maximum", 0d);
                        break;
                    case "SmallChange":
                        smallChange = st.GetElementValue("SmallChange", 1d);
                        break;
                    default:
                        storage.SetElement(el);
                        break;
                }
            }
            largeChange = 10d * smallChange;
        }

        /// <summary>
        /// Writes all four numbers, then the kept unknown elements.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("Minimum", minimum);
            st.SetElementValue("Value", value);
            st.SetElementValue("Maximum", maximum);
            st.SetElementValue("SmallChange", smallChange);
            foreach (var el in storage.GetElements())
                st.SetElement(el);
        }
        #endregion
    }
}
