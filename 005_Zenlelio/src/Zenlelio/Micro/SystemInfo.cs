using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using Microsoft.Win32;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Win32;
using static Zenlelio.Micro.Localization.StringPool;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Contains information about the operating system and about this computer.
	/// </summary>
	public class SystemInfo
	{
		private static readonly Lazy<SystemInfo> Lazy = new Lazy<SystemInfo>(() => new SystemInfo());

		private readonly IHeapInfoProvider heapInfoProvider;
		private MetadataListItemCollection items;
		private string userName;
		private static string osProductNameCached = null;

		/// <summary>
		/// Throws when ApplicationServiceProvider.Instance has not been injected before the first
		/// access to Instance.
		/// </summary>
		private SystemInfo()
			: this(ApplicationServiceProvider.Instance.TryGetService<IHeapInfoProvider>())
		{
		}

		private SystemInfo(IHeapInfoProvider heapInfoProvider)
		{
			this.heapInfoProvider = heapInfoProvider;
		}

		/// <summary>
		/// Gets singleton instance.
		/// </summary>
		public static SystemInfo Instance => SystemInfo.Lazy.Value;

		/// <summary>
		/// Gets operating system name, service pack information, and architecture as displayed by properties "System type".
		/// </summary>
		public static string OSFriendlyName {
			// The product name is cached after the first lookup, but the service-pack value is
			// read from the registry on every call. A null from the registry lookups would throw
			// at the comparisons below.
			get {
				if (osProductNameCached == null) {
					osProductNameCached = GetOSProductName();
				}

				String ret = osProductNameCached;
				String sp = SystemInfo.HklmGetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");
				if (ret != String.Empty) {
					// Ensures the result starts with "Microsoft" without doubling it. For example,
					// "Windows 10 Pro" becomes "Microsoft Windows 10 Pro".
					return (ret.StartsWith("Microsoft") ? String.Empty : "Microsoft ") + ret + (sp != String.Empty ? " " + sp : "");
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// As in <see cref="Environment.OSVersion"/>.
		/// </summary>
		public static string OSVersion => Environment.OSVersion.ToString();

		/// <summary>
		/// As in <see cref="Environment.MachineName"/>.
		/// </summary>
		public static string MachineName => Environment.MachineName;

		/// <summary>
		/// As in <see cref="Environment.GetFolderPath"/> with <see cref="Environment.SpecialFolder.Windows"/>.
		/// </summary>
		public static string WindowsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Windows);

		/// <summary>
		/// As in <see cref="Environment.Version"/>.
		/// </summary>
		public static string NetFrameworkVersion => Environment.Version.ToString();

		/// <summary>
		/// Memory manager implementation used (e.g. RTL or GC) to display
		/// </summary>
		public string HeapImplementationType => LocalizedEnumHelper.GetTextFromEnum(this.heapInfoProvider.GetHeapInfo().Type);

		/// <summary>
		/// As in <see cref="Environment.SystemDirectory"/>.
		/// </summary>
		public static string SystemDirectory => Environment.SystemDirectory;

		/// <summary>
		/// Installed OS (aka Windows) Language. In the format: "&lt;Culture name&gt; (&lt;Culture Code&gt;)"
		/// </summary>
		public static string CurrentOSLanguage => $"{CultureInfo.InstalledUICulture.DisplayName} ({CultureInfo.InstalledUICulture.Name})";

		/// <summary>
		/// Current user’s language. It relates to Windows display language (installed UI culture). In the format: "&lt;Culture name&gt; (&lt;Culture Code&gt;)"
		/// </summary>
		public static string CurrentUILanguage => $"{CultureInfo.CurrentUICulture.DisplayName} ({CultureInfo.CurrentUICulture.Name})";

		/// <summary>
		/// Current user’s region and language preference settings. It relates to Windows region settings. In the format: "&lt;Culture name&gt; (&lt;Culture Code&gt;)"
		/// </summary>
		public static string CurrentCultureSetting => $"{CultureInfo.CurrentCulture.DisplayName} ({CultureInfo.CurrentCulture.Name})";

		/// <summary>
		/// Current user’s language. It relates to Windows display language (installed UI culture). In the format: "&lt;Culture name&gt; (&lt;Culture Code&gt;)"
		/// </summary>
		public static string CurrentZenLanguage => $"{CultureSettings.CurrentUICulture.DisplayName} ({CultureSettings.CurrentUICulture.Name})";

		/// <summary>
		/// Gets the user name.
		/// </summary>
		/// <seealso cref="Environment.UserName"/>.
		public string UserName {
			// Cached once the call yields a non-empty name. The return code is ignored, so a
			// failed call leaves an empty string and the call is retried next time.
			get {
				if (string.IsNullOrEmpty(this.userName)) {
					StringBuilder bnd = new StringBuilder(1024);
					int size = bnd.Capacity;
					_ = NativeMethods.GetUserNameEx((int)NativeMethods.EXTENDED_NAME_FORMAT.NameSamCompatible, bnd, ref size);
					this.userName = bnd.ToString();
				}
				return this.userName;
			}
		}

		/// <summary>
		/// Gets the metadata item collection. This collection provides resource texts!
		/// This collection is updated every time your call <see cref="Update"/>
		/// </summary>
		public MetadataListItemCollection ListItems {
			get {
				if (this.items == null) {
					Update();
				}
				return this.items;
			}
		}

		/// <summary>
		/// Updates all properties and <see cref="ListItems"/>.
		/// </summary>
		public void Update()
		{
			// Creates a new collection on every call, so any reference to an earlier ListItems
			// instance keeps the old values.
			this.items = new MetadataListItemCollection();
			// The indexed assignments below assume EnsureCapacity makes slots 0 to 11 addressable.
			// The indices fix the display order.
			this.items.EnsureCapacity(12);

			this.items[0] = new MetadataListItem(CurrentZenLanguage, "Current ZEN Language", StringIDs.S_ZENLanguage);
			this.items[1] = new MetadataListItem(CurrentOSLanguage, "Current OS Language", StringIDs.S_OSLanguage);
			this.items[2] = new MetadataListItem(CurrentUILanguage, "Current OS-MUI Language", StringIDs.S_OSMUILanguage);
			this.items[3] = new MetadataListItem(CurrentCultureSetting, "Current Regional setting", StringIDs.S_OSRegionalSettings);
			this.items[4] = new MetadataListItem(MachineName, "Machine name", StringIDs.S_MachineName);
			this.items[5] = new MetadataListItem(UserName, "User name", StringIDs.S_UserName);
			this.items[6] = new MetadataListItem(OSVersion, "Operating system version", StringIDs.S_OSVersion);
			this.items[7] = new MetadataListItem(SystemInfo.OSFriendlyName, "Operating system name", StringIDs.S_OSName);
			this.items[8] = new MetadataListItem(SystemDirectory, "System directory", StringIDs.S_SystemDirectory);
			this.items[9] = new MetadataListItem(WindowsDirectory, "Windows directory", StringIDs.S_WindowsDirectory);
			this.items[10] = new MetadataListItem(NetFrameworkVersion, ".NET Framework Version", StringIDs.S_NetFrameworkVersion);
			// Throws when no IHeapInfoProvider service was found, because heapInfoProvider is then
			// null.
			this.items[11] = new MetadataListItem(HeapImplementationType, "Heap implementation used", StringIDs.S_HeapImplementationType);
		}

		/// <summary>
		/// Prefers the WMI caption and falls back to the registry ProductName when WMI fails or has
		/// no result.
		/// </summary>
		private static string GetOSProductName()
		{
			try {
				// http://msdn.microsoft.com/en-us/library/windows/desktop/aa394239(v=vs.85).aspx
				using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
				using ManagementObjectCollection results = searcher.Get();
				using ManagementObject productName = results.Cast<ManagementObject>().FirstOrDefault();
				if (productName != null)
				{
					if (productName["Caption"].ToString() is { } caption)
					{
						return caption;
					}
				}
			}
			catch {
			}
			return SystemInfo.HklmGetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
		}

		/// <summary>
		/// Returns an empty string when the key is missing or the read throws. A missing value
		/// returns null, and a non-string value throws inside the try, which also gives an empty
		/// string.
		/// </summary>
		private static string HklmGetString(string path, string key)
		{
			try {
				using RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
				if (rk == null) {
					return string.Empty;
				}

				return (string)rk.GetValue(key);
			} catch {
				return string.Empty;
			}
		}
	}
}
