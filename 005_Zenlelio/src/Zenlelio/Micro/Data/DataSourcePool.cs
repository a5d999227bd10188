using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Provides the interface for accessing all known and available files meta-data.
  /// </summary>
  public class DataSourcePool : IXPersistable
  {
    /// <summary>
    /// Static, so it is created before the lazy default instance loads its files.
    /// </summary>
    private static readonly ILogger Log = new Logger(typeof(DataSourcePool));

    /// <summary>
    /// Static but set by each constructor, so the most recently built pool decides FileNotFound.
    /// </summary>
    private static bool anyFileFound = false;
    private static readonly string FileName = "DataSourcePool.xml";
    /// <summary>
    /// Lazy gives thread-safe, one-time creation of the default pool on first access.
    /// </summary>
    private static readonly Lazy<DataSourcePool> Lazy = new Lazy<DataSourcePool>(() => new DataSourcePool());

    /// <summary>
    /// Initializes a new instance of the <see cref="DataSourcePool" /> class.
    /// </summary>
    public DataSourcePool()
    {
      this.Definitions = new DataSourceDefinitionCollection();
      this.Groups = new DataSourceGroupCollection();

      // Loads the files during construction, so even a plain new instance reads from disk.
      this.LoadDefaults();
    }

    /// <summary>
    /// Gets the default instance.
    /// </summary>
    /// <value>The default instance.</value>
    public static DataSourcePool Default
    {
      get { return Lazy.Value; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source resources file
    /// <see cref="DataSourcePool.FileName" /> wasn't found.
    /// </summary>
    /// <value><c>true</c> if file not found; otherwise, <c>false</c>.</value>
    public static bool FileNotFound
    {
      get { return !anyFileFound; }
    }

    /// <summary>
    /// Gets the file not found message.
    /// </summary>
    /// <value>The file not found message.</value>
    public static string FileNotFoundMessage
    {
      get { return ResourceStrings.DataSourcePool_FileNotFoundInDirectory; }
    }

    /// <summary>
    /// Gets the data source definitions.
    /// </summary>
    /// <value>The definitions.</value>
    public DataSourceDefinitionCollection Definitions { get; private set; }

    /// <summary>
    /// Gets the data source groups.
    /// </summary>
    /// <value>The groups.</value>
    public DataSourceGroupCollection Groups { get; private set; }

    /// <summary>
    /// Gets the data source definition type for a given identifier.
    /// </summary>
    /// <param name="id">The identifier of the definition.</param>
    /// <returns>The type of the definition or <c>null</c> if the identifier doesn't match.</returns>
    public Type? TypeFromId(string id)
    {
      bool result = this.Definitions.TryGetItem(id, out var definition);
      if (!result)
      {
        return null;
      }

      // TryGetItem returning true guarantees a non-null definition.
      return definition!.Type;
    }

    /// <summary>
    /// Clears the definitions.
    /// </summary>
    public void Clear()
    {
      this.Groups.Clear();
      this.Definitions.Clear();
    }

    /// <summary>
    /// Gets the group items.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns>A queryable collection of data source definitions.</returns>
    public IEnumerable<DataSourceDefinition> GetGroupItems(string? groupId)
    {
      if (string.IsNullOrEmpty(groupId))
      {
        // A null or empty group id returns the full definitions collection itself, not a copy.
        return Definitions;
      }

      if (!this.Groups.Contains(groupId!))
      {
        // An unknown group yields an empty collection rather than null.
        return new DataSourceDefinitionCollection();
      }

      var group = this.Groups[groupId!];

      // Deferred query: group items and definitions are read when enumerated, not now; definition
      // order is kept.
      var coll = this.Definitions.Where(item => group.Items.Contains(item.Id));

      return coll;
    }

    /// <summary>
    /// Gets a data source definition for a given value path.
    /// </summary>
    /// <param name="valuePath">The value path.</param>
    /// <returns>The definition or <c>null</c> if path isn't known.</returns>
    public DataSourceDefinition? GetItemFromPath(string? valuePath)
    {
      return this.Definitions.GetItemFromPath(valuePath);
    }

    /// <summary>
    /// Gets the display name of a given meta-data identifier.
    /// </summary>
    /// <param name="metadataId">The meta-data identifier.</param>
    /// <param name="resourceManager">An additional translation resource manager.</param>
    /// <returns>The name or the original identifier string if identifier is mapping unknown.</returns>
    public string GetMetadataDisplayName(string metadataId, ResourceManager? resourceManager)
    {
      // In designer mode the raw id is shown without touching resources.
      if (RuntimeModeChecker.IsInDesignMode)
      {
        return metadataId;
      }

      string result;
      var defs = this.Definitions;
      if (defs.Contains(metadataId))
      {
        var def = defs[metadataId];

        // The prefixed key wins; the plain LocalizeId is only tried when it returns the fallback
        // id unchanged.
        result = StringPool.GetString("ArchiveBrowser_" + def.LocalizeId, metadataId, resourceManager);
        if (result != metadataId)
        {
          return result;
        }

        return StringPool.GetString(def.LocalizeId, metadataId, resourceManager);
      }

      // try to access a stringtable entry for crop.heightpixel crop.super3d for what ever meta-data path we know
      string locId = metadataId.Replace(".", string.Empty);
      result = StringPool.GetString("ArchiveBrowser_" + locId, metadataId, resourceManager);
      if (result != metadataId)
      {
        return result;
      }

      // Last attempt keeps the dots; if this misses too, metadataId itself is returned.
      result = StringPool.GetString("ArchiveBrowser_" + metadataId, metadataId, resourceManager);

      return result;
    }

    /// <summary>
    /// Gets the display name of a given meta-data identifier.
    /// </summary>
    /// <param name="metadataId">The meta-data identifier.</param>
    /// <returns>The name or the original identifier string if identifier is mapping unknown.</returns>
    public string GetMetadataDisplayName(string metadataId)
    {
      return this.GetMetadataDisplayName(metadataId, null);
    }

    /// <inheritdoc />
    /// <summary>
    /// Loads the object model from a xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to load from.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Groups load before definitions; both merge into existing entries keyed by Id rather than
      // replacing the collections.
      st.LoadElementData("Groups", this.Groups);
      st.LoadElementData("Definitions", this.Definitions);
    }

    /// <summary>
    /// Saves the object model under root node \DataSourcePool into the xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to save data into.</param>
    public void SaveToXml(IXStorage st)
    {
      st.SaveElementData("Groups", this.Groups);
      st.SaveElementData("Definitions", this.Definitions);
    }

    /// <summary>
    /// Loads the factory defaults of the instance.
    /// </summary>
    private void LoadDefaults()
    {
      // Called from the constructor, so the calling assembly is normally this one and files are
      // searched beside it.
      var assembly = Assembly.GetCallingAssembly();

      var files = new List<string>();

      var assemblyPath = assembly.Location;
      var docFilePath = Path.GetDirectoryName(assemblyPath);
      if (docFilePath == null)
      {
        return;
      }

      var path = Path.Combine(docFilePath, FileName);
      if (File.Exists(path))
      {
        // The base file is loaded first, so later pool files can override definitions with the
        // same Id.
        files.Add(path);
      }

      var directoryPath = Path.Combine(docFilePath, "DataSourcePool");
      if (Directory.Exists(directoryPath))
      {
        // Files from the directory load in the order the file system returns them; a later file
        // wins on equal Ids.
        files.AddRange(Directory.GetFiles(directoryPath, "*.czdspool"));
      }

      // Set before loading, so a file that exists but fails to parse still counts as found.
      anyFileFound = files.Count > 0;

      foreach (var file in files)
      {
        try
        {
          this.LoadFromXmlFile(file);
          Log.InfoFormat("LoadDefaults(): Load {0}", file);
        }
        catch (Exception ex)
        {
          // A failing file is logged and skipped; files loaded before it keep their effect.
          Log.ErrorFormat("LoadDefaults(): Load file {0}, Exception: {1}", file, ex);
        }
      }
    }
  }
}
