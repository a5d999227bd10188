/*
 * A named if-then-else rule over a subject of type T. Execute tests the optional predicate, then
 * runs the consequent when it holds or the alternative when it does not. A Rule is itself an
 * action, so rules can nest as the consequent or alternative of another rule. The static mappings
 * tie each condition and action class to its XML element name, and LoadFromXml and SaveToXml use
 * them to rebuild or write the whole tree recursively.
 */
using System;

namespace Zenlelio.Micro.SmartSetup
{
   public class Rule<T> : IRuleAction<T>, IXPersistable
   {
      #region Constants

      /// <summary>
      /// Element name by which ActionFromName and RuleCollection recognise nested and top-level
      /// rules.
      /// </summary>
      public const string PersistenceElement = "Rule";

      #endregion

      #region Fields

      private string name;

      private IRuleCondition<T> predicate;
      private IRuleAction<T> consequent;
      private IRuleAction<T> alternative;

      #endregion

      #region Constructors

      /// <summary>
      /// Used by XML loading. All parts start null, so Execute does nothing until a consequent or
      /// alternative is set.
      /// </summary>
      public Rule()
      {
      }

      public Rule(string name)
      {
         this.name = name;
      }

      /// <summary>
      /// With no predicate the condition counts as true, so this consequent always runs.
      /// </summary>
      public Rule(string name, IRuleAction<T> consequent)
      {
         this.name = name;

         this.predicate = null;
         this.consequent = consequent;
         this.alternative = null;
      }

      public Rule(string name, IRuleCondition<T> predicate,
         IRuleAction<T> consequent)
      {
         this.name = name;

         this.predicate = predicate;
         this.consequent = consequent;
         this.alternative = null;
      }

      public Rule
      (
         string name,
         IRuleCondition<T> predicate,
         IRuleAction<T> consequent,
         IRuleAction<T> alternative
      )
      {
         this.name = name;

         this.predicate = predicate;
         this.consequent = consequent;
         this.alternative = alternative;
      }

      #endregion

      #region Properties

      public string Name
      {
         get { return name; }
         set { name = value; }
      }

      public IRuleCondition<T> Predicate
      {
         get { return predicate; }
         set { predicate = value; }
      }

      public IRuleAction<T> Consequent
      {
         get { return consequent; }
         set { consequent = value; }
      }

      public IRuleAction<T> Alternative
      {
         get { return alternative; }
         set { alternative = value; }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Maps an XML element name to a new, empty condition of the matching class. An unknown name
      /// gives null, and the loaders skip or clear such entries.
      /// </summary>
      public static IRuleCondition<T> ConditionFromName(string name)
      {
         switch (name)
         {
            case RuleCondition<T>.PersistenceElement:
               return new RuleCondition<T>();

            case RuleConjunction<T>.PersistenceElement:
               return new RuleConjunction<T>();

            case RuleDisjunction<T>.PersistenceElement:
               return new RuleDisjunction<T>();
         }

         return null;
      }

      /// <summary>
      /// Inverse of ConditionFromName. Any other IRuleCondition implementation gives null.
      /// </summary>
      public static string NameFromCondition(IRuleCondition<T> condition)
      {
         if (condition is RuleCondition<T>)
         {
            return RuleCondition<T>.PersistenceElement;
         }
         else if (condition is RuleConjunction<T>)
         {
            return RuleConjunction<T>.PersistenceElement;
         }
         else if (condition is RuleDisjunction<T>)
         {
            return RuleDisjunction<T>.PersistenceElement;
         }

         return null;
      }

      /// <summary>
      /// Maps an element name to a new, empty action. Rule itself is included so that rules can
      /// nest. An unknown name gives null.
      /// </summary>
      public static IRuleAction<T> ActionFromName(string name)
      {
         switch (name)
         {
            case Rule<T>.PersistenceElement:
               return new Rule<T>();

            case RuleAction<T>.PersistenceElement:
               return new RuleAction<T>();

            case RuleActionGroup<T>.PersistenceElement:
               return new RuleActionGroup<T>();
         }

         return null;
      }

      /// <summary>
      /// Inverse of ActionFromName. Any other IRuleAction implementation gives null.
      /// </summary>
      public static string NameFromAction(IRuleAction<T> action)
      {
         if (action is Rule<T>)
         {
            return Rule<T>.PersistenceElement;
         }
         else if (action is RuleAction<T>)
         {
            return RuleAction<T>.PersistenceElement;
         }
         else if (action is RuleActionGroup<T>)
         {
            return RuleActionGroup<T>.PersistenceElement;
         }

         return null;
      }

      #endregion

      #region IRuleAction<T> Members

      /// <summary>
      /// A null predicate counts as true. The predicate is tested whatever contextSensitive is; the
      /// flag is only passed down so that leaf RuleActions decide whether to act.
      /// </summary>
      public void Execute(T subject, bool contextSensitive)
      {
         bool condition = true;

         if (predicate != null)
         {
            condition = predicate.Test(subject);
         }

         if (condition)
         {
            if (consequent != null)
            {
               consequent.Execute(subject, contextSensitive);
            }
         }
         else
         {
            if (alternative != null)
            {
               alternative.Execute(subject, contextSensitive);
            }
         }
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// Predicate, Consequent and Alternative are each read from a wrapper element of that name,
      /// using only the wrapper's first child, whose element name picks the class. A missing or
      /// empty wrapper leaves that part as it was, and an unknown child name sets it to null. A
      /// missing name attribute gives an empty string.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         Name = st.GetAttributeValue("name", String.Empty);

         IXStorage st2 = st.GetElement("Predicate");
         if (st2 != null)
         {
            IXStorage[] list = st2.GetElements(null);
            if (list.Length > 0)
            {
               IXStorage st3 = list[0];
               Predicate = Rule<T>.ConditionFromName(st3.Name);
               if (Predicate != null)
               {
                  Predicate.LoadFromXml(st3);
               }
            }
         }

         st2 = st.GetElement("Consequent");
         if (st2 != null)
         {
            IXStorage[] list = st2.GetElements(null);
            if (list.Length > 0)
            {
               IXStorage st3 = list[0];
               Consequent = Rule<T>.ActionFromName(st3.Name);
               if (Consequent != null)
               {
                  Consequent.LoadFromXml(st3);
               }
            }
         }

         st2 = st.GetElement("Alternative");
         if (st2 != null)
         {
            IXStorage[] list = st2.GetElements(null);
            if (list.Length > 0)
            {
               IXStorage st3 = list[0];
               Alternative = Rule<T>.ActionFromName(st3.Name);
               if (Alternative != null)
               {
                  Alternative.LoadFromXml(st3);
               }
            }
         }
      }

      /// <summary>
      /// Writes only the non-null parts, each in a wrapper element holding one child named after
      /// its class, which is the shape LoadFromXml reads back.
      /// </summary>
      public void SaveToXml(IXStorage st)
      {
         st.SetAttributeValue("name", name);

         if (predicate != null)
         {
            IXStorage st2 = st.AddElement("Predicate");
            st2.SaveElementData(Rule<T>.NameFromCondition(predicate),
               predicate);
         }
         if (consequent != null)
         {
            IXStorage st2 = st.AddElement("Consequent");
            st2.SaveElementData(Rule<T>.NameFromAction(consequent),
               consequent);
         }
         if (alternative != null)
         {
            IXStorage st2 = st.AddElement("Alternative");
            st2.SaveElementData(Rule<T>.NameFromAction(alternative),
               alternative);
         }
      }

      #endregion
   }
}
