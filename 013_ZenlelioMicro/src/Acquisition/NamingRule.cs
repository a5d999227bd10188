/*
 * Stores one image naming rule as a persistable document. All naming settings live in a single
 * IndexedName instance, and the rule's properties read and write straight through to it. New names
 * and file names are produced by delegating to that instance. XML load and save move its element
 * data together with a DisplayName attribute holding the rule's Name, and saving is allowed only
 * to files with the rule extension.
 */
using System;
using System.ComponentModel;
using System.IO;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Holds and saves the name and the indexed names of a naming rule
  /// </summary>
  public sealed class NamingRule : DocumentBase, IXPersistable
  {
    #region Constants

    /// <summary>
    /// Serves both as the IndexedName's own name and as the category reported by
    /// IndexedNameCategory.
    /// </summary>
    const string internalName = "AxioScanImage";

    /// <summary>
    /// Default format for rules built with the parameterless constructor; the two-argument
    /// constructor replaces it with its argument.
    /// </summary>
    const string FormatDefault = "%X-%N";

    #endregion

    #region Data

    /// <summary>
    /// Created with each rule and never reassigned, so every forwarding property reaches the same
    /// object; defaults are four digits, starting at index 1, with the index persisted.
    /// </summary>
    IndexedName polluxImage = new IndexedName(internalName) { Format = FormatDefault, NumberOfDigits = 4, CurrentIndex = 1, IsIndexPersisted = true, OriginalPreviewName = "{RecognizedCode}" };
    #endregion

    #region Constuctor
    /// <summary>
    /// Constructor
    /// </summary>
    public NamingRule() : base(typeof(NamingRule).Name) { }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="displayName"> name of naming rule</param>
    public NamingRule(string displayName, string format) : base(typeof(NamingRule).Name) { Name = displayName; Format = format; CurrentIndex = 1; NumberOfDigits = 4; IsIndexPersisted = true; }
    #endregion

    #region Properties
    /// <summary>
    /// Returns the localized naming rule from language.xml
    /// </summary>
    public string DisplayName
    {
      // The lookup key is built from Name; e.g. Name "Default" reads the string
      // "NamingRule_Default".
      get { return Localizer.Instance.GetString("NamingRule_" + Name); }
    }

    /// <summary>
    /// Category name of indexedName
    /// </summary>
    public string IndexedNameCategory
    {
      get { return internalName; }
    }

    /// <summary>
    /// The IndexedName for Pollux Images
    /// </summary>
    public IndexedName PolluxImage
    {
      get { return polluxImage; }
    }

    /// <summary>
    /// Gets/Sets the format of the name is based on the following format characters:
    /// </summary>
    public string Format
    {
      // There is no local copy, so setting Format here changes what CreateNewName,
      // CreateNewFileName and SaveToXml use.
      get { return polluxImage.Format; }
      set { polluxImage.Format = value; }
    }

    /// <summary>
    /// Gets/Sets the prefix of the image name
    /// </summary>
    public string Prefix
    {
      get { return polluxImage.Prefix; }
      set { polluxImage.Prefix = value; }
    }

    /// <summary>
    /// Gets/Sets the suffix of the image name
    /// </summary>
    public string Suffix
    {
      get { return polluxImage.Suffix; }
      set { polluxImage.Suffix = value; }
    }

    /// <summary>
    /// Gets the preview string
    /// </summary>
    public string Preview
    {
      // Computed by the IndexedName from its current settings; read-only here.
      get { return polluxImage.Preview; }
    }

    /// <summary>
    /// Gets/Sets the number of digits
    /// </summary>
    public int NumberOfDigits
    {
      get { return polluxImage.NumberOfDigits; }
      set { polluxImage.NumberOfDigits = value; }
    }

    /// <summary>
    /// Gets the array of all digits
    /// </summary>
    public int[] Digits
    {
      get { return polluxImage.Digits; }
    }

    /// <summary>
    /// Gets/Sets the current index
    /// </summary>
    public int CurrentIndex
    {
      get { return polluxImage.CurrentIndex; }
      set { polluxImage.CurrentIndex = value; }
    }

    /// <summary>
    /// Gets/Sets whether the index is persisted or not
    /// </summary>
    public bool IsIndexPersisted
    {
      get { return polluxImage.IsIndexPersisted; }
      set { polluxImage.IsIndexPersisted = value; }
    }
    #endregion

    #region "Methods"
    /// <summary>
    /// Compare the indexed name data to detect changes
    /// </summary>
    /// <param name="other">Other indexed name data</param>
    public bool EqualIndexedNameData(IndexedName other)
    {
      // Compares the six naming settings only; Name and preview text are not part of the
      // comparison. other must not be null.
      Boolean retval = false;
      if (PolluxImage.Format == other.Format &&
      PolluxImage.Prefix == other.Prefix &&
      PolluxImage.Suffix == other.Suffix &&
      PolluxImage.NumberOfDigits == other.NumberOfDigits &&
      PolluxImage.IsIndexPersisted == other.IsIndexPersisted &&
      PolluxImage.CurrentIndex == other.CurrentIndex)
      {
        retval = true;
      }
      return retval;
    }

    /// <summary>
    /// Creates a new name with the current settings
    /// </summary>
    public string CreateNewName(string additionalToken, string name)
    {
      // Passes both arguments through unchanged; any index handling happens in the IndexedName.
      return polluxImage.CreateNewName(additionalToken, name);
    }

    /// <summary>
    /// Creates a new file name with the current settings
    /// </summary>
    public string CreateNewFileName(string additionalToken, string originalName, string folderPath, string fileExtension, bool checkTempFile = false)
    {
      return polluxImage.CreateNewFileName(additionalToken, originalName, folderPath, fileExtension, checkTempFile);
    }
    #endregion

    #region IXPersistable Members

    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // An element without attributes leaves the defaults and the current Name untouched.
      if (st.HasAttributes)
      {
        st.LoadElementData(polluxImage);
        // The current Name is passed as the default value for a missing DisplayName attribute.
        this.Name = st.GetAttributeValue("DisplayName", this.Name);
      }
    }

    void IXPersistable.SaveToXml(IXStorage st)
    {
      // Element data is written before the DisplayName attribute; LoadFromXml reads them in the
      // same order.
      st.SaveElementData(polluxImage);
      st.SetAttributeValue("DisplayName", this.Name);
    }

    protected override bool CanSaveAsCore(string fileName)
    {
      // The comparison ignores case, so "rule.CZNR" is accepted and "rule.xml" is rejected.
      if (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
        return false;

      return true;
    }

    protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
    {
      // readOnly and loadOnDemand are not used; the whole file is always loaded.
      this.LoadFromXmlFile(fileName);
    }

    protected override void SaveCore(string fileName, bool saveCopy)
    {
      // The root element is named after the runtime type, "NamingRule".
      this.SaveToXmlFile(GetType().Name, fileName);
    }

    #endregion

    #region Extension

    /// <summary>
    /// Shared with NamingRuleCollection, which offers it as its only load and save extension.
    /// </summary>
    public static readonly string Extension = ".cznr";

    #endregion
  } // NamingRule
} // Zenlelio.Micro.Acquisition
