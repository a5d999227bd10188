using System.Reflection;

// The main window's title is the entry assembly's title (ZisApplicationInfo.Title).
[assembly: AssemblyTitle("ZenBrowser")]
