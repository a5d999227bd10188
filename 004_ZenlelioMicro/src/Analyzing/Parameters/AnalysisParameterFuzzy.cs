/*
 * Marks an analysis parameter of kind Fuzzy that carries no value of its own. It holds only the
 * base fields, copies and clones them, and leaves XML handling to the base class.
 */
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameterAttribute("Fuzzy", typeof(AnalysisParameterFuzzy))]
    public class AnalysisParameterFuzzy : AnalysisParameterBase
    {
        #region Constructors
        public AnalysisParameterFuzzy(string key) : base(key, "Fuzzy") { }

        public AnalysisParameterFuzzy() : this(string.Empty) { }
        #endregion

        #region Methods (public)
        public override string ToString()
        {
            return "Fuzzy";
        }

	    /// <summary>
	    /// Only the base fields exist, so Copy just delegates.
	    /// </summary>
	    public void Copy(AnalysisParameterFuzzy src)
	    {
            base.Copy(src);
	    }

        /// <summary>
        /// Returns a new instance filled through Copy.
        /// </summary>
        public override object Clone()
        {
            var x = new AnalysisParameterFuzzy();
            x.Copy(this);
            return x;
        }
        #endregion

        #region protected methods
        IXStorage storage = new XStorage("tmp");

	    protected override void SaveToXmlCore(IXStorage st)
	    {
            base.SaveToXmlCore(st);
	    }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
        }
        #endregion
    }
}
