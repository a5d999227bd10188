using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Codecs
{
  /// <summary>
  /// A static class to load the native Zenlelio binaries and to return an 
  /// array of a C-style file array. 
  /// </summary>
  internal static class ZenlelioNativeLoader
  {

    /// <summary>
    /// static method that loads the native binaries.
    /// </summary>
    /// <returns>true if we were successful</returns>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public static bool Load()
    {
      // The load is attempted only once per process. Later calls return the cached outcome, even
      // if the first attempt failed.
      if (zenlelioNativeLoadAttempted)
      {
        return zenlelioNativeSuccessfullyLoaded;
      }

      // The flag is set before loading, so a failed load is never retried.
      zenlelioNativeLoadAttempted = true;

      string zenlelioNative;
      // Process bitness decides which native binary is loaded. The binary is looked up next to the
      // running executable.
      if (Environment.Is64BitProcess)
      {
        zenlelioNative = "Zenlelio.Native64.dll";
      }
      else
      {
        zenlelioNative = "Zenlelio.Native32.dll";
      }
      
      // Try to load the native
      Assembly zna = null;
      try
      {
        var nfile = Path.Combine(AssemblyHelper.RunningExecutablePath, zenlelioNative);

        zna = Assembly.LoadFrom(nfile);
      }
      catch (Exception)
      {
        // Loading may fail; the native module's classes are then those compiled into this assembly.
      }

      if (zna == null)
      {
        zna = typeof(ZenlelioNativeLoader).Assembly;
      }

      zenlelioNativeAssembly = zna;
      zenlelioNativeSuccessfullyLoaded = true;

      return true;
    }

    /// <summary>
    /// From a search string and an extensions search string, return a list of file strings. This is a
    /// 'managed' version of the C 'array of chars' return by the native.
    /// </summary>
    public static List<string> GetCompositionFilesArray(string searchPath, string extensionsSearchPath)
    {
      // Once an attempt has been made, calls reuse the cached MethodInfo. If none was found, they
      // return null without looking it up again.
      if (getCompositionFilesArrayAttempted)
      {
        if (getCompositionFilesArraMethodInfo != null)
        {
          return getCompositionFilesArraMethodInfo.Invoke(null, new object[] { searchPath, extensionsSearchPath }) as List<string>;
        }
        else
        {
          return null;
        }
      }

      getCompositionFilesArrayAttempted = true;

      if (!Load())
      {
        return null;
      }

      Type zntype = zenlelioNativeAssembly.GetType("Zenlelio.Native.ClassFactory", false);
      if (zntype == null)
      {
        return null;
      }

      MethodInfo minfo = zntype.GetMethod("GetCompositionFilesArray", BindingFlags.Public | BindingFlags.Static);
      if (minfo == null)
      {
        return null;
      }

      getCompositionFilesArraMethodInfo = minfo;

      var value = minfo.Invoke(null, new object[] { searchPath, extensionsSearchPath });

      // Null when the native method returns something that is not a List<string>.
      return value as List<string>;
    }

    private static bool zenlelioNativeLoadAttempted = false;
    private static bool zenlelioNativeSuccessfullyLoaded = false;

    private static Assembly zenlelioNativeAssembly;

    private static bool getCompositionFilesArrayAttempted;
    private static MethodInfo getCompositionFilesArraMethodInfo = null;

  }

}
