/*
 * Logical OR over any number of conditions. It is itself a condition, so it can nest inside other
 * conjunctions, disjunctions or rules. Each child is saved as an element named after its class.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleDisjunction<T> : IRuleCondition<T>, IXPersistable
   {
      #region Constants

      public const string PersistenceElement = "Disjunction";

      #endregion

      #region Fields

      private List<IRuleCondition<T>> conditions
         = new List<IRuleCondition<T>>();

      #endregion

      #region Constructors

      public RuleDisjunction(params IRuleCondition<T>[] list)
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
      /// Starts at false, so an empty disjunction fails. It stops at the first true child and tests
      /// no later children; with children true, false, only the first runs.
      /// </summary>
      public bool Test(T subject)
      {
         bool value = false;

         foreach (IRuleCondition<T> item in conditions)
         {
            value = value || item.Test(subject);

            if (value)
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
