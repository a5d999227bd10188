using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using Zenlelio.Micro.Localization;
using static Zenlelio.Micro.Localization.StringPool;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Contains information about the calling executable (EXE file) and version information if available.
	/// </summary>
	public partial class ApplicationInfo
	{
		/// <summary>
		/// The instance is built on first access to Instance, so every value is a snapshot from
		/// that moment and is never refreshed.
		/// </summary>
		private static readonly Lazy<ApplicationInfo> Lazy = new Lazy<ApplicationInfo>(() => new ApplicationInfo());

		public const string ShowExtraVersionInfoTag = "ShowExtraVersionInfo";
		private string location;
		private string name;
		private string title;
		private string version;
		private string branch;
		private Version assemblyVersion;
		private string description;
		private string configuration;
		private string company;
		private string product;
		private string copyright;
		private string trademark;
		private string culture;
		private string processType;
		private string fileVersion;
		private DateTime fileModifiedDate;
		private string indimo;
		private string applicationUdi;

		/// <summary>
		/// Filled once in the constructor, and the order of the Add calls below is the display
		/// order.
		/// </summary>
		[NotNull]
		private readonly MetadataListItemCollection items = new MetadataListItemCollection();

		/// <summary>
		/// Update must run first, because every item below copies a field that Update sets.
		/// </summary>
		private ApplicationInfo()
		{
			Update();
			this.items.Add(new MetadataListItem(this.location, "Location", StringIDs.S_Location));
			this.items.Add(new MetadataListItem(this.name, "Name", StringIDs.S_Name));
			this.items.Add(new MetadataListItem(this.title, "Title", StringIDs.S_Title));
			this.items.Add(new MetadataListItem(this.description, "Description", StringIDs.S_Description));
			this.items.Add(new MetadataListItem(this.version, "Version", StringIDs.S_Version));
			this.items.Add(new MetadataListItem(this.fileModifiedDate, "Date Modified", StringIDs.S_DateModified));
			this.items.Add(new MetadataListItem(this.company, "Company", StringIDs.S_Company));
			this.items.Add(new MetadataListItem(this.copyright, "Copyright", StringIDs.S_Copyright));
			this.items.Add(new MetadataListItem(this.trademark, "Trademark", StringIDs.S_Trademark));
			this.items.Add(new MetadataListItem(this.configuration, "Configuration", StringIDs.S_Configuration));
			this.items.Add(new MetadataListItem(this.branch, "Branch", StringIDs.S_Branch));
			this.items.Add(new MetadataListItem(this.processType, "ProcessType", StringIDs.S_ProcessType));
			// The Indimo row appears only when the entry assembly carries an AssemblyMetadata
			// attribute with the key "Indimo" and a non-empty value.
			if (!string.IsNullOrEmpty(this.indimo)) {
				this.items.Add(new MetadataListItem(this.indimo, "Indimo", StringIDs.S_Indimo));
			}
		}

		/// <summary>
		/// Gets singleton instance.
		/// </summary>
		[NotNull]
		public static ApplicationInfo Instance => ApplicationInfo.Lazy.Value;

		/// <summary>
		/// Gets the metadata item collection. This collection provides resource texts!
		/// </summary>
		/// <value>The list items.</value>
		public MetadataListItemCollection ListItems => this.items;

		/// <summary>
		/// Gets the full path name of the executable program.
		/// </summary>
		public string Location => this.location;

		/// <summary>
		/// Gets the physical file name of the executable program (without path).
		/// </summary>
		public string Name => this.name;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyTitleAttribute"/>.
		/// </summary>
		public string Title => this.title;

		/// <summary>
		///  Gets the exe/dll file information <see cref="AssemblyDescriptionAttribute"/>.
		/// </summary>
		public string Description => this.description;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyConfigurationAttribute"/>.
		/// </summary>
		public string Configuration => this.configuration;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyCompanyAttribute"/>.
		/// </summary>
		public string Company => this.company;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyProductAttribute"/>.
		/// </summary>
		public string Product => this.product;

		/// <summary>
		/// Gets the version information from the product (e.g. <c>3.0.1.167</c>) . <br/>
		/// Will be displayed in version managed, if present.
		/// </summary>
		public string Version => this.version;

		/// <summary>
		/// Gets the branch that created the product.
		/// </summary>
		public string Branch => this.branch;

		/// <summary>
		/// Gets the version information from the assembly (e.g. <c>1.7.0.0</c>).<br/>
		/// <em>Not</em> recommended for display!
		/// </summary>
		/// <seealso cref="AssemblyVersion"/>
		public Version AssemblyVersion => this.assemblyVersion;


		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyFileVersionAttribute"/>.
		/// </summary>
		public string FileVersion => this.fileVersion;

		/// <summary>
		/// Gets the date where the file was last modified.
		/// </summary>
		public DateTime FileModifiedDate => this.fileModifiedDate;

		/// <summary>
		/// Gets the information weather the program is running 32 or 64 bit.
		/// </summary>
		public string ProcessType => this.processType;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyCopyrightAttribute"/>.
		/// </summary>
		public string Copyright => this.copyright;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyTrademarkAttribute"/>.
		/// </summary>
		public string Trademark => this.trademark;

		/// <summary>
		/// Gets the exe/dll file information <see cref="AssemblyCultureAttribute"/>.
		/// </summary>
		public string Culture => this.culture;

		/// <summary>
		/// Gets the Indimo name of the program, if available.
		/// </summary>
		public string Indimo => this.indimo;

		/// <summary>
		/// Gets the non-localized UDI metadata if available
		/// </summary>
		public string ApplicationUdi => this.applicationUdi;

		/// <summary>
		/// Reads everything from a single assembly: the entry assembly when its name starts with
		/// "ZEN", otherwise this core library. Throws when the chosen version string does not parse
		/// as a Version.
		/// </summary>
		private void Update()
		{
			// GetEntryAssembly returns null when the process was started from unmanaged code, so
			// the executing assembly is used instead.
			Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			Assembly coreAssembly = Assembly.GetAssembly(typeof(ApplicationInfo));

			// if the executable is not a Zen WPF, because Zen itself is called from somewhere else
			if (!assembly.GetName().Name.StartsWith("ZEN", StringComparison.InvariantCultureIgnoreCase)) {
				assembly = coreAssembly;
			}

			// nint is 4 bytes in a 32-bit process and 8 bytes in a 64-bit process.
			this.processType = Marshal.SizeOf(typeof(nint)) == 4 ? "32 bit" : "64 bit";
			this.location = assembly.Location;
			this.name = assembly.ManifestModule.Name;
			this.assemblyVersion = assembly.GetName().Version;
			this.branch = GetBranchName(assembly);
			// Must run after location is set, because the fallback reads FileVersionInfo from
			// this.location.
			this.version = GetVersionString(assembly, coreAssembly);

			try {
				// https://semver.org/ supports a + in version information, but Version class does not
				// so strip off anything from the first occurence of - or + and let these and that alone
				// be unversioned in the String.
				int pos = this.version.IndexOfAny(new[] { '-', '+' });
				_ = new Version(pos > 0 ? this.version.Substring(0, pos) : this.version);
			} catch (Exception e) {
				throw new Exception(@"Product Version has no valid format. Must be <Major>.<Minor>.<X>.<Y> with all numbers being in range of [0 ... 32767].", e);
			}
			this.applicationUdi = GetUdiFromAssembly(assembly);

			// LastWriteTime is in local time. For a missing file it is the 1601 placeholder date
			// rather than an exception.
			FileInfo fileInfo = new FileInfo(assembly.Location);
			this.fileModifiedDate = fileInfo.LastWriteTime;

			// The exact type is compared, so attributes derived from these types are ignored. Only
			// the "Indimo" metadata key is read, and other keys are skipped.
			foreach (System.Attribute a in assembly.GetCustomAttributes(false)) {
				Type type = a.GetType();
				if (type == typeof(AssemblyTitleAttribute)) {
					this.title = (a as AssemblyTitleAttribute).Title;
				} else if (type == typeof(AssemblyDescriptionAttribute)) {
					this.description = (a as AssemblyDescriptionAttribute).Description;
				} else if (type == typeof(AssemblyConfigurationAttribute)) {
					this.configuration = (a as AssemblyConfigurationAttribute).Configuration;
				} else if (type == typeof(AssemblyCompanyAttribute)) {
					this.company = (a as AssemblyCompanyAttribute).Company;
				} else if (type == typeof(AssemblyProductAttribute)) {
					this.product = (a as AssemblyProductAttribute).Product;
				} else if (type == typeof(AssemblyCopyrightAttribute)) {
					this.copyright = (a as AssemblyCopyrightAttribute).Copyright;
				} else if (type == typeof(AssemblyTrademarkAttribute)) {
					this.trademark = (a as AssemblyTrademarkAttribute).Trademark;
				} else if (type == typeof(AssemblyCultureAttribute)) {
					this.culture = (a as AssemblyCultureAttribute).Culture;
				} else if (type == typeof(AssemblyFileVersionAttribute)) {
					this.fileVersion = (a as AssemblyFileVersionAttribute).Version;
				} else if (type == typeof(AssemblyMetadataAttribute)) {
					var metaAttribute = a as AssemblyMetadataAttribute;
					switch (metaAttribute.Key) {
					case "Indimo":
						this.indimo = metaAttribute.Value;
						break;
					}
				}
			}
		}

		private string GetBranchName(Assembly assembly)
		{
			AssemblyInformationalVersionAttribute att = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			try {
				string branchMatch = BranchNameRegex().Match(att?.InformationalVersion ?? string.Empty).Value;
				return string.IsNullOrEmpty(branchMatch) ? string.Empty : branchMatch.Substring(1);
			} catch (Exception) {
				return string.Empty;
			}
		}

		/// <summary>
		/// Prefers the four-part number found in the informational version, then the OS
		/// ProductVersion. When both assemblies give versions that parse, the higher one wins, and
		/// a tie goes to the core version. If either fails to parse, the main assembly's version is
		/// used.
		/// </summary>
		private string GetVersionString(Assembly mainAssembly, Assembly zenlelioMicroAssembly)
		{
			//First the version number from the main assembly must be parsed by mapping a pattern n.n.n.n to a string
			AssemblyInformationalVersionAttribute att = mainAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			string curVersion = TryParseVersionNumber(att?.InformationalVersion);
			//If there is no information assigned with the fileversion, the attribute will be empty, so the backup value must be retrieved from the FileVersionInfo, which is given by the operating System
			if (string.IsNullOrEmpty(curVersion)) {
				curVersion = FileVersionInfo.GetVersionInfo(this.location).ProductVersion;
			}
			if (zenlelioMicroAssembly == null) {
				return curVersion;
			}

			//After this try to retrieve the informational Version out of the Zenlelio.Micro Assembly
			AssemblyInformationalVersionAttribute attCoreLib = zenlelioMicroAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			string coreLibVersion = TryParseVersionNumber(attCoreLib?.InformationalVersion);
			if (string.IsNullOrEmpty(coreLibVersion)) {
				coreLibVersion = FileVersionInfo.GetVersionInfo(zenlelioMicroAssembly.Location).ProductVersion;
			}
			//Try to determine, which Version is younger and return the younger one, otherwise just return the one from the main assembly, which must always exist
			try {
				// ProductVersion may be null or carry suffixes, so the Version constructor can
				// throw here. That is why the fallback is curVersion.
				Version versionFromCoreAssembly = new Version(coreLibVersion);
				Version versionFromMainAssembly = new Version(curVersion);
				return versionFromCoreAssembly.CompareTo(versionFromMainAssembly) >= 0 ? coreLibVersion : curVersion;
			}
			catch (Exception)
			{
				return curVersion;
			}
		}

		private string GetUdiFromAssembly(Assembly mainAssembly)
		{
			ApplicationUdiAttribute udiAttr = mainAssembly.GetCustomAttribute<ApplicationUdiAttribute>();
			return udiAttr?.Value ?? string.Empty;
		}

		private string TryParseVersionNumber(string versionText)
		{
			try
			{
				return VersionNumberRegex().Match(versionText).Value;
			}
			catch
			{
				return string.Empty;
			}
		}

		private static readonly Regex BranchNameRegexInstance = new Regex(@"\|.*", RegexOptions.IgnoreCase);
		private static Regex BranchNameRegex() => BranchNameRegexInstance;
		private static readonly Regex VersionNumberRegexInstance = new Regex(@"\d+\.\d+\.\d+\.\d+", RegexOptions.IgnoreCase);
		private static Regex VersionNumberRegex() => VersionNumberRegexInstance;
	}
}
