#region System references
using System;
using System.Collections.ObjectModel;
using System.Reflection;
#endregion
using Zenlelio.Micro.Common;


namespace Zenlelio.Micro.App {
  /// <summary>
  /// Information about the entry assembly of the application
  /// </summary>
  public class ZisApplicationInfo : ObservableCollection<DataHolder> {

    #region Public Methods

    /// <summary>
    /// Initializes a new instance of the <see cref="ZisApplicationInfo"/> class.
    /// </summary>
    public ZisApplicationInfo() {
      // GetEntryAssembly returns null when no managed entry executable started the process. The
      // collection then stays empty and every property returns null.
      Assembly assembly = Assembly.GetEntryAssembly();

      if (assembly == null)
        return;

      this.Add(new DataHolder("Path", assembly.Location));
      this.Add(new DataHolder("Name", assembly.ManifestModule.Name));
      // Stored as a Version object, not a string, which is why the Version property casts to
      // Version.
      this.Add(new DataHolder("Version", assembly.GetName().Version));

      // Only attributes declared on the assembly add entries, so absent ones leave their property
      // null. Types are compared exactly, so subclasses of these attributes are ignored.
      foreach (Attribute attribute in assembly.GetCustomAttributes(false)) {
        Type type = attribute.GetType();
        if (type == typeof(AssemblyTitleAttribute))
          this.Add(new DataHolder("Title", (attribute as AssemblyTitleAttribute).Title));
        else if (type == typeof(AssemblyDescriptionAttribute))
          this.Add(new DataHolder("Description", (attribute as AssemblyDescriptionAttribute).Description));
        else if (type == typeof(AssemblyConfigurationAttribute))
          this.Add(new DataHolder("Configuration", (attribute as AssemblyConfigurationAttribute).Configuration));
        else if (type == typeof(AssemblyCompanyAttribute))
          this.Add(new DataHolder("Company", (attribute as AssemblyCompanyAttribute).Company));
        else if (type == typeof(AssemblyProductAttribute))
          this.Add(new DataHolder("Product", (attribute as AssemblyProductAttribute).Product));
        else if (type == typeof(AssemblyCopyrightAttribute))
          this.Add(new DataHolder("Copyright", (attribute as AssemblyCopyrightAttribute).Copyright));
        else if (type == typeof(AssemblyTrademarkAttribute))
          this.Add(new DataHolder("Trademark", (attribute as AssemblyTrademarkAttribute).Trademark));
        else if (type == typeof(AssemblyCultureAttribute))
          this.Add(new DataHolder("Culture", (attribute as AssemblyCultureAttribute).Culture));
      }
    }

    /// <summary>
    /// Linear search where the first matching key wins and a missing key gives null. Property keys
    /// must match the strings used in the constructor exactly.
    /// </summary>
    private Object this[string index] {
      get {
        foreach (Object item in this) {
          DataHolder holder = item as DataHolder;
          if (holder != null && holder.Key == index)
            return holder.Data;
        }

        return null;
      }
    }

    /// <summary>
    /// Path of assembly
    /// </summary>
    public string Path {
      get { return this["Path"] as string; }
    }

    /// <summary>
    /// Name of assembly
    /// </summary>
    public string Name {
      get { return this["Name"] as string; }
    }

    /// <summary>
    /// Title of assembly
    /// </summary>
    public string Title {
      get { return this["Title"] as string; }
    }

    /// <summary>
    /// Description of assembly
    /// </summary>
    public string Description {
      get { return this["Description"] as string; }
    }

    /// <summary>
    /// Configuration of assembly
    /// </summary>
    public string Configuration {
      get { return this["Configuration"] as string; }
    }

    /// <summary>
    /// Company of assembly
    /// </summary>
    public string Company {
      get { return this["Company"] as string; }
    }

    /// <summary>
    /// Product of assembly
    /// </summary>
    public string Product {
      get { return this["Product"] as string; }
    }

    /// <summary>
    /// Version of assembly
    /// </summary>
    public Version Version {
      // Null when no entry assembly was found.
      get { return this["Version"] as Version; }
    }

    /// <summary>
    /// Copyright of assembly
    /// </summary>
    public string Copyright {
      get { return this["Copyright"] as string; }
    }

    /// <summary>
    /// Trademark of assembly
    /// </summary>
    public string Trademark {
      get { return this["Trademark"] as string; }
    }

    /// <summary>
    /// Culture of assembly
    /// </summary>
    public string Culture {
      get { return this["Culture"] as string; }
    }

    #endregion
  }
}
