/*
 * A registry of template conditions keyed by id. Configured copies are made from it, and loaded
 * conditions are resolved against it.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleConditionCollection<T>
   {
      #region Fields

      private Dictionary<string, RuleCondition<T>> items
         = new Dictionary<string, RuleCondition<T>>();

      #endregion

      #region Properties

      public Dictionary<string, RuleCondition<T>> Items
      {
         get { return items; }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Copies the template stored under key, keeping its negation flag, and applies the given
      /// variable values. An unknown key throws KeyNotFoundException.
      /// </summary>
      public RuleCondition<T> Create(string key, params RuleVariable[] list)
      {
         RuleCondition<T> condition = items[key];
         return new RuleCondition<T>(condition, list);
      }

      /// <summary>
      /// Same as Create, except that the copy is always negated.
      /// </summary>
      public RuleCondition<T> CreateNegated(string key,
         params RuleVariable[] list)
      {
         RuleCondition<T> condition = items[key];
         RuleCondition<T> item
            = new RuleCondition<T>(condition, true, list);

         return item;
      }

      #endregion
   }
}
