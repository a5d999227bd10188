namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Maps the name of one of the suite's former libraries (e.g. "Zenlelio.Micro.Controls") to the
    /// library that holds the type now: the parts are built into one library, so a type found in it
    /// is created from it.
    /// </summary>
    public static class AssemblyNameCompatibilityMapper
    {
        public static string MapAssemblyName(string assemblyReference, string typeName)
        {
            var library = typeof(AssemblyNameCompatibilityMapper).Assembly;
            if (!string.IsNullOrEmpty(typeName) && library.GetType(typeName, false) != null)
            {
                return library.GetName().Name;
            }

            return assemblyReference;
        }
    }
}
