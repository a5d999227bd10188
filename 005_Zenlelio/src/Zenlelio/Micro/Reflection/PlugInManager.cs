namespace Zenlelio.Micro.Reflection
{
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using Purl.Net.Exeml;
  using Zenlelio.Micro.Interfaces;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Services;
  using Zenlelio.Micro.Utilities;
  using System;

  /// <summary>Helper class to get PlugInCaches maintained by the manager.</summary>
  public class PlugInManager
  {
    private PlugInManager()
    {
    }

    /// <summary>Gets the plug in manager instance.</summary>
    public static PlugInManager Instance
    {
      get
      {
        // Lazy creates the single instance once on first access, thread-safely by default.
        return PlugInManager.lazy.Value;
      }
    }

    /// <summary>Gets the PlugInCache for the specified plug in host.</summary>
    /// <typeparam name="T">Type of the plug in.</typeparam>
    /// <param name="plugInHostKey">The plug in host type whose plug ins are returned.</param>
    /// <param name="includeNotSupported">
    /// If true, plug ins that do not support the current scanning configuration are included, too.
    /// </param>
    /// <returns>A read-only collection containing the plug ins associated with the specified plug in host. If no plug ins exist a empty list is returned.</returns>
    public PlugInCache<T> GetCache<T>(System.Type plugInHostKey, bool includeNotSupported) where T : class
    {
      return this.GetCache<T>(plugInHostKey.FullName, includeNotSupported);
    }

    /// <summary>
    /// Gets the PlugInCache for the specified plug in host.
    /// </summary>
    /// <typeparam name="T">Type of the plug in.</typeparam>
    /// <param name="plugInHostKey">The plug in host type name whose plug ins are returned.</param>
    /// <param name="includeNotSupported">
    /// If true, plug ins that do not support the current scanning configuration are included, too.
    /// </param>
    /// <returns>
    /// A read-only collection containing the plug ins associated with the specified plug in host.
    /// If no plug ins exist a empty list is returned.
    /// </returns>
    public PlugInCache<T> GetCache<T>(string plugInHostKey, bool includeNotSupported) where T : class
    {
      // Caches are keyed by host name and the flag, so the filtered and unfiltered views are
      // cached separately.
      Pair<string, bool> cacheKey = new Pair<string, bool>(plugInHostKey, includeNotSupported);
      
      // The dictionary is used without locking, so concurrent GetCache calls are not synchronized.
      if (caches.ContainsKey(cacheKey))
      {
        PlugInCache<T> cacheFromCache = caches[cacheKey] as PlugInCache<T>;
        // One key can hold only one element type; asking for a different T with the same key
        // throws instead of building a second cache.
        if (cacheFromCache == null)
          throw new ArgumentException("Cannot convert existing plugin-cache for key " + plugInHostKey + " into cache for type " + typeof(T));
        return cacheFromCache;
      }

      // A cache is built, which instantiates all plug-ins, only on the first request for a key.
      var result = new PlugInCache<T>(plugInHostKey, includeNotSupported);
      caches.Add(new Pair<string, bool>(plugInHostKey, includeNotSupported), result);
      return result;
    }

    /// <summary>
    /// Constructs a new PlugInCache for the specified plug in host and returns that instance.
    /// </summary>
    /// <typeparam name="T">Type of the plug in.</typeparam>
    /// <param name="plugInHostKey">The plug in host type whose plug ins are returned.</param>
    /// <param name="includeNotSupported">
    /// If true, plug ins that do not support the current scanning configuration are included, too.
    /// </param>
    /// <returns>
    /// A read-only collection containing the plug ins associated with the specified plug in host.
    /// If no plug ins exist a empty list is returned.
    /// </returns>
    public PlugInCache<T> GetFreshPlugIns<T>(System.Type plugInHostKey, bool includeNotSupported) where T : class
    {
      return this.GetFreshPlugIns<T>(plugInHostKey.FullName, includeNotSupported);
    }

    /// <summary>
    /// Constructs a new PlugInCache for the specified plug in host and returns that instance.
    /// </summary>
    /// <typeparam name="T">Type of the plug in.</typeparam>
    /// <param name="plugInHostKey">The plug in host type name whose plug ins are returned.</param>
    /// <param name="includeNotSupported">
    /// If true, plug ins that do not support the current scanning configuration are included, too.
    /// </param>
    /// <returns>
    /// A read-only collection containing the plug ins associated with the specified plug in host.
    /// If no plug ins exist a empty list is returned.
    /// </returns>
    public PlugInCache<T> GetFreshPlugIns<T>(string plugInHostKey, bool includeNotSupported) where T : class
    {
      // Always builds new plug-in instances and does not store them, so repeated calls never share
      // objects.
      return new PlugInCache<T>(plugInHostKey, includeNotSupported);
    }

    #region Data

    private static readonly Lazy<PlugInManager> lazy = new Lazy<PlugInManager>(() => new PlugInManager());

    /// <summary>
    /// Values are object because caches of different T share one dictionary; the cast in GetCache
    /// restores the type.
    /// </summary>
    private Dictionary<Pair<string, bool>, object> caches = new Dictionary<Pair<string, bool>, object>();

    #endregion
  }
}
