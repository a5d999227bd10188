using System.IO;
using System.Reflection;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Facts about the running program's assemblies.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Gets the folder of the running program (of this library when no managed program started the process,
        /// e.g. under a test runner), where the native binaries and the encoder are looked for.
        /// </summary>
        public static string RunningExecutablePath
        {
            get
            {
                return Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? typeof(AssemblyHelper).Assembly).Location);
            }
        }
    }
}
