/*
 * Holds an integer analysis parameter with a value, a range and step sizes. Setting Minimum or
 * Maximum clamps it against the other bound, Value is stored unclamped, and LargeChange is derived
 * as ten times SmallChange. The parameter is stored in XML, keeping unknown elements for the next
 * save, and can be exported as a C# or Python snippet that rebuilds it.
 */
using System;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameterAttribute("Integer", typeof(AnalysisParameterInteger))]
    public class AnalysisParameterInteger : AnalysisParameterBase
    {
	    #region Members
        private int minimum;
        private int maximum;
        private int value;
        private int smallChange;
        private int largeChange;
        #endregion

	    #region ctors
        /// <summary>
        /// Starts with the range 1 to 100, value 1 and step 1; SmallChange goes through its setter,
        /// so LargeChange becomes 10.
        /// </summary>
        public AnalysisParameterInteger(string key) : base(key, "Integer")
	    {
	        minimum = 1;
	        value = 1;
	        maximum = 100;
	        SmallChange = 1;
	    }

	    /// <summary>
	    /// Chains to the key constructor, which already sets these defaults; the body then sets the
	    /// same values again.
	    /// </summary>
	    public AnalysisParameterInteger() : this(string.Empty)
	    {
            minimum = 1;
            value = 1;
            maximum = 100;
            SmallChange = 1;
        }

	    /// <summary>
	    /// Stores the given bounds and value as they are, without the clamping the setters apply.
	    /// </summary>
	    public AnalysisParameterInteger(string key, int minimum, int maximum,
	                                    int value, int smallChange) : base(key, "Integer")
	    {
	        this.minimum = minimum;
	        this.maximum = maximum;
	        this.value = value;
	        SmallChange = smallChange;
	    }
	    #endregion

        #region Properties
        public int Minimum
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

	    public int Maximum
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
	    
        public int Value
        {
            get { return value; }
            set
            {
                // Touch runs only on a real change; the Value notice is raised every time.
                if (this.value != value)
                {
                    this.value = value;
                    Touch();
                }
                OnPropertyChanged("Value");
            }
        }

	    public int SmallChange
	    {
	        get { return smallChange; }
	        set
	        {
	            smallChange = value;
	            // A step of 5 gives a large step of 50.
	            largeChange = 10*value;
                OnPropertyChanged("SmallChange");
                OnPropertyChanged("LargeChange");
	        }
	    }
	    
	    public int LargeChange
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
                return Minimum == 1 && Maximum == 1;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Emits the bounds and value, SmallChange only when it is not 1, and IsInteractive only
        /// when true, then the line adding p1 to rc.Parameters.
        /// </summary>
        public override string GenerateCSharpCode()
	    {
            var code = string.Format("AnalysisParameterInteger p1=new AnalysisParameterInteger(\"{0}\");\r\n", Key);
            code += string.Format("p1.Minimum = {0};\r\n", Minimum);
            code += string.Format("p1.Value = {0};\r\n", Value);
            code += string.Format("p1.Maximum = {0};\r\n", Maximum);
            code += string.Format("p1.Minimum = {0};\r\n", Minimum);
            
            if (SmallChange != 1)
		        code += string.Format("p1.SmallChange = {0};\r\n", SmallChange);

            if (IsInteractive)
                code += string.Format("p1.IsInteractive = true;\r\n");

	        var code2 = string.Format("rc.Parameters.Add(p1);\r\n");

            return code + code2;
	    }

        /// <summary>
        /// Python form of the same snippet, with True for the interactive flag and no semicolons.
        /// </summary>
        public override string GeneratePythonCode()
        {
            var code = string.Format("p1=AnalysisParameterInteger(\"{0}\")\r\n", Key);
            code += string.Format("p1.Minimum = {0}\r\n", Minimum);
            code += string.Format("p1.Value = {0}\r\n", Value);
            code += string.Format("p1.Maximum = {0}\r\n", Maximum);
            code += string.Format("p1.Minimum = {0}\r\n", Minimum);

            if (SmallChange != 1)
                code += string.Format("p1.SmallChange = {0}\r\n", SmallChange);

            if (IsInteractive)
                code += string.Format("p1.IsInteractive = True\r\n");

            var code2 = string.Format("rc.Parameters.Add(p1)\r\n");

            return code + code2;
        }

        /// <summary>
        /// Shows 'Interval: [1 - 100] (5)' when the bounds differ, and otherwise 'Value: [1] (5)'.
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
        /// Fields are copied without clamping; SmallChange uses its setter so LargeChange follows.
        /// </summary>
        public void Copy(AnalysisParameterInteger src)
        {
            base.Copy(src);
            minimum = src.Minimum;
            maximum = src.Maximum;
            value = src.Value;
            SmallChange = src.SmallChange;
            foreach (var el in src.storage.GetElements())
                storage.SetElement(el);
        }

        /// <summary>
        /// Returns a new instance filled through Copy.
        /// </summary>
        public override object Clone()
        {
            var x = new AnalysisParameterInteger();
            x.Copy(this);
            return x;
        }
        #endregion

        #region protected methods
        IXStorage storage = new XStorage("tmp");
        /// <summary>
        /// Missing bounds and value read as 0 and a missing step as 1. The step is set on the
        /// field and LargeChange is recomputed from it after the loop. Base element names are skipped so they are
        /// not kept in storage.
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
                        minimum = st.GetElementValue("Minimum", 0);
                        break;
                    case "Value":
                        value = st.GetElementValue("Value", 0);
                        break;
                    case "Maximum":
                        maximum = st.GetElementValue("Maximum", 0);
                        break;
                    case "SmallChange":
                        smallChange = st.GetElementValue("SmallChange", 1);
                        break;
                    default:
                        storage.SetElement(el);
                        break;
                }
            }
            largeChange = 10*smallChange;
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
