using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Provides settings for application like for example guid to load customized GUI for new user or large file support property.
/// </summary>
/// <remarks>
/// Access to this instance is provided by <see cref="IApplicationEnvironment"/> service, in order to be stored into specified settings file.
/// <para>
/// Adding/changing settings ignore case, but stores it correctly to the settings file. To clear a section for example use "%value%.Edit"
/// when the section look like "[MyApplication.Edit.Current]" (MyApplication is the value of <see cref="Zenlelio.Micro.Interfaces.IApplicationEnvironment.ProgramName"/>).
/// </para>
/// </remarks>
public interface IInitializationSettings
{
	/// <summary>
	/// Raised after changes, and after Load when fireChanged is true.
	/// </summary>
	event EventHandler InitializationSettingsChanged;

	string DefaultFileName { get; }

	string FileName { get; }

	/// <summary>
	/// Section and name are matched ignoring case.
	/// </summary>
	string this[string section, string name] { get; set; }

	void DeleteSection(string section);

	/// <summary>
	/// Clears indexed values in the section from index onward.
	/// </summary>
	void ClearAllValuesStartingFromIndex(string section, int index);

	void ClearValue(string section, string name);

	List<string> GetEntryNames(string section);

	List<string> GetSectionNames();

	/// <summary>
	/// Returns defaultValue when the entry is missing.
	/// </summary>
	string GetValue(string section, string name, string defaultValue);

	bool HasValue(string section, string name);

	void SetValue(string section, string name, string value);

	void Load(string fileName, bool fireChanged);

	/// <summary>
	/// Save() writes to FileName; the overload takes another target.
	/// </summary>
	void Save(string saveFileName);

	void Save();
}
