/*
 * Holds a single true or false analysis parameter. It can be saved to XML and exported as a C# or
 * Python snippet that rebuilds it and adds it to rc.Parameters.
 */
using System;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameterAttribute("Boolean", typeof(AnalysisParameterBoolean))]
    public class AnalysisParameterBoolean : AnalysisParameterBase
    {
        #region Constructors
        public AnalysisParameterBoolean(string key) : base(key, "Boolean") { }

        public AnalysisParameterBoolean() : this(string.Empty) { }
        #endregion

        private bool value;
        public bool Value
	    {
	        get { return value; }
            set
            {
                // Touch is called only on a real change, but the Value notice is raised on every
                // set.
                if (this.value != value)
                {
                    this.value = value;
                    Touch();
                }
                OnPropertyChanged("Value");
            }
	    }
	    
	    #region Methods

        /// <summary>
        /// The key is placed between quotes as it stands. The IsInteractive line is emitted only
        /// when true, since a new parameter starts with the flag false.
        /// </summary>
        public override string GenerateCSharpCode()
	    {
            var code = string.Format("AnalysisParameterBoolean p1=new AnalysisParameterBoolean(\"{0}\");\r\n", Key);
            code += string.Format("p1.Value = {0};\r\n", Value ? "true" : "false");
            if (IsInteractive)
                code += string.Format("p1.IsInteractive = true;\r\n");

	        code += string.Format("rc.Parameters.Add(p1);\r\n");

	        return code;
	    }

        /// <summary>
        /// Same snippet in Python form, with True and False spelled the Python way and no
        /// semicolons.
        /// </summary>
        public override string GeneratePythonCode()
        {
            var code = string.Format("p1=AnalysisParameterBoolean(\"{0}\")\r\n", Key);
            code += string.Format("p1.Value = {0}\r\n", Value ? "True" : "False");
            if (IsInteractive)
                code += string.Format("p1.IsInteractive = True\r\n");

            code += string.Format("rc.Parameters.Add(p1)\r\n");

            return code;
        }

        public override string ToString()
        {
            return string.Format("Boolean: {0}", Value);
        }

        public void Copy(AnalysisParameterBoolean src)
        {
            base.Copy(src);
            value = src.Value;
        }

        /// <summary>
        /// Returns a new instance filled through Copy.
        /// </summary>
        public override object Clone()
        {
            var x = new AnalysisParameterBoolean();
            x.Copy(this);
            return x;
        }
        #endregion

	    #region protected methods
        /// <summary>
        /// Keeps the XML elements this class does not know, so SaveToXmlCore can write them back
        /// unchanged.
        /// </summary>
        IXStorage storage = new XStorage("tmp");
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Value element leaves the parameter false. The base element names are
            // skipped so they are not stashed in storage.
            value = false;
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
                    case "Value":
                        value = el.GetValue(false);
                        break;
                    default:
                        storage.SetElement(el);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes Value, then replays the kept unknown elements.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("Value", value);

            foreach (var el in storage.GetElements())
                st.SetElement(el);
        }
        #endregion
    }
}
