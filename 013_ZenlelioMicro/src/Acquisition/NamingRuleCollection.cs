/*
 * Registers as a document collection plug-in the set of naming rules kept in the "Naming
 * Conventions" subfolder. It creates new rules with default settings and limits loading and saving
 * to the naming rule extension.
 */
using System.Windows;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Collection of naming rule items
  /// </summary>
  [PlugIn(typeof(IDocumentCollection))]
  public class NamingRuleCollection : DocumentCollection<NamingRule>
  {
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public NamingRuleCollection() : base(typeof(NamingRule).Name, SubFolder) { }
    #endregion

    #region "Methods"
    /// <summary>
    /// Creates a new NamingRule and initialize it
    /// </summary>
    protected override NamingRule CreateNewItemCore()
    {
      // The parameterless constructor leaves the default format, four digits and index 1 in place.
      return new NamingRule();
    }
    #endregion

    #region DocumentCollection Overrides

    protected override string[] GetLoadFileExtensionsCore()
    {
      // Load and save both offer the single NamingRule.Extension.
      return new[] { NamingRule.Extension };
    }

    protected override string[] GetSaveFileExtensionsCore()
    {
      return new[] { NamingRule.Extension };
    }
    #endregion

    #region Constants
    /// <summary>
    /// subfolder name for the naming rules
    /// </summary>
    public static readonly string SubFolder = "Naming Conventions";
    #endregion
  } // NamingRuleCollection
} // Zenlelio.Micro.Acquisition
