/*
 * Pairs a mode's name with a localized name; when only one name is given, it serves as both.
 */
namespace Zenlelio.Micro.Analyzing.Parameters
{
    public class AnalysisParameterMode
    {
        #region ctor

        public AnalysisParameterMode(string name)
        {
            Name = name;
            NameLocalized = name;
        }
        public AnalysisParameterMode(string name, string nameLocalized)
        {
            Name = name;
            NameLocalized = nameLocalized;
        }

        #endregion

        #region properties

        public string Name { get; set; }
        public string NameLocalized { get; set; }

        #endregion
    }
}
