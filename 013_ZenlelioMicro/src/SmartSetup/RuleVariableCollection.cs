/*
 * Variables keyed by name, read through GetValue. The template constructor copies each template
 * variable deeply and then overrides values from the given list, but only for names the template
 * already has. The internal constructor stores the given instances themselves.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleVariableCollection : IXPersistable
   {
      #region Fields

      private Dictionary<string, RuleVariable> items
         = new Dictionary<string, RuleVariable>();

      #endregion

      #region Constructors

      public RuleVariableCollection(RuleVariableCollection template,
         params RuleVariable[] list)
      {
         // Each variable is copied, so changing a clone's values leaves the template untouched.
         foreach (KeyValuePair<string, RuleVariable> item in template.items)
         {
            items[item.Key] = new RuleVariable(item.Value);
         }

         // Names not in the template are ignored. For example, template {a=1, b=2} with list (b=5,
         // c=9) gives {a=1, b=5}.
         foreach (RuleVariable variable in list)
         {
            if (items.ContainsKey(variable.Name))
            {
               items[variable.Name].Value = variable.Value;
            }
         }
      }

      /// <summary>
      /// Stores the given instances without copying them; when a name repeats, the last one wins.
      /// </summary>
      internal RuleVariableCollection(IEnumerable<RuleVariable> variables)
      {
         foreach (RuleVariable v in variables)
         {
            items[v.Name] = v;
         }
      }

      internal RuleVariableCollection()
      {
      }

      #endregion

		#region Properties

		public Dictionary<string, RuleVariable> Items
      {
         get { return items; }
      }

		#endregion

      #region Methods

      /// <summary>
      /// An unknown name returns an empty string instead of throwing, so an absent variable reads
      /// the same as one whose value is empty.
      /// </summary>
      public string GetValue(string name)
      {
         RuleVariable v;

         bool found = items.TryGetValue(name, out v);
         if (!found)
         {
            return string.Empty;
         }

         return v.Value;
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// Adds to the existing entries, and a repeated name overwrites the earlier entry.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         IXStorage[] list = st.GetElements(RuleVariable.PersistenceElement);

         foreach (IXStorage st1 in list)
         {
            RuleVariable v = new RuleVariable();
            v.LoadFromXml(st1);
            items[v.Name] = v;
         }
      }

      /// <summary>
      /// Each variable becomes one Variable element carrying its name and current value.
      /// </summary>
      public void SaveToXml(IXStorage st)
      {
         foreach (RuleVariable v in items.Values)
         {
            st.SaveAddElementData(RuleVariable.PersistenceElement, v);
         }
      }

      #endregion
   }
}
