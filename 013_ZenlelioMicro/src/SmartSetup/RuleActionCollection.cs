/*
 * A registry of template actions keyed by id. Configured copies are made from it, and loaded
 * actions are resolved against it.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleActionCollection<T>
   {
      #region Fields

      private Dictionary<string, RuleAction<T>> items
         = new Dictionary<string, RuleAction<T>>();

      #endregion

		#region Properties

		public Dictionary<string, RuleAction<T>> Items
      {
         get { return items; }
      }

		#endregion

      #region Methods

      /// <summary>
      /// Copies the template stored under key with the given variable values and takes the context
      /// flag from the template. An unknown key throws KeyNotFoundException.
      /// </summary>
      public RuleAction<T> Create(string key, params RuleVariable[] list)
      {
         RuleAction<T> action = items[key];
         return new RuleAction<T>(action, list);
      }

      /// <summary>
      /// Same as Create, except that the copy is always context sensitive.
      /// </summary>
      public RuleAction<T> CreateContext(string key,
         params RuleVariable[] list)
      {
         RuleAction<T> action = items[key];
         return new RuleAction<T>(action, true, list);
      }

      #endregion
   }
}
