using System.Reflection;

// The usage text of the command line parser is headed with the title, version and copyright.
[assembly: AssemblyTitle("CZItoTIFFConverterConsole")]
[assembly: AssemblyDescription("Converts CZI files to TIFF files.")]
[assembly: AssemblyCompany("Example Optics")]
[assembly: AssemblyProduct("CZItoTIFFConverter")]
[assembly: AssemblyCopyright("Copyright © Example Optics")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
