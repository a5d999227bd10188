// Stand-in for the loader of the native C++ filter primitives (CppLowpass2d, CppFFT2d, ... assemblies, absent): loads the named assembly if it is present and creates its first public primitive class; without it, it creates the managed stand-in of that name (stubs/Zenlelio.Micro.Processing.Primitives) if there is one, else GetInstance throws FileNotFoundException.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zenlelio.Micro.Processing
{
    public class InvokeAssembly
    {
        private static readonly object Sync = new object();

        private readonly string assemblyName;

        private readonly bool cached;

        private object instance;

        public InvokeAssembly(string assemblyName, bool cached)
        {
            this.assemblyName = assemblyName;
            this.cached = cached;
        }

        /// <summary>
        /// Creates an instance of the first public, non-abstract class with a parameterless
        /// constructor in the assembly (a fresh one on every call unless cached).
        /// </summary>
        public object GetInstance()
        {
            lock (Sync)
            {
                if (cached && instance != null)
                {
                    return instance;
                }

                string directory = Path.GetDirectoryName(typeof(InvokeAssembly).Assembly.Location) ?? string.Empty;
                string path = Path.Combine(directory, assemblyName + ".dll");
                Type standIn = typeof(InvokeAssembly).Assembly.GetType("Zenlelio.Micro.Processing.Primitives." + assemblyName);
                if (!File.Exists(path) && standIn != null)
                {
                    object made = Activator.CreateInstance(standIn);
                    if (cached)
                    {
                        instance = made;
                    }
                    return made;
                }

                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The native primitive assembly " + assemblyName + " is not installed.", path);
                }

                Type type = Assembly.LoadFrom(path).GetExportedTypes()
                    .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
                if (type == null)
                {
                    throw new TypeLoadException("The assembly " + assemblyName + " holds no primitive class.");
                }

                object created = Activator.CreateInstance(type);
                if (cached)
                {
                    instance = created;
                }
                return created;
            }
        }
    }
}
