/*
 * Turns a Rule<T> into a display tree. Its predicate is flattened into a list of leaf conditions,
 * and its consequent and alternative into lists of leaf actions and nested rules. Each nested rule
 * builds its own subtree recursively through the same static builders. Nested rules are also
 * collected into Items, those from the alternative branch flagged with IsAlternative, so a tree
 * view can recurse through Items alone. Because RuleViewModel derives from the action base, a rule
 * can appear wherever an action can.
 */
using System;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class RuleViewModel<T> : RuleActionViewModelBase<T>
    {
        private Rule<T> rule;
        /// <summary>
        /// Set by the parent rule's SetData, never by this rule itself; changing it raises no
        /// notification.
        /// </summary>
        private bool isAlternative;

        private System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> predicate =
            new System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>>();

        private System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> consequent =
            new System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>>();

        private System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> alternative =
            new System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>>();

        /// <summary>
        /// Only the rules nested directly in this rule's consequent or alternative, consequent ones
        /// first; deeper rules sit in their own Items.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<RuleViewModel<T>> items =
            new System.Collections.ObjectModel.ObservableCollection<RuleViewModel<T>>();

        public RuleViewModel()
        {
        }


        #region Properties

        public string Id
        {
            get { return this.rule.Name; }
        }

        public string Name
        {
            get { return this.rule.Name; }
        }

        public bool IsAlternative
        {
            get { return this.isAlternative; }
            set { this.isAlternative = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> Predicate
        {
            get { return this.predicate; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> Consequent
        {
            get { return this.consequent; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> Alternative
        {
            get { return this.alternative; }
        }

        public System.Collections.ObjectModel.ObservableCollection<RuleViewModel<T>> Items
        {
            get { return this.items; }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Recursively flattens a condition tree into a flat list of leaf view models, dropping the
        /// and/or structure. Example: A and (B or C) gives [A, B, C]. A condition of any other
        /// type, or null, gives an empty list.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> ViewModelsFromCondition(IRuleCondition<T> condition)
        {
            System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> viewModels =
                new System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>>();

            if (condition is RuleCondition<T>)
            {
                RuleConditionViewModel<T> viewModel = new RuleConditionViewModel<T>();
                viewModel.SetData(condition as RuleCondition<T>);
                viewModels.Add(viewModel);
            }
            else if (condition is RuleConjunction<T>)
            {
                RuleConjunction<T> conjunction = condition as RuleConjunction<T>;

                foreach (IRuleCondition<T> item in conjunction.Conditions)
                {
                    System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> subViewModels =
                        ViewModelsFromCondition(item);

                    foreach (RuleConditionViewModelBase<T> subViewModel in subViewModels)
                    {
                        viewModels.Add(subViewModel);
                    }
                }
            }
            else if (condition is RuleDisjunction<T>)
            {
                RuleDisjunction<T> disjunction = condition as RuleDisjunction<T>;

                foreach (IRuleCondition<T> item in disjunction.Conditions)
                {
                    System.Collections.ObjectModel.ObservableCollection<RuleConditionViewModelBase<T>> subViewModels =
                        ViewModelsFromCondition(item);

                    foreach (RuleConditionViewModelBase<T> subViewModel in subViewModels)
                    {
                        viewModels.Add(subViewModel);
                    }
                }
            }

            return viewModels;
        }

        /// <summary>
        /// Flattens action groups recursively and keeps rules as nodes. Example: a group of [action
        /// X, rule R, group [action Y]] gives [X, R, Y], where R builds its own subtree. Null or an
        /// unrecognised action type gives an empty list.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> ViewModelsFromAction(IRuleAction<T> action)
        {
            System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> viewModels =
                new System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>>();

            // Rules are tested before plain actions, so a nested rule becomes a RuleViewModel with
            // its own branches.
            if (action is Rule<T>)
            {
                RuleViewModel<T> viewModel = new RuleViewModel<T>();
                viewModel.SetData(action as Rule<T>);
                viewModels.Add(viewModel);
            }
            else if (action is RuleAction<T>)
            {
                RuleActionViewModel<T> viewModel = new RuleActionViewModel<T>();
                viewModel.SetData(action as RuleAction<T>);
                viewModels.Add(viewModel);
            }
            else if (action is RuleActionGroup<T>)
            {
                RuleActionGroup<T> actionGroup = action as RuleActionGroup<T>;

                foreach (IRuleAction<T> item in actionGroup.Actions)
                {
                    System.Collections.ObjectModel.ObservableCollection<RuleActionViewModelBase<T>> subViewModels =
                        ViewModelsFromAction(item);

                    foreach (RuleActionViewModelBase<T> subViewModel in subViewModels)
                    {
                        viewModels.Add(subViewModel);
                    }
                }
            }

            return viewModels;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recursion happens through the static builders: each nested Rule&lt;T&gt; gets its own
        /// RuleViewModel.SetData. A rule that contains itself would therefore not terminate.
        /// </summary>
        public void SetData(Rule<T> rule)
        {
            this.rule = rule;

            // These replace the three collection instances rather than filling them, and no
            // PropertyChanged is raised for them.
            this.predicate = ViewModelsFromCondition(rule.Predicate);
            this.consequent = ViewModelsFromAction(rule.Consequent);
            this.alternative = ViewModelsFromAction(rule.Alternative);

            // Example: consequent [action X, rule R1] and alternative [rule R2] give Items [R1,
            // R2], with R2.IsAlternative set to true. Items is appended to, not cleared.
            foreach (RuleActionViewModelBase<T> item in this.consequent)
            {
                if (item is RuleViewModel<T>)
                {
                    RuleViewModel<T> ruleViewModel = item as RuleViewModel<T>;
                    this.items.Add(ruleViewModel);
                }
            }

            foreach (RuleActionViewModelBase<T> item in this.alternative)
            {
                if (item is RuleViewModel<T>)
                {
                    RuleViewModel<T> ruleViewModel = item as RuleViewModel<T>;
                    ruleViewModel.IsAlternative = true;
                    this.items.Add(ruleViewModel);
                }
            }
        }

        #endregion
    }
}
