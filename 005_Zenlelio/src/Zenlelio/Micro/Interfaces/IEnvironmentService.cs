/*
 * Service giving the program name, command-line options as a string dictionary and a path per
 * SpecialFolder, which can be set; FolderPathChanged reports a folder through
 * EventArgs<SpecialFolder>.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Interfaces;

public interface IEnvironmentService : IService
{
	event EventHandler<EventArgs<SpecialFolder>> FolderPathChanged;

	string ProgramName { get; }

	Dictionary<string, string> CommandLineOptions { get; }

	string GetFolderPath(SpecialFolder folder);

	void SetFolderPath(SpecialFolder folder, string path);

	void NotifyUserLoginChange();
}
