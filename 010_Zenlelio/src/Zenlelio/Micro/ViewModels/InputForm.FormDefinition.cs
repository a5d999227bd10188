/*
 * Holds one user-defined input form read from an XML storage: its field definitions keyed by name,
 * its title, description, optional label width and a tree of labels and containers, plus label
 * texts for each language. LoadFromXml first rewrites every localization key and matching
 * LabelLocalizeID prefix in the storage to a random ID for this instance. It then reads the fields
 * and the form, writes each language's string set to a temp file and registers that file with the
 * shared Localizer. Because each instance has its own ID, several forms, or several loaded copies
 * of one form, keep their strings apart. UnregisterUserLocalizedStrings, which the finalizer also
 * runs, removes those files from the Localizer and deletes them. SaveToXml writes the same
 * sections back and reattaches the already rewritten localization element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Windows;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.GUI;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
  /// <summary>
  /// Represents the ViewModel of a form.
  /// </summary>
  public class InputForm : BindableObject, IXPersistable
  {
    /// <summary>
    /// Creates a unique ID for a new created user defined form.
    /// </summary>
    public InputForm()
    {
      // Creates a unique id (for tracking the strings elsewhere in application - e. g. to separates strings in LocalizerTracker per form)
      // each time a new object is created. GeneratedID will be replaced with originalID in method "LoadFromXml".
      generatedID = GenerateUniqueID();
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    ~InputForm()
    {
      // Delete all user defined localized strings of this form.
      UnregisterUserLocalizedStrings();
    }

    /// <summary>
    /// Gets the form form's label and container definitions.
    /// </summary>
    public List<IInputFormItem> Tree
    {
      get {  return this.tree; }
    }

    /// <summary>
    /// Gets a dictionary of forms fields (field definitions).
    /// </summary>
    public Dictionary<string, InputFormField> Fields
    {
      get { return this.fields; }
    }  
  
    /// <summary>
    /// Gets the title of the form.
    /// </summary>
    public string Title
    {
      get { return this.title; }
    }

    /// <summary>
    /// Gets the description of the form.
    /// </summary>
    public string Description
    {
      get { return this.describtion; }
    }

    /// <summary>
    /// Defaults to true and raises its change notification on every set, even when the value is the
    /// same.
    /// </summary>
    public bool IsEnabled
    {
      get { return this.isEnabled; }
      set
      {
        this.isEnabled = value;
        OnPropertyChanged("IsEnabled");
      }
    }

    /// <summary>
    /// Stays null unless the loaded Form element has a LabelWidthPercent attribute; SaveToXml
    /// writes the attribute only when a value is set, so an absent value stays absent after saving.
    /// </summary>
    public double? LabelWidthPercent
    {
      get { return this.labelWidthPercent; }
    }

    /// <summary>
    /// Loads the form definition from an xml storage.
    /// </summary>
    /// <param name="st">The xml storage.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Replace (all) original ID's with generated ID.
      this.SwapOriginalIDWithGeneratedID(st);

      // The ID swap above must run before anything is read, because the Form tree loaded below
      // takes LabelLocalizeID values that have to carry the same generated ID as the string files
      // registered at the end.
      IXStorage fields = st.GetElement("Fields");

      if (fields != null)
      {
        IXStorage[] fieldRefs = fields.GetElements("Field");

        foreach (IXStorage stField in fieldRefs)
        {
          InputFormField field = new InputFormField();

          stField.LoadElementData(field);

          // Dictionary.Add throws ArgumentException when two Field elements load with the same
          // Name, and the fields added before that point stay in the dictionary.
          this.fields.Add(field.Name, field);
        }
      }

      IXStorage form = st.GetElement("Form");

      if (form != null)
      {
        this.title = form.GetAttributeValue("Title", string.Empty);

        this.describtion = form.GetAttributeValue("Description", string.Empty);

        // Read through the invariant-culture converter so that the stored number does not depend
        // on the user's decimal separator.
        if (form.HasAttribute("LabelWidthPercent"))
          this.labelWidthPercent = PropertyConverter.GetDoubleFromInvariantString(form.GetAttributeValue("LabelWidthPercent", string.Empty), 0);

        this.tree = FormDefinitionDocument.LoadTreeFromXml(form);
      }

      IXStorage localization = st.GetElement("Localization");
      if (localization != null)
      {
        // The element is kept as it is, with its keys already swapped, so that SaveToXml can
        // append this same element to the target storage.
        this.userLocalizerStorage = localization;
        InitalizeUserLocalizedStrings(localization);
      }
    }


    /// <summary>
    /// Saves the form definition to an existing xml storage.
    /// </summary>
    /// <param name="st">The xml storage.</param>
    public void SaveToXml(IXStorage st)
    {
      IXStorage fields = st.OpenElement("Fields");

      if (fields != null)
      {
        foreach (KeyValuePair<string, InputFormField> kv in this.fields)
          fields.SaveAddElementData("Field", kv.Value);
      }

      IXStorage form = st.OpenElement("Form");

      if (form != null)
      { 
        form.SetAttributeValue("Title", this.title);
        
        form.SetAttributeValue("Description", this.describtion);

        if (this.labelWidthPercent != null)
        {
          form.SetAttributeValue("LabelWidthPercent", PropertyConverter.GetInvariantStringFromDouble((double)this.labelWidthPercent));
        }

        FormDefinitionDocument.SaveTreeFromXml(this.tree, form);
      }

      if (this.userLocalizerStorage != null)
      {
        // Save only once (can not be saved twice since the storage doesn't check for already added data).
        if (st.HasElement("Localization") == false)
          st.AddElement(this.userLocalizerStorage);
      }
    }

    /// <summary>
    /// Initalizes all user localized strings.
    /// </summary>
    /// <param name="localizerSt">The localizer storage.</param>
    public void InitalizeUserLocalizedStrings(IXStorage localizerSt)
    {
      // A null storage registers nothing. Each StringSetCollection element holds one language, and
      // its CultureInfo attribute names the culture.
      if (localizerSt != null)
      {
        IXStorage[] stringSetCollections = localizerSt.GetElements("StringSetCollection");
        string languageID;
        string tempFile;
        CultureInfo culture;

        foreach (IXStorage stSetCollection in stringSetCollections)
        {
          // Example: a collection with CultureInfo "de-DE" is saved to the temp folder as
          // UserStrings_de-DE_ followed by the generated ID and .xml. It is registered with the
          // Localizer for that culture and remembered under "de-DE" so it can be removed later. An
          // unknown culture name makes GetCultureInfo throw. A second collection with the same
          // CultureInfo makes the dictionary Add throw after its file was already saved and
          // registered.
          languageID = stSetCollection.GetAttributeValue("CultureInfo", string.Empty);
          culture = CultureInfo.GetCultureInfo(languageID);
          tempFile = Path.Combine(Path.GetTempPath(), "UserStrings_" + culture.Name + "_" + this.generatedID + ".xml");
          stSetCollection.Save(tempFile);
          Localizer.Instance.AddStringResourceFile(culture, tempFile);
          this.userLocalizedFiles.Add(languageID, tempFile);
        }
      }
    }

    /// <summary>
    /// Unregisters all user localized strings.
    /// </summary>
    public void UnregisterUserLocalizedStrings()
    {
      // Each entry is keyed by the culture name it was registered under, so the same culture and
      // file path go back to the Localizer before the temp file is deleted; a file that is already
      // gone is skipped.
      foreach (KeyValuePair<string, string> k in this.userLocalizedFiles)
      {
        Localizer.Instance.RemoveStringResourceFile(CultureInfo.GetCultureInfo(k.Key), k.Value);
        if (File.Exists(k.Value))
          File.Delete(k.Value);
      }

      // Clear list of user localized files because form objects can be created multiple times 
      // (when editing) and all localized strings should be saved only once and deleted after
      // leaving editing.
      this.userLocalizedFiles = new Dictionary<string, string>();
    }

    private string GenerateUniqueID()
    {
      // Use a random file name without its dot to create an almost certainly unique id. Returns for example: 0dlq1p555s4wohn393o1hsrnh
      return Path.GetRandomFileName().Replace(".", string.Empty);
    }

    /// <summary>
    /// Replaces the original localization id of the form with the generated id.
    /// </summary>
    /// <param name="st">The xml storage.</param>
    private void SwapOriginalIDWithGeneratedID(IXStorage st)
    {
      // originalID ends up as the Key of the last StringSet visited. Only LabelLocalizeID values
      // whose prefix equals that value are rewritten below.
      string originalID = string.Empty;

      IXStorage localization = st.GetElement("Localization");
      if (localization != null)
      {
        IXStorage[] stringSetCollections = localization.GetElements("StringSetCollection");

        foreach (IXStorage stSetCollection in stringSetCollections)
        {
          IXStorage[] stringSets = stSetCollection.GetElements("StringSet");

          foreach (IXStorage stLocalizeID in stringSets)
          {
            originalID = stLocalizeID.GetAttributeValue("Key", "");
            // Swap ID's.
            stLocalizeID.SetAttributeValue("Key", generatedID);
          }
        }
      }

      // Also modify all refenreces.
      IXStorage form = st.GetElement("Form");

      if (form != null)
      {
        // The Group's own LabelLocalizeID and those of its Field elements are checked first, then
        // the Field elements read directly from the Form.
        IXStorage[] groups = form.GetElements("Group");

        // Check fields inside groups.
        foreach (IXStorage stFields in groups)
        {
          CheckAndReplaceLocalizeID(stFields, originalID);

          IXStorage[] fields = stFields.GetElements("Field");

          foreach (IXStorage stLocalizeID in fields)
          {
            CheckAndReplaceLocalizeID(stLocalizeID, originalID);
          }
        }

        // Check fields only.
        IXStorage[] fieldNodes = form.GetElements("Field");

        foreach (IXStorage stLocalizeID in fieldNodes)
        {
          CheckAndReplaceLocalizeID(stLocalizeID, originalID);
        }
      }
    }

    private void CheckAndReplaceLocalizeID(IXStorage stLocalizeID, string originalID)
    {
      // The ID is the text before the first underscore. Example: with originalID "abc",
      // "abc_Title" becomes the generated ID followed by "_Title", while "xyz_Title" stays
      // unchanged. No underscore (index -1) or a leading underscore (index 0) returns early.
      string localizeID = stLocalizeID.GetAttributeValue("LabelLocalizeID", "");

      int indexOfUnderline = localizeID.IndexOf("_");

      if (indexOfUnderline < 1)
      {
        return;
      }

      string id = localizeID.Substring(0, indexOfUnderline);

      if (id == originalID)
      {
        string suffix = localizeID.Substring(indexOfUnderline, (localizeID.Length - indexOfUnderline));
        stLocalizeID.SetAttributeValue("LabelLocalizeID", generatedID + suffix);
      }
    }

    private string title;
    private string describtion;
    private List<IInputFormItem> tree = new List<IInputFormItem>();
    private Dictionary<string, InputFormField> fields = new Dictionary<string, InputFormField>();
    private bool isEnabled = true;

    // User localized files in form: [LanguageCulture][FileName]
    private Dictionary<string, string> userLocalizedFiles = new Dictionary<string, string>();
    /// <summary>
    /// Localization element from the last load. SaveToXml adds it only when the target storage has
    /// no Localization element yet.
    /// </summary>
    private IXStorage userLocalizerStorage;
    private double? labelWidthPercent = null;
    // The id to seperate all user localized strings defined in this document to other forms or runtime application.
    private string generatedID = string.Empty;
  }

}
