using System;

namespace Zenlelio.Micro.Reflection
{
	/// <summary>
	/// Definition of flags describing properties of a software extension.
	/// License key requirements for extensions are transparent to SDK users, they are
	/// not recognized by .NET reflection.
	/// </summary>
	[Flags]
	public enum ExtensionFlags
	{
		/// <summary>This extension requires a license key.</summary>
		RequiresLicense = 0x0001,

		/// <summary>This extension is for internal development purposes only.</summary>
		DevelopmentInternal = 0x0002,

		/// <summary>
		/// Fixed is 0x8 and LoadOnStartup is 0x4, so members are not listed in bit order; look up a
		/// flag by its value, not by its position.
		/// </summary>
		Fixed = 0x0008, // Do not even try to show this extension in the setup UI.

		/// <summary>
		/// This extension needs to be loaded on startup anyway.
		/// Some extensions, like decoding image I/O, need to be loaded anyway, as this cannot
		/// be detected automatically.
		/// </summary>
		/// <remarks>
		/// Plugins containing databases do not need to set this flag, as this unique business
		/// context is automatically detected by the application.
		/// </remarks>
		LoadOnStartup = 0x0004,

		/// <summary>
		/// This plugin installation dialog has a special Setup user interface.
		/// </summary>
		SetupUI = 0x0010,

		/// <summary>
		/// One instance of this extension serves the whole application and lives as long as it.
		/// </summary>
		SingletonSharedApplicationBound = 0x0020,

		/// <summary>
		/// The extension keeps its settings between sessions.
		/// </summary>
		PersistSettings = 0x0040,

		/// <summary>
		/// Free is zero, so HasFlag(Free) is true for every value; test for it with equality
		/// instead.
		/// </summary>
		Free = 0x0000, // This is a free extension without restrictions, means no license key required.

		/// <summary>
		/// No flag set: the name the attribute cache uses for <see cref="Free"/>.
		/// </summary>
	}
}
