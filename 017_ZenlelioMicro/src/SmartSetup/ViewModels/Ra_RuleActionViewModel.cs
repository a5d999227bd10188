/*
 * Defines the action side of a rule tree for display. RuleActionViewModelBase<T> is the common
 * type for every node that can stand in an action list: named groups, leaf actions and, in
 * RuleViewModel, nested rules. A leaf action wraps one RuleAction<T> and gets one
 * RuleVariableViewModel per variable. Those variables write straight back into the wrapped model.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    /// <summary>
    /// Has no members; it exists so groups, leaf actions and nested rules can share one collection
    /// type.
    /// </summary>
    public class RuleActionViewModelBase<T> : ViewModelBase
    {
        public RuleActionViewModelBase()
        {
        }
    }

    public class RuleActionGroupViewModel<T> : RuleActionViewModelBase<T>
    {
        private System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> actions = 
            new System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>>();

        public RuleActionGroupViewModel()
            : base()
        {
        }


        #region Properties

        /// <summary>
        /// Fixed label; a group carries no name of its own.
        /// </summary>
        public string Name
        {
            get { return "ActionGroup"; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> Actions
        {
            get { return this.actions; }
        }

        #endregion
    }

    public class RuleActionViewModel<T> : RuleActionViewModelBase<T>
    {
        private RuleAction<T> action;

        private System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel> variables =
            new System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel>();

        public RuleActionViewModel()
        {
        }


        #region Properties

        public string Id
        {
            get { return this.action.Id; }
        }

        public string Name
        {
            get { return this.action.Name; }
        }        

        public System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel> Variables
        {
            get { return this.variables; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be called once before Id or Name are read. Each call appends more variable view
        /// models, because the list is not cleared.
        /// </summary>
        public void SetData(RuleAction<T> action)
        {
            this.action = action;

            // Variables appear in the order the Values collection enumerates them.
            foreach (RuleVariable variable in action.Variables.Items.Values)
            {
                RuleVariableViewModel viewModel = new RuleVariableViewModel();
                viewModel.SetData(variable);
                this.variables.Add(viewModel);
            }
        }

        #endregion
    }
}
