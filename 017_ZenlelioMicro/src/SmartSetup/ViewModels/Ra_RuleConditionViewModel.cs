/*
 * Defines the condition side of a rule tree for display. A leaf condition wraps one
 * RuleCondition<T> and exposes its variables as editable view models. Conjunction and disjunction
 * nodes only hold child nodes under a fixed name. All of them share RuleConditionViewModelBase<T>,
 * so one collection can mix leaves and composites.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    /// <summary>
    /// Has no members; it exists so leaf and composite condition nodes can share one collection
    /// type.
    /// </summary>
    public class RuleConditionViewModelBase<T> : ViewModelBase
    {
        public RuleConditionViewModelBase()
        {
        }
    }

    public class RuleConditionViewModel<T> : RuleConditionViewModelBase<T>
    {
        /// <summary>
        /// Null until SetData; Id and Name read through it.
        /// </summary>
        private RuleCondition<T> condition;

        private System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel> variables =
            new System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel>();

        public RuleConditionViewModel()
            : base()
        {
        }


        #region Properties

        public string Id
        {
            get { return this.condition.Id; }
        }

        public string Name
        {
            get { return this.condition.Name; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleVariableViewModel> Variables
        {
            get { return this.variables; }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Wraps each variable of the condition in a new view model. Edits to those view models
        /// change the variables of this condition object directly. The variable list is appended
        /// to, not cleared, on each call.
        /// </summary>
        public void SetData(RuleCondition<T> condition)
        {
            this.condition = condition;

            foreach (RuleVariable variable in condition.Variables.Items.Values)
            {
                RuleVariableViewModel viewModel = new RuleVariableViewModel();
                viewModel.SetData(variable);
                this.variables.Add(viewModel);
            }
        }

        #endregion        
    }

    /// <summary>
    /// Holds child conditions under the fixed name "Conjunction". Its Conditions list is filled
    /// only by whoever builds it; RuleViewModel's builder flattens conjunctions instead of creating
    /// this node.
    /// </summary>
    public class RuleConjunctionViewModel<T> : RuleConditionViewModelBase<T>
    {
        private System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> conditions =
            new System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>>();

        public RuleConjunctionViewModel()
            : base()
        {
        }


        #region Properties

        public string Name
        {
            get { return "Conjunction"; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> Conditions
        {
            get { return this.conditions; }
        }

        #endregion
    }

    /// <summary>
    /// Mirrors the conjunction node under the fixed name "Disjunction". As with conjunctions,
    /// RuleViewModel's builder flattens disjunctions rather than creating this node.
    /// </summary>
    public class RuleDisjunctionViewModel<T> : RuleConditionViewModelBase<T>
    {
        private System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> conditions =
            new System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>>();

        public RuleDisjunctionViewModel()
            : base()
        {
        }


        #region Properties

        public string Name
        {
            get { return "Disjunction"; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> Conditions
        {
            get { return this.conditions; }
        }

        #endregion
    }
}
