/*
 * A leaf condition: a delegate evaluated against a subject, with its own variable values and an
 * optional negation. Copies are made from templates in RuleConditionCollection, and the & and |
 * operators combine two copies into a conjunction or disjunction. XML stores only the id, the
 * negation flag and the variables. The name and logic are restored by looking up the id in the
 * condition registry passed through UserState.
 */
using System;

namespace Zenlelio.Micro.SmartSetup
{
   public class RuleCondition<T> : IRuleCondition<T>, IXPersistable
   {
      /// <summary>
      /// The delegate receives the condition itself so the logic can read its variables through
      /// GetValue.
      /// </summary>
      public delegate bool ConditionLogic
         (RuleCondition<T> condition, T subject);

      #region Constants

      public const string PersistenceElement = "Condition";

      #endregion

      #region Fields

      private string id;
      private string name;
      private bool isNegated;
      private ConditionLogic logic;
      private RuleVariableCollection variables;

      #endregion

      #region Constructors

      /// <summary>
      /// The negation flag is copied from the template. Values in list override only variables the
      /// template already declares.
      /// </summary>
      public RuleCondition(RuleCondition<T> template, params RuleVariable[] list)
      {
         this.id = template.id;
         this.name = template.name;
         this.isNegated = template.isNegated;
         this.logic = template.logic;
         this.variables = new RuleVariableCollection(template.variables, list);
      }

      /// <summary>
      /// Same as the template copy above, but the negation flag is given explicitly.
      /// </summary>
      public RuleCondition(RuleCondition<T> template, bool isNegated,
         params RuleVariable[] list)
      {
         this.id = template.id;
         this.name = template.name;
         this.isNegated = isNegated;
         this.logic = template.logic;
         this.variables = new RuleVariableCollection(template.variables, list);
      }

      /// <summary>
      /// Creates a template; such templates start as not negated.
      /// </summary>
      internal RuleCondition(string id, string name, ConditionLogic logic,
         params RuleVariable[] list)
      {
         this.id = id;
         this.name = name;
         this.isNegated = false;
         this.logic = logic;
         this.variables = new RuleVariableCollection(list);
      }

      /// <summary>
      /// Used by XML loading. id, name and logic stay unset until LoadFromXml runs.
      /// </summary>
      internal RuleCondition()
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

      /// <summary>
      /// Unlike the action's context flag, this can be set after construction.
      /// </summary>
      public bool IsNegated
      {
         get { return isNegated; }
         set { isNegated = value; }
      }

      public ConditionLogic Logic
      {
         get { return logic; }
      }

      public RuleVariableCollection Variables
      {
         get { return variables; }
      }

      #endregion

      #region Methods

      public static IRuleCondition<T> BitwiseAnd(RuleCondition<T> left,
         RuleCondition<T> right)
      {
         return new RuleConjunction<T>(left, right);
      }

      public static IRuleCondition<T> BitwiseOr(RuleCondition<T> left,
         RuleCondition<T> right)
      {
         return new RuleDisjunction<T>(left, right);
      }

      /// <summary>
      /// Both operands must be RuleCondition, and the result is an IRuleCondition. A chain like a
      /// &amp; b &amp; c therefore needs an explicit RuleConjunction.
      /// </summary>
      public static IRuleCondition<T> operator &(RuleCondition<T> left,
         RuleCondition<T> right)
      {
         return new RuleConjunction<T>(left, right);
      }

      public static IRuleCondition<T> operator |(RuleCondition<T> left,
         RuleCondition<T> right)
      {
         return new RuleDisjunction<T>(left, right);
      }

      public string GetValue(string name)
      {
         return variables.GetValue(name);
      }

      #endregion

      #region IRuleCondition<T> Members

      /// <summary>
      /// Negation is applied after the logic runs, so the delegate is always called. For example, a
      /// logic result of true with isNegated set gives false.
      /// </summary>
      public bool Test(T subject)
      {
         bool value = logic(this, subject);

         if (!isNegated)
         {
            return value;
         }

         return !value;
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// UserState must hold the pair set by RuleCollection, whose First holds the templates, and
      /// the stored id must be a key there; otherwise the lookup throws KeyNotFoundException.
      /// Variables come only from the saved elements.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         id = st.GetAttributeValue("id", String.Empty);
         isNegated = st.GetAttributeValue("isNegated", false);

         variables = new RuleVariableCollection();
         variables.LoadFromXml(st);

         Pair<RuleConditionCollection<T>, RuleActionCollection<T>> p
            = st.UserState as
              Pair<RuleConditionCollection<T>, RuleActionCollection<T>>;

         RuleCondition<T> rc = p.First.Items[id];
         this.name = rc.name;
         this.logic = rc.logic;
      }

      public void SaveToXml(IXStorage st)
      {
         st.SetAttributeValue("id", id);
         st.SetAttributeValue("isNegated", isNegated);

         st.SaveElementData(variables);
      }

      #endregion
   }
}
