/*
 * An action that runs a list of actions in order. It is built by the & operator or from XML, and
 * each child is saved as an element named after its class.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleActionGroup<T> : IRuleAction<T>, IXPersistable
   {
      #region Constants

      public const string PersistenceElement = "ActionGroup";

      #endregion

      #region Fields

      private List<IRuleAction<T>> actions = new List<IRuleAction<T>>();

      #endregion

      #region Constructors

      public RuleActionGroup(params IRuleAction<T>[] list)
      {
         actions.AddRange(list);
      }

      #endregion

      #region Properties

      public List<IRuleAction<T>> Actions
      {
         get { return actions; }
      }

      #endregion

      #region IRuleAction<T> Members

      /// <summary>
      /// Children run in list order and all receive the same context flag. An empty group does
      /// nothing.
      /// </summary>
      public void Execute(T subject, bool contextSensitive)
      {
         foreach (IRuleAction<T> item in actions)
         {
            item.Execute(subject, contextSensitive);
         }
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// Appends to the existing actions instead of replacing them. Child elements with unknown
      /// names are skipped.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         IXStorage[] list = st.GetElements(null);
         foreach (IXStorage st1 in list)
         {
            IRuleAction<T> action = Rule<T>.ActionFromName(st1.Name);
            if (action != null)
            {
               action.LoadFromXml(st1);
               actions.Add(action);
            }
         }
      }

      /// <summary>
      /// Each child becomes one element named after its class, so LoadFromXml can recreate it.
      /// </summary>
      public void SaveToXml(IXStorage st)
      {
         foreach (IRuleAction<T> action in actions)
         {
            st.SaveAddElementData(Rule<T>.NameFromAction(action),
               action);
         }
      }

      #endregion
   }
}
