/*
 * The top-level list of rules, together with the condition and action registries needed to resolve
 * the ids stored in them. Both load and save first put the two registries into the storage's
 * UserState as a Pair. RuleCondition.LoadFromXml and RuleAction.LoadFromXml expect that Pair there
 * in order to restore their name and logic.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleCollection<T> : IXPersistable
   {
      #region Fields

      private RuleConditionCollection<T> conditions;
      private RuleActionCollection<T> actions;
      private List<Rule<T>> rules = new List<Rule<T>>();

		#endregion

		#region Constructors

		public RuleCollection
		(
			RuleConditionCollection<T> conditions,
			RuleActionCollection<T> actions)
		{
			this.conditions = conditions;
			this.actions = actions;
		}

		#endregion

		#region Properties

		public List<Rule<T>> Rules
      {
         get { return rules; }
      }

		protected RuleConditionCollection<T> Conditions
		{
			get { return conditions; }
		}

		protected RuleActionCollection<T> Actions
		{
			get { return actions; }
		}

		#endregion

		#region IXPersistable Members

		/// <summary>
		/// Reads only elements named Rule and appends them to the list, so loading into a non-empty
		/// collection keeps the existing rules.
		/// </summary>
		public void LoadFromXml(IXStorage st)
      {
         st.UserState = new Pair<RuleConditionCollection<T>,
            RuleActionCollection<T>>(conditions, actions);

         IXStorage[] list = st.GetElements(Rule<T>.PersistenceElement);
         foreach (IXStorage st1 in list)
         {
            Rule<T> item = new Rule<T>();
            item.LoadFromXml(st1);
            rules.Add(item);
         }
      }

      /// <summary>
      /// Sets the same UserState as loading does, then writes each rule as a Rule element in list
      /// order.
      /// </summary>
      public void SaveToXml(IXStorage st)
      {
         st.UserState = new Pair<RuleConditionCollection<T>,
            RuleActionCollection<T>>(conditions, actions);

         foreach (Rule<T> rule in rules)
         {
            st.SaveAddElementData(Rule<T>.PersistenceElement, rule);
         }
      }

      #endregion
   }
}
