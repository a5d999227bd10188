/*
 * Adds nothing to AnalysisParameterBase beyond passing the key and source through and showing
 * ToString in the debugger.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [DebuggerDisplay("{GetDebugText()}")]
    public class AnalysisParameterBaseInteractive : AnalysisParameterBase
    {
        public AnalysisParameterBaseInteractive(string key, string source)
            : base(key, source)
        {
        }

        #region Debug
        private string GetDebugText()
        {
            return ToString();
        }
        #endregion
    }
}
