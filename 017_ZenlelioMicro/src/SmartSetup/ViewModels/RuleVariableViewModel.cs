/*
 * Exposes one rule variable for editing. Value reads and writes the wrapped RuleVariable directly,
 * so edits change the rule model itself. SetData must run before any property is read.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class RuleVariableViewModel : ViewModelBase
    {
        private RuleVariable variable;

        public RuleVariableViewModel()
        {
        }

        #region Properties

        public string Name
        {
            get { return this.variable.Name; }
        }

        public string DefaultValue
        {
            get { return this.variable.DefaultValue; }
        }


        public string Value
        {
            get { return this.variable.Value; }
            // Ignores null or empty input and values equal to the current one, so setting "" keeps
            // the old value. PropertyChanged for Value is raised only when the stored value
            // actually changes.
            set 
            {
                if (!string.IsNullOrEmpty(value) && this.variable.Value != value)
                {
                    this.variable.Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Methods

        public void SetData(RuleVariable variable)
        {
            this.variable = variable;
        }

        #endregion
    }
}
