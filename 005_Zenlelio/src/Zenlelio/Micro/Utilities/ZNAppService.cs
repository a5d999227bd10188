using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using System.Security;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Application Service for launch or fetch the underlying set of services in ZEN
    /// </summary>
    [RegisterService(typeof(IClassFactoryService))]
    public class ZNAppService : IClassFactoryService
    {
        /// <summary>
        /// Created on the first call to CreateLsmImporter and reused after that. It stays null if
        /// the native assembly or its factory method can't be found, and then every later call asks
        /// the loader again.
        /// </summary>
        private ILSMImportFactory lsmImportFactory;

        /// <summary>
        /// Returns null when the factory is unavailable, when the factory reports failure, or when
        /// it succeeds but hands back no importer. Callers have to check for null and not expect an
        /// exception.
        /// </summary>
        public ILSMImporter CreateLsmImporter(string fileName, bool delayLoad)
        {
            if (this.lsmImportFactory == null)
            {
                // Each loader method records its first attempt, so after a failed load a repeated
                // call here just returns null again without another try.
                this.lsmImportFactory = ZenlelioNativeLoader.CreateLSMImportFactory();
            }

            if (this.lsmImportFactory != null)
            {
                ILSMImporter lsmImporter;

                bool hasSucceeded = this.lsmImportFactory.CreateLSMImporter(fileName, delayLoad, out lsmImporter);

                if (hasSucceeded && lsmImporter != null)
                {
                    return lsmImporter;
                }
            }

            return null;
        }

        /// <summary>
        /// Like the other factories below, this returns null when the native assembly or the
        /// requested factory method can't be resolved.
        /// </summary>
        public ICracks2Polygon CreateCracks2Polygon()
        {
            return ZenlelioNativeLoader.CreateICracks2PolygonFactory();
        }

        public IMovieWriterEnumerator CreateMovieWriterEnumerator()
        {
            return ZenlelioNativeLoader.CreateMovieWriterEnumerator();
        }

        public IOpenLibTiff CreateLibTiff()
        {
            return ZenlelioNativeLoader.CreateLibTiff();
        }

        public IOpenGpsExporter CreateOpenGpsExporter()
        {
            return ZenlelioNativeLoader.CreateOpenGpsExporter();
        }

        /// <summary>
        /// Loads Zenlelio.Native and provides access to its class factory.
        /// </summary>
        private static class ZenlelioNativeLoader
        {
            //bool variable will be used to execute below load only once
            private static bool zenlelioNativeLoadAttempted = false;
            /// <summary>
            /// This is the cached result of the single load attempt. Load returns it on every call
            /// after the first, so a failure is never retried for the life of the process.
            /// </summary>
            private static bool zeisNativeSuccessfullyLoaded = false;
            private static Assembly zenlelioNativeAssembly = null;

            /// <summary>
            /// Each factory method has a pair of fields: an "attempted" flag and the cached
            /// MethodInfo. Once the flag is set, a null MethodInfo means the lookup failed and the
            /// result is null from then on, without searching again.
            /// </summary>
            private static bool createLSMImportFactoryMILoadAttempted;
            private static MethodInfo createLSMImportFactoryMethodInfo;

            private static bool createCracks2PolygonsFactoryMILoadAttempted;
            private static MethodInfo createCracks2PolygonsFactoryMethodInfo;

            /// <summary>
            /// GetCompositionFilesArray is not called by ZNAppService, but it follows the same
            /// attempt-once caching as the other methods.
            /// </summary>
            private static bool getCompositionFilesArrayAttempted;
            private static MethodInfo getCompositionFilesArraMethodInfo;
            private static bool createMovieWriteMILoadAttempted;
            private static MethodInfo createMovieWriterEnumeratorMethodInfo;

            private static bool libTiffLoadAttempted;
            private static MethodInfo libTiffMethodInfo;

            private static bool openGpsExportLoadAttempted;
            private static MethodInfo openGpsExportMethodInfo;

            /// <summary>
            /// Assembly.LoadFrom on a path next to the executable needs full trust, so callers with
            /// partial trust fail this demand.
            /// </summary>
            [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool Load()
            {
                // The flag is set before any work is done. A failed load therefore stays failed,
                // and the load is never tried twice. Load is synchronized, but the factory flags are
                // not locked, so concurrent first calls may each run the lookup.
                if (zenlelioNativeLoadAttempted)
                {
                    return zeisNativeSuccessfullyLoaded;
                }
                zenlelioNativeLoadAttempted = true;
                string zenlelioNativeFileName;
                // The file name has to match the process bitness, because a native mixed-mode
                // assembly with the wrong bitness can't be loaded into this process.
                if (Environment.Is64BitProcess)
                {
                    zenlelioNativeFileName = "Zenlelio.Native64.dll";
                }
                else
                {
                    zenlelioNativeFileName = "Zenlelio.Native32.dll";
                }
                Assembly assembly = null;
                try
                {
                    // The DLL is looked for only in the directory of the running executable. No
                    // probing path or GAC lookup is done here.
                    String directoryTocheck = AssemblyHelper.RunningExecutablePath;
                    string zenlelioNativePath = Path.Combine(directoryTocheck, zenlelioNativeFileName);
                    assembly = Assembly.LoadFrom(zenlelioNativePath);
                }
                catch (Exception)
                { }
                if (assembly == null)
                {
                    // Without the separate DLL, the native module's classes (Zenlelio.Native.ClassFactory) are those
                    // compiled into this assembly.
                    assembly = typeof(ZNAppService).Assembly;
                }
                zenlelioNativeAssembly = assembly;
                zeisNativeSuccessfullyLoaded = true;
                return true;
            }

            public static ILSMImportFactory CreateLSMImportFactory()
            {
                // This is a later call. It reuses the cached MethodInfo, or returns null if the
                // first lookup failed, and never reloads.
                if (createLSMImportFactoryMILoadAttempted)
                {
                    if (createLSMImportFactoryMethodInfo == null)
                    {
                        return null;
                    }
                    return createLSMImportFactoryMethodInfo.Invoke(null, null) as ILSMImportFactory;
                }
                // Marked as attempted before Load and the reflection lookup run, so every failure
                // path below is cached as permanent.
                createLSMImportFactoryMILoadAttempted = true;
                if (!Load())
                {
                    return null;
                }
                // Passing throwOnError false means a missing type gives null instead of
                // TypeLoadException, which keeps the method on its null-returning path.
                Type classFactoryType = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
                if (classFactoryType == null)
                {
                    return null;
                }
                // Only a public static method is accepted. It is invoked with no target and no
                // arguments, so its signature has to stay parameterless.
                MethodInfo miCreateCore = classFactoryType.GetMethod("CreateLSMImportFactory", BindingFlags.Static | BindingFlags.Public);
                if (miCreateCore == null)
                {
                    return null;
                }
                createLSMImportFactoryMethodInfo = miCreateCore;
                return miCreateCore.Invoke(null, null) as ILSMImportFactory;
            }

            public static List<string> GetCompositionFilesArray(String searchPath, String extensionsSearchPath)
            {
                if (getCompositionFilesArrayAttempted)
                {
                    if (getCompositionFilesArraMethodInfo == null)
                    {
                        return null;
                    }
                    // The two search strings are passed through unchanged. A result that is not a
                    // List<string> becomes null through the as cast.
                    return getCompositionFilesArraMethodInfo.Invoke(null, new object[] { searchPath, extensionsSearchPath }) as List<string>;
                }

                getCompositionFilesArrayAttempted = true;
                if (!Load())
                {
                    return null;
                }

                Type classFactoryType = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
                if (classFactoryType == null)
                {
                    return null;
                }

                MethodInfo miCreateCore = classFactoryType.GetMethod("GetCompositionFilesArray", BindingFlags.Static | BindingFlags.Public);
                if (miCreateCore == null)
                {
                    return null;
                }

                getCompositionFilesArraMethodInfo = miCreateCore;
                return miCreateCore.Invoke(null, new object[] { searchPath, extensionsSearchPath }) as List<string>;
            }

            public static ICracks2Polygon CreateICracks2PolygonFactory()
            {
                if (createCracks2PolygonsFactoryMILoadAttempted)
                {
                    if (createCracks2PolygonsFactoryMethodInfo == null)
                    {
                        return null;
                    }
                    return createCracks2PolygonsFactoryMethodInfo.Invoke(null, null) as ICracks2Polygon;
                }

                createCracks2PolygonsFactoryMILoadAttempted = true;
                if (!Load())
                {
                    return null;
                }

                Type classFactoryType = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
                if (classFactoryType == null)
                {
                    return null;
                }

                MethodInfo miCreateCore = classFactoryType.GetMethod("CreateCracks2Polygon", BindingFlags.Static | BindingFlags.Public);
                if (miCreateCore == null)
                {
                    return null;
                }

                createCracks2PolygonsFactoryMethodInfo = miCreateCore;
                return miCreateCore.Invoke(null, null) as ICracks2Polygon;
            }

            public static IMovieWriterEnumerator CreateMovieWriterEnumerator()
            {
                if (createMovieWriteMILoadAttempted)
                {
                    if (createMovieWriterEnumeratorMethodInfo == null)
                    {
                        return null;
                    }
                    return createMovieWriterEnumeratorMethodInfo.Invoke(null, null) as IMovieWriterEnumerator;
                }

                createMovieWriteMILoadAttempted = true;
                if (!Load())
                {
                    return null;
                }

                Type classFactoryType = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
                if (classFactoryType == null)
                {
                    return null;
                }

                MethodInfo miCreateCore = classFactoryType.GetMethod("CreateMovieWriterEnumerator", BindingFlags.Static | BindingFlags.Public);
                if (miCreateCore == null)
                {
                    return null;
                }

                createMovieWriterEnumeratorMethodInfo = miCreateCore;
                return miCreateCore.Invoke(null, null) as IMovieWriterEnumerator;
            }


            /// <summary>
            /// Uses the generic helper with its own flag and MethodInfo pair, passed by ref, so
            /// each factory method keeps a separate cache.
            /// </summary>
            public static IOpenLibTiff CreateLibTiff()
            {
                return GetObject<IOpenLibTiff>(ref libTiffLoadAttempted, ref libTiffMethodInfo, "CreateLibTIFF");
            }

            public static IOpenGpsExporter CreateOpenGpsExporter()
            {
                return GetObject<IOpenGpsExporter>(ref openGpsExportLoadAttempted, ref openGpsExportMethodInfo, "CreateOpenGpsExporter");
            }

            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed reviewer 11-06-2015. That logic luckily seemed to be optimal. Intelligent or old style naming does not suite with existing functionallity."),
             SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed reviewer 11-06-2015. That logic luckily seemed to be optimal. Intelligent naming does not suite with the present"),
             SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "Reviewed reviewer 11-06-2015.")]
            private static T GetObject<T>(ref bool loadAttempted, ref MethodInfo methodInfo, string methodName) where T: class
            {
                if (loadAttempted)
                {
                    if (methodInfo == null)
                    {
                        return null;
                    }

                    return methodInfo.Invoke(null, null) as T;
                }
                // Writes through the ref to the caller's static flag before loading, so a failure
                // is remembered for that factory method.
                loadAttempted = true;

                if (!Load())
                {
                    return null;
                }

                Type classFactoryType = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
                if (classFactoryType == null)
                {
                    return null;
                }
                MethodInfo methodInfoValue = classFactoryType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                if (methodInfoValue == null)
                {
                    return null;
                }
                // Only a successful lookup is stored. When it fails, the MethodInfo stays null,
                // and together with the set flag that means "unavailable".
                methodInfo = methodInfoValue;
                return methodInfoValue.Invoke(null, null) as T;
            }
        }
    }
}
