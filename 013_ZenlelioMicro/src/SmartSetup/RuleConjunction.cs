/*
 * Logical AND over any number of conditions. It is itself a condition, so it can nest inside other
 * conjunctions, disjunctions or rules. Each child is saved as an element named after its class.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleConjunction<T> : IRuleCondition<T>, IXPersistable
   {
      #region Constants

      public const string PersistenceElement = "Conjunction";

      #endregion

      #region Fields

      private List<IRuleCondition<T>> conditions
         = new List<IRuleCondition<T>>();

      #endregion

      #region Constructors

      public RuleConjunction(params IRuleCondition<T>[] list)
      {
         conditions.AddRange(list);
      }

      #endregion

      #region Properties

      public List<IRuleCondition<T>> Conditions
      {
         get { return conditions; }
      }

      #endregion

      #region IRuleCondition<T> Members

      /// <summary>
      /// Starts at true, so an empty conjunction passes. It stops at the first false child and
      /// tests no later children; with children false, true, only the first runs.
      /// </summary>
      public bool Test(T subject)
      {
         bool value = true;

         foreach (IRuleCondition<T> item in conditions)
         {
            value = value && item.Test(subject);

            if (!value)
            {
               break;
            }
         }

         return value;
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// Appends to the existing conditions. Child elements with unknown names are skipped.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         IXStorage[] list = st.GetElements(null);
         foreach (IXStorage st1 in list)
         {
            IRuleCondition<T> condition = Rule<T>.ConditionFromName(st1.Name);
            if (condition != null)
            {
               condition.LoadFromXml(st1);
               conditions.Add(condition);
            }
         }
      }

      /// <summary>
      /// Each child becomes one element named after its class, so LoadFromXml can recreate it.
      /// </summary>
      public void SaveToXml(IXStorage st)
      {
         foreach (IRuleCondition<T> condition in conditions)
         {
            st.SaveAddElementData(Rule<T>.NameFromCondition(condition),
               condition);
         }
      }

      #endregion
   }
}
