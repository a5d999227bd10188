/*
 * A leaf rule action: an identified, named delegate plus its own variable values, run against a
 * subject. Instances are normally copied from a template held in RuleActionCollection; the copy
 * takes the template's id, name and logic and its own variable values. Only the id, the context
 * flag and the variables are saved to XML. On load, the name and logic are looked up again by id
 * in the action registry passed through the storage's UserState.
 */
using System;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleAction<T> : IRuleAction<T>, IXPersistable
   {
      /// <summary>
      /// The delegate receives the action itself so the logic can read its variables through
      /// GetValue.
      /// </summary>
      public delegate void ActionLogic(RuleAction<T> action, T subject);

      #region Constants

      public const string PersistenceElement = "Action";

      #endregion

      #region Fields

      private string id;
      private string name;
      private bool isContextSensitive;
      private ActionLogic logic;
      private RuleVariableCollection variables;

      #endregion

      #region Constructors

      /// <summary>
      /// Makes a copy of the template. Values in list override only variables the template already
      /// declares (see RuleVariableCollection).
      /// </summary>
      public RuleAction(RuleAction<T> template, params RuleVariable[] list)
      {
         this.id = template.id;
         this.name = template.name;
         this.isContextSensitive = template.isContextSensitive;
         this.logic = template.logic;
         this.variables = new RuleVariableCollection(template.variables, list);
      }

      /// <summary>
      /// Same as the template copy above, but the context flag is given explicitly instead of
      /// copied.
      /// </summary>
      public RuleAction(RuleAction<T> template, bool isContextSensitive,
         params RuleVariable[] list)
      {
         this.id = template.id;
         this.name = template.name;
         this.isContextSensitive = isContextSensitive;
         this.logic = template.logic;
         this.variables = new RuleVariableCollection(template.variables, list);
      }

      /// <summary>
      /// Creates a template; such templates start as not context sensitive.
      /// </summary>
      internal RuleAction(string id, string name, ActionLogic logic,
         params RuleVariable[] list)
      {
         this.id = id;
         this.name = name;
         this.isContextSensitive = false;
         this.logic = logic;
         this.variables = new RuleVariableCollection(list);
      }

      /// <summary>
      /// Used by XML loading. id, name and logic stay unset until LoadFromXml runs.
      /// </summary>
      internal RuleAction()
      {
         this.variables = new RuleVariableCollection();
      }

      #endregion

      #region Properties

      public string Id
      {
         get { return id; }
      }

      public string Name
      {
         get { return name; }
      }

      public bool IsContextSensitive
      {
         get { return isContextSensitive; }
      }

      public ActionLogic Logic
      {
         get { return logic; }
      }

      public RuleVariableCollection Variables
      {
         get { return variables; }
      }

      #endregion

      #region Methods

      public static IRuleAction<T> BitwiseAnd(RuleAction<T> left,
         RuleAction<T> right)
      {
         return new RuleActionGroup<T>(left, right);
      }

      /// <summary>
      /// Combines two actions into a group that runs left, then right.
      /// </summary>
      public static IRuleAction<T> operator &(RuleAction<T> left,
         RuleAction<T> right)
      {
         return new RuleActionGroup<T>(left, right);
      }

      public string GetValue(string name)
      {
         return variables.GetValue(name);
      }

      #endregion

      #region IRuleAction<T> Members

      /// <summary>
      /// The logic runs only when the action's own flag equals the pass flag. A context-sensitive
      /// action therefore runs only in the context pass (ApplyRules with true), and an ordinary
      /// action only in the first pass.
      /// </summary>
      public void Execute(T subject, bool contextSensitive)
      {
         if (isContextSensitive != contextSensitive)
         {
            return;
         }

         logic(this, subject);
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// UserState must be the pair set by RuleCollection, whose Second holds the templates, and
      /// the stored id must be a key there; otherwise the dictionary lookup throws
      /// KeyNotFoundException. Variables come only from the saved elements, not from the template's
      /// defaults.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         id = st.GetAttributeValue("id", String.Empty);
         isContextSensitive = st.GetAttributeValue("isContextSensitive", false);

         variables = new RuleVariableCollection();
         variables.LoadFromXml(st);

         Pair<RuleConditionCollection<T>, RuleActionCollection<T>> p
            = st.UserState as
              Pair<RuleConditionCollection<T>, RuleActionCollection<T>>;

         RuleAction<T> ra = p.Second.Items[id];
         this.name = ra.name;
         this.logic = ra.logic;
      }

      public void SaveToXml(IXStorage st)
      {
         st.SetAttributeValue("id", id);
         st.SetAttributeValue("isContextSensitive", isContextSensitive);

         st.SaveElementData(variables);
      }

      #endregion
   }
}
