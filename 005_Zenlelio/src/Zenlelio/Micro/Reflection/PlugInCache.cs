namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using Zenlelio.Micro.Interfaces;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Services;

  /// <summary>Caches all PluginInstances of a specific type and updates them when device initialization state changes.</summary>
  public class PlugInCache<T> : IEnumerable<T> where T : class
  {
    private bool includeNotSupported;
    private List<T> allPlugIns = new List<T>();
    private List<T> allSupportedPlugIns = new List<T>();

    /// <summary>Initializes a new instance of the PlugInCache class</summary>
    /// <param name="plugInHostKey">Identifies the plugins which should be cached.</param>
    /// <param name="includeNotSupported">If set to true, allows unsupported plugIns in this cache.</param>
    public PlugInCache(string plugInHostKey, bool includeNotSupported)
    {
      this.includeNotSupported = includeNotSupported;
      // The flag must be set before Initialize, because FilterAvailablePlugIns reads it.
      this.Initialize(plugInHostKey);
    }

    #region IEnumerable<T> Members

    public IEnumerator<T> GetEnumerator()
    {
      // The generic enumerator yields only the filtered list.
      return this.allSupportedPlugIns.GetEnumerator();
    }

    #endregion IEnumerable<T> Members

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      // The non-generic enumerator yields the same filtered list as the generic one.
      return this.allSupportedPlugIns.GetEnumerator();
    }

    #endregion IEnumerable Members

    private void Initialize(string plugInHostKey)
    {
      this.allPlugIns.Clear();
      var types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(plugInHostKey);
      if (types != null)
      {
        foreach (TypeInformation typeInfo in types.Values)
        {
          // Types whose instances are not a T are skipped silently.
          T plugInController = typeInfo.CreateInstance() as T;
          if (plugInController != null) this.allPlugIns.Add(plugInController);
        }
      }

      // at this moment we do not yet know if devices of are availabel or wait for later
      // the following code block will register this plugIn cache and will update the plug ins as well
      var deviceManager = ApplicationServiceProvider.Instance.TryGetService<IDeviceManagerService>();
      // The cache subscribes to the device manager and never unsubscribes, so the service keeps it
      // alive.
      if (deviceManager != null)
        deviceManager.MicroscopeInitializationStateChanged +=
          new System.EventHandler<Zenlelio.Micro.EventArgs<bool>>(this.DeviceManagerMicroscopeInitializationStateChanged);
      // Filtering runs now and again on each initialization change, since support can depend on
      // the instrument.
      this.FilterAvailablePlugIns();
    }

    private void FilterAvailablePlugIns()
    {
      this.allSupportedPlugIns.Clear();
      foreach (var plugIn in this.allPlugIns)
      {
        // Plug-ins without IConditionalPlugIn are always kept; conditional ones stay only while
        // IsSupported is true.
        if (this.includeNotSupported || !(plugIn is IConditionalPlugIn)) this.allSupportedPlugIns.Add(plugIn);
        else if (((IConditionalPlugIn)plugIn).IsSupported)
          this.allSupportedPlugIns.Add(plugIn);
      }
    }

    private void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs e)
    {
      this.FilterAvailablePlugIns();
    }
  }
}
