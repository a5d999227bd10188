/*
 * A named string setting with a default, read by conditions and actions through their variable
 * collections. The current value starts at the default, can be overridden per copy, and can be
 * returned to the default with Reset.
 */
namespace Zenlelio.Micro.SmartSetup
{
   public class RuleVariable : IXPersistable
   {
      #region Constants

      public const string PersistenceElement = "Variable";

      #endregion

      #region Fields

      private string name;
      private string defaultValue;
      private string value;

      #endregion

      #region Constructors

      public RuleVariable(string name, string defaultValue)
      {
         this.name = name;
         this.defaultValue = defaultValue;
         this.value = defaultValue;
      }

      /// <summary>
      /// An enum default, stored as its invariant name (the form the conditions parse back).
      /// </summary>
      public RuleVariable(string name, System.Enum defaultValue)
         : this(name, Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromEnum(defaultValue))
      {
      }

      /// <summary>
      /// Copies the current value as well as the default, so overrides carry over to the copy.
      /// </summary>
      public RuleVariable(RuleVariable template)
      {
         this.name = template.name;
         this.defaultValue = template.defaultValue;
         this.value = template.value;
      }

      internal RuleVariable()
      {
      }

      #endregion

      #region Properties

      public string Name
      {
         get { return name; }
      }

      public string DefaultValue
      {
         get { return defaultValue; }
      }

      public string Value
      {
         get { return value; }
         set { this.value = value; }
      }

      #endregion

      #region Methods

      public void Reset()
      {
         this.value = this.defaultValue;
      }

      #endregion

      #region IXPersistable Members

      /// <summary>
      /// Only the name and value are stored; a missing attribute gives an empty string.
      /// defaultValue is not saved; after loading it takes the loaded value, so Reset returns to
      /// that value.
      /// </summary>
      public void LoadFromXml(IXStorage st)
      {
         name = st.GetAttributeValue("name", string.Empty);
         value = st.GetAttributeValue("value", string.Empty);
         defaultValue = value;
      }

      public void SaveToXml(IXStorage st)
      {
         st.SetAttributeValue("name", name);
         st.SetAttributeValue("value", value);
      }

      #endregion
   }
}
